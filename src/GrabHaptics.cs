/*
 * Sends a haptic pulse to the controller when the grab interactable is selected, and a weaker,
 * shorter pulse when it is released. Listeners are added in OnEnable and removed in OnDisable.
 * Awake resolves grab first, falling back to a component on this object, so the subscription finds
 * it.
 */
using UnityEngine;
using UnityEngine.XR.Interaction.Toolkit;
using UnityEngine.XR.Interaction.Toolkit.Interactables;
using UnityEngine.XR.Interaction.Toolkit.Interactors;

public class GrabHaptics : MonoBehaviour
{
    public XRGrabInteractable grab;

    [Range(0f, 1f)] public float grabAmplitude = 0.35f;
    public float grabDuration = 0.06f;

    [Range(0f, 1f)] public float releaseAmplitude = 0.15f;
    public float releaseDuration = 0.03f;

    private void Reset()
    {
        grab = GetComponent<XRGrabInteractable>();
    }

    private void Awake()
    {
        if (!grab)
            grab = GetComponent<XRGrabInteractable>();
    }

    private void OnEnable()
    {
        if (!grab) return;
        grab.selectEntered.AddListener(OnGrab);
        grab.selectExited.AddListener(OnRelease);
    }

    private void OnDisable()
    {
        if (!grab) return;
        grab.selectEntered.RemoveListener(OnGrab);
        grab.selectExited.RemoveListener(OnRelease);
    }

    private void OnGrab(SelectEnterEventArgs args) => Haptic(args, grabAmplitude, grabDuration);
    private void OnRelease(SelectExitEventArgs args) => Haptic(args, releaseAmplitude, releaseDuration);

    private void Haptic(BaseInteractionEventArgs args, float amp, float dur)
    {
        // Only input interactors that have a controller reference get a pulse. Any other
        // interactor is skipped without error.
        if (args.interactorObject is XRBaseInputInteractor input && input.xrController != null)
            input.xrController.SendHapticImpulse(amp, dur);
    }
}

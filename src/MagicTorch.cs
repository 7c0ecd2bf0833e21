/*
 * Keeps the torch kinematic and free of gravity until it is let go for the first time. It then
 * becomes a dynamic, interpolated body with continuous collision checks, and stays that way.
 */
using UnityEngine;
using UnityEngine.XR.Interaction.Toolkit.Interactables;

public class MagicTorch : MonoBehaviour
{
    [SerializeField] private XRGrabInteractable grab;
    [SerializeField] private Rigidbody rb;

    private bool activated;

    private void Reset()
    {
        grab = GetComponent<XRGrabInteractable>();
        rb = GetComponent<Rigidbody>();
    }

    private void Awake()
    {
        if (!grab) grab = GetComponent<XRGrabInteractable>();
        if (!rb) rb = GetComponent<Rigidbody>();

        // Awake needs a Rigidbody, either assigned or found on this object. Otherwise these lines
        // throw.
        rb.isKinematic = true;
        rb.useGravity = false;
    }

    private void OnEnable()
    {
        // ✅ "놓는 순간" 물리 켜기
        grab.selectExited.AddListener(OnReleased);
    }

    private void OnDisable()
    {
        grab.selectExited.RemoveListener(OnReleased);
    }

    private void OnReleased(UnityEngine.XR.Interaction.Toolkit.SelectExitEventArgs _)
    {
        // activated is never reset, so later releases change nothing.
        if (activated) return;
        activated = true;

        rb.isKinematic = false;
        rb.useGravity = true;

        rb.collisionDetectionMode = CollisionDetectionMode.ContinuousDynamic;
        rb.interpolation = RigidbodyInterpolation.Interpolate;
    }
}

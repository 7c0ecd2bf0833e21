/*
 * When a key enters the socket, destroys the key object and this lock object, then tells the door
 * opener to open. This happens only once.
 */
using UnityEngine;
using UnityEngine.XR.Interaction.Toolkit.Interactors;

public class LockVanishOnKey : MonoBehaviour
{
    public XRSocketInteractor keySocket;
    public DoorRotateOnKey doorOpener;

    private bool triggered;

    private void OnEnable()
    {
        keySocket.selectEntered.AddListener(OnKeyInserted);
    }

    private void OnDisable()
    {
        keySocket.selectEntered.RemoveListener(OnKeyInserted);
    }

    private void OnKeyInserted(UnityEngine.XR.Interaction.Toolkit.SelectEnterEventArgs args)
    {
        // The flag blocks a second select event that arrives before the frame-end Destroy takes
        // effect.
        if (triggered) return;
        triggered = true;

        // 키 삭제
        Destroy(args.interactableObject.transform.gameObject);

        // 자물쇠 삭제
        Destroy(gameObject);

        // 문 열기
        if (doorOpener != null)
            doorOpener.OpenNow();
    }
}

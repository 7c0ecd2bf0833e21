using UnityEngine;
using UnityEngine.XR.Interaction.Toolkit.Interactables;

/// <summary>
/// Sword and skull stay frozen until the sword is first grabbed; then both get gravity and the
/// skull becomes grabbable.
/// </summary>
public class SwordUnlockSkullPhysics : MonoBehaviour
{
    [Header("Sword")]
    [SerializeField] private XRGrabInteractable swordGrab;   // Sword (XRGrabInteractable)
    [SerializeField] private Rigidbody swordRb;

    [Header("Skull")]
    [SerializeField] private Rigidbody skullRb;              // DecorSkullStone Rigidbody
    [SerializeField] private XRGrabInteractable skullGrab;   // (선택) 비활성 상태로 두고 나중에 켤 수도 있음

    private bool done;

    private void Reset()
    {
        swordGrab = GetComponent<XRGrabInteractable>();
        swordRb = GetComponent<Rigidbody>();
    }

    private void Awake()
    {
        // 시작 시 물리 비활성
        swordRb.isKinematic = true;
        swordRb.useGravity = false;

        skullRb.isKinematic = true;
        skullRb.useGravity = false;

        if (skullGrab != null) skullGrab.enabled = false; // 처음엔 못 집게(선택)
    }

    private void OnEnable()
    {
        swordGrab.selectEntered.AddListener(OnSwordGrabbed);
        swordGrab.selectExited.AddListener(OnSwordReleased);
    }

    private void OnDisable()
    {
        swordGrab.selectEntered.RemoveListener(OnSwordGrabbed);
        swordGrab.selectExited.RemoveListener(OnSwordReleased);
    }

    private void OnSwordGrabbed(UnityEngine.XR.Interaction.Toolkit.SelectEnterEventArgs _)
    {
        // Unlocking happens on the first grab only.
        if (done) return;
        done = true;

        // 칼 물리 ON
        swordRb.isKinematic = false;
        swordRb.useGravity = true;

        // 해골 물리 ON
        skullRb.isKinematic = false;
        skullRb.useGravity = true;

        // 해골을 들 수 있게 ON
        if (skullGrab != null) skullGrab.enabled = true;
    }

    private void OnSwordReleased(UnityEngine.XR.Interaction.Toolkit.SelectExitEventArgs _)
    {
        // 확실히 놓으면 계속 중력 유지(원하면 강제)
        swordRb.isKinematic = false;
        swordRb.useGravity = true;
    }
}

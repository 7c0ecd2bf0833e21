/*
 * Moves the object back to respawnPoint with its motion cleared whenever it falls below minY. It
 * also plays an impact clip on collisions that are hard enough, that happen while the object isn't
 * grabbed, and that come outside the cooldown. Awake makes sure an AudioSource exists and forces
 * it to 3D playback.
 */
using UnityEngine;
using UnityEngine.XR.Interaction.Toolkit.Interactables;

public class RespawnIfOutOfBounds : MonoBehaviour
{
    [Header("Respawn")]
    public Transform respawnPoint;
    public float minY = -10f;

    [Header("Physics")]
    public Rigidbody rb;
    public XRGrabInteractable grab;

    [Header("Impact Sound")]
    public AudioSource audioSource;
    public AudioClip impactClip;
    public float minImpactVelocity = 2.0f; // 이 속도 이상으로 부딪혔을 때만
    public float impactCooldown = 0.6f;    // 연속 재생 방지

    private float lastImpactTime;

    private void Reset()
    {
        rb = GetComponent<Rigidbody>();
        grab = GetComponent<XRGrabInteractable>();
        audioSource = GetComponent<AudioSource>();
    }

    private void Awake()
    {
        if (!rb) rb = GetComponent<Rigidbody>();
        if (!grab) grab = GetComponent<XRGrabInteractable>();

        if (!audioSource)
            audioSource = gameObject.AddComponent<AudioSource>();

        // 3D 사운드 설정 (AudioSource.Reset 느낌으로 강제)
        audioSource.playOnAwake = false;
        audioSource.spatialBlend = 1f;                 // 3D
        audioSource.rolloffMode = AudioRolloffMode.Logarithmic;
        audioSource.minDistance = 0.3f;
        audioSource.maxDistance = 10f;
    }

    private void Update()
    {
        // Without a respawn point, nothing is checked, however far the object falls.
        if (!respawnPoint) return;
        if (transform.position.y < minY) Respawn();
    }

    private void OnCollisionEnter(Collision collision)
    {
        if (!impactClip || !audioSource) return;

        // grab 중이면 소리 생략
        if (grab && grab.isSelected) return;

        // 쿨다운
        if (Time.time - lastImpactTime < impactCooldown) return;

        // 충격 세기 체크
        float impact = collision.relativeVelocity.magnitude;
        if (impact < minImpactVelocity) return;

        // 충격 세기에 따라 볼륨 조절
        float v = Mathf.Clamp01(impact / 6f);
        audioSource.PlayOneShot(impactClip, v);

        lastImpactTime = Time.time;
    }

    private void Respawn()
    {
        if (rb)
        {
            // Velocities are zeroed before the teleport so the body doesn't keep its fall speed at
            // the respawn point. It sleeps during the move and is woken afterwards.
            rb.linearVelocity = Vector3.zero;
            rb.angularVelocity = Vector3.zero;
            rb.Sleep();
        }

        transform.SetPositionAndRotation(respawnPoint.position, respawnPoint.rotation);

        if (rb) rb.WakeUp();
    }
}

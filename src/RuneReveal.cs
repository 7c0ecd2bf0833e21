/*
 * Fades a rune's decal and light in while SetLit(true) holds, taking revealTime seconds to go from
 * zero to full. While unlit, the rune holds its current level and doesn't fade back. At full it
 * becomes permanently revealed: it snaps to maximum values, shows the glow decal, plays a sound,
 * spawns one particle effect and raises OnRevealed. After that, SetLit and Update do nothing.
 */
using System;
using UnityEngine;
using UnityEngine.Rendering.Universal;

public class RuneReveal : MonoBehaviour
{
    public DecalProjector decal;

    [Header("Reveal")]
    public float revealTime = 2f;    // ✅ 2초 동안
    public float maxOpacity = 1f;

    [Header("Light")]
    public Light runeLight;
    public float maxLightIntensity = 1.2f;

    [Header("Sound")]
    public AudioSource audioSource;
    public AudioClip revealDoneClip;

    [Header("FX")]
    public ParticleSystem revealFxPrefab;
    public Transform fxPoint;
    public Vector3 fxScale = Vector3.one;

    [Header("Optional Glow Decal")]
    public GameObject glowDecal;

    /// <summary>
    /// Reveal progress from 0 to 1. Decal opacity and light intensity are both derived from it.
    /// </summary>
    private float current;      // 0..1
    private bool targetLit;     // player aura가 비추는지

    private bool revealedPermanent; // 한번 완료되면 더 이상 안 꺼짐
    private bool fired;             // 완료 처리 1회

    public bool IsRevealed => revealedPermanent;     // ✅ 완료 상태
    public Action<RuneReveal> OnRevealed;            // ✅ 완료 시 이벤트 발행

    private void Reset()
    {
        decal = GetComponentInChildren<DecalProjector>();
        audioSource = GetComponent<AudioSource>();
        runeLight = GetComponentInChildren<Light>();
    }

    private void Awake()
    {
        if (!decal) decal = GetComponentInChildren<DecalProjector>();

        if (decal) decal.fadeFactor = 0f;
        if (runeLight) runeLight.intensity = 0f;

        if (glowDecal) glowDecal.SetActive(false);

        current = 0f;
    }

    private void Update()
    {
        if (!decal) return;

        // 완료된 룬은 더 이상 업데이트 안 함 (항상 유지)
        if (revealedPermanent) return;

        // 비추면 천천히 증가
        if (targetLit)
        {
            // Each step is the fraction of revealTime that has passed. With revealTime 2 and 0.02
            // s frames, each step is 0.01, so full takes 100 frames. A near-zero revealTime
            // finishes in one frame.
            float speed = (revealTime <= 0.0001f) ? 1f : (Time.deltaTime / revealTime);
            current = Mathf.MoveTowards(current, 1f, speed);

            // Decal
            decal.fadeFactor = current * maxOpacity;

            // Light
            if (runeLight)
                runeLight.intensity = Mathf.Lerp(0f, maxLightIntensity, current);

            // ✅ 완료 처리
            if (!fired && current >= 0.999f)
            {
                // Both flags are set together here. From now on Update returns early and SetLit
                // ignores the aura.
                fired = true;
                revealedPermanent = true;

                decal.fadeFactor = maxOpacity;
                if (runeLight) runeLight.intensity = maxLightIntensity;

                if (glowDecal) glowDecal.SetActive(true);

                if (audioSource && revealDoneClip)
                    audioSource.PlayOneShot(revealDoneClip);

                SpawnFxOnce();

                OnRevealed?.Invoke(this);   // ✅ 이벤트 발행
            }
        }
    }

    // ✅ Aura가 비추는 동안만 true
    public void SetLit(bool lit)
    {
        if (revealedPermanent) return; // 완료된 룬은 더 이상 제어 안 함
        targetLit = lit;
    }

    private void SpawnFxOnce()
    {
        if (!revealFxPrefab) return;

        Transform p = fxPoint ? fxPoint : transform;
        var fx = Instantiate(revealFxPrefab, p.position, p.rotation);
        fx.transform.localScale = fxScale;
        fx.Play();

        // The effect is destroyed after its duration plus its largest start lifetime plus half a
        // second, so late particles can finish. For example, 1 + 2 + 0.5 gives 3.5 s.
        float life = fx.main.duration + fx.main.startLifetime.constantMax + 0.5f;
        Destroy(fx.gameObject, life);
    }
}

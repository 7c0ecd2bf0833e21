/*
 * Dims the view briefly whenever the player teleports to an anchor, then restores it. Awake finds
 * the anchor and the Volume's Color Adjustments, sets exposure to normal and subscribes to the
 * anchor's teleporting event. Each teleport starts FadeRoutine, which ramps exposure down and then
 * back up through FadeExposure. isFading drops any teleport that arrives while a fade is still
 * running.
 */
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Rendering.Universal;
using UnityEngine.XR.Interaction.Toolkit.Locomotion.Teleportation;

public class TeleportFadeVolume : MonoBehaviour
{
    [Header("References")]
    public TeleportationAnchor anchor; // 이 등에 붙은 Teleportation Anchor
    public Volume fadeVolume; // 같은 곳에 붙은 Global Volume

    [Header("Exposure")]
    public float normalExposure = 0f;
    public float darkExposure = -15f; // 도착 직후 어두운 정도

    [Header("Timing")]
    public float fadeOutTime = 0.15f;
    public float fadeInTime = 0.20f;

    bool isFading;
    ColorAdjustments colorAdjustments;

    void Awake()
    {
        if (anchor == null)
            anchor = GetComponent<TeleportationAnchor>();

        if (fadeVolume != null && fadeVolume.profile != null)
            fadeVolume.profile.TryGet(out colorAdjustments);

        // 시작 시 노출을 정상값으로 맞춤
        if (colorAdjustments != null)
            colorAdjustments.postExposure.value = normalExposure;

        // 텔레포트 이벤트 구독
        if (anchor != null)
            anchor.teleporting.AddListener(OnTeleport);
    }

    void OnDestroy()
    {
        if (anchor != null)
            anchor.teleporting.RemoveListener(OnTeleport);
    }

    void OnTeleport(TeleportingEventArgs args)
    {
        // Prevents two coroutines from writing exposure at the same time.
        if (isFading) return;
        if (fadeVolume == null || colorAdjustments == null) return;

        StartCoroutine(FadeRoutine());
    }

    System.Collections.IEnumerator FadeRoutine()
    {
        isFading = true;

        // 1) 순간적으로 어둡게
        yield return FadeExposure(normalExposure, darkExposure, fadeOutTime);

        // Holds full darkness for one extra frame before brightening.
        yield return null;

        // 2) 다시 원래 밝기로
        yield return FadeExposure(darkExposure, normalExposure, fadeInTime);

        isFading = false;
    }

    System.Collections.IEnumerator FadeExposure(float from, float to, float time)
    {
        float t = 0f;
        // A time of zero skips the loop, and the value jumps straight to the target. Example: 0.15
        // s at 60 fps takes about nine frames.
        while (t < time)
        {
            t += Time.deltaTime;
            float a = Mathf.Clamp01(t / time);
            colorAdjustments.postExposure.value = Mathf.Lerp(from, to, a);
            yield return null;
        }
        // Ensures the exact end value even when the last step's blend fell short.
        colorAdjustments.postExposure.value = to;
    }
}

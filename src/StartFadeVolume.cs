using System.Collections;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Rendering.Universal;

/// <summary>
/// Holds a black, UI-only start screen with locomotion off until StartGame fades exposure up and
/// restores the world view.
/// </summary>
public class StartFadeVolume : MonoBehaviour
{
    [Header("Volume Fade (Post Exposure)")]
    public Volume startDarkVolume;   // StartDarkVolume
    public float endExposure = 0f;
    public float fadeDuration = 1.5f;
    public float startExposure = -15f;

    [Header("Camera")]
    public Camera mainCamera;

    [Header("UI")]
    public GameObject startCanvas;
    public string uiLayerName = "UI";

    // 시작 후 카메라 컬링을 World로 돌릴 때 사용할 마스크
    // 원하는 레이어들만 체크해서 World가 Terrain처럼 보이게 하세요.
    public LayerMask worldCullingMask = ~0;

    [Header("Locomotion")]
    public Behaviour[] locomotionToEnable;

    ColorAdjustments colorAdjustments;
    Material cachedSkybox;

    void Awake()
    {
        if (!mainCamera) mainCamera = Camera.main;

        // 원래 스카이박스 저장
        cachedSkybox = RenderSettings.skybox;

        // UI-only 강제 (LayerMask 장난/실수 방지)
        if (mainCamera)
        {
            int uiLayer = LayerMask.NameToLayer(uiLayerName);
            // If uiLayerName does not exist, NameToLayer returns -1 and this shift does not give a
            // UI-only mask.
            mainCamera.cullingMask = (1 << uiLayer);
            mainCamera.clearFlags = CameraClearFlags.SolidColor;
            mainCamera.backgroundColor = Color.black;
        }

        // 스카이박스/환경광 제거
        RenderSettings.skybox = null;
        DynamicGI.UpdateEnvironment();

        // UI on
        if (startCanvas) startCanvas.SetActive(true);

        // Volume 찾기
        if (startDarkVolume && startDarkVolume.profile)
            startDarkVolume.profile.TryGet(out colorAdjustments);

        // Dark on
        if (startDarkVolume)
        {
            startDarkVolume.gameObject.SetActive(true);
            startDarkVolume.weight = 1f;
        }

        // 시작 노출
        if (colorAdjustments)
            colorAdjustments.postExposure.value = startExposure;

        // 로코모션 OFF (시작 버튼에서 위치로 텔포하면서 멀미 방지)
        SetLocomotion(false);
    }

    public void StartGame()
    {
        // Each call starts another fade coroutine; nothing here blocks repeated calls.
        StartCoroutine(FadeInAndStart());
    }

    IEnumerator FadeInAndStart()
    {
        // 혹시 비활성화됐으면 켜기
        if (startDarkVolume)
        {
            startDarkVolume.gameObject.SetActive(true);
            startDarkVolume.weight = 1f;
        }

        // Volume Fade: startExposure → endExposure
        float t = 0f;
        while (t < fadeDuration)
        {
            t += Time.deltaTime;
            // Clamped because t overshoots fadeDuration on the last frame; the exact end value is
            // set after the loop.
            float p = Mathf.Clamp01(t / fadeDuration);

            if (colorAdjustments)
                colorAdjustments.postExposure.value = Mathf.Lerp(startExposure, endExposure, p);

            yield return null;
        }

        if (colorAdjustments)
            colorAdjustments.postExposure.value = endExposure;

        // 여기서 “완전 정상화”
        // 1) 스카이박스 원복
        RenderSettings.skybox = cachedSkybox;

        // 2) 카메라 clearFlags 원복 (스카이/환경이 보이게)
        if (mainCamera)
        {
            mainCamera.clearFlags = CameraClearFlags.Skybox; // URP에서 Skybox로 나오는 경우가 많음
        }

        // 3) PBR GI 갱신
        DynamicGI.UpdateEnvironment();

        // Dark volume off
        if (startDarkVolume)
            startDarkVolume.gameObject.SetActive(false);

        // UI off
        if (startCanvas)
            startCanvas.SetActive(false);

        // 컬링을 World로 돌리기
        if (mainCamera) mainCamera.cullingMask = worldCullingMask;

        // 로코모션 ON
        SetLocomotion(true);
    }

    void SetLocomotion(bool enabled)
    {
        if (locomotionToEnable == null) return;
        for (int i = 0; i < locomotionToEnable.Length; i++)
            if (locomotionToEnable[i] != null)
                locomotionToEnable[i].enabled = enabled;
    }
}

using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Rendering;
using UnityEngine.Rendering.Universal;

/// <summary>
/// Holds the scene on a title screen with only UI and hands rendered, locomotion off and audio
/// paused, until Start is pressed.
/// </summary>
public class GameStartManager : MonoBehaviour
{
    [Header("UI")]
    public Button startButton;     // StartScreen의 Start 버튼
    public GameObject startCanvas; // 클릭 시 끌 UI (StartScreen)

    [Header("Camera / Layers")]
    public Camera mainCamera;
    public string uiLayerName = "UI";
    public LayerMask handsLayerMask;   // ✅ 여기! HandsLayer 하나
    public LayerMask worldCullingMask = ~0; // Start 끝나면 적용할 게임 화면

    [Header("Skybox")]
    public bool disableSkyboxOnStart = true; // ✅ 시작 시 캡슐(스카이박스) 제거

    [Header("Volume Fade (Post Exposure)")]
    public Volume startVolume;      // Post Exposure 조절용 Volume
    public float fadeDuration = 1.5f;
    public float targetExposure = -15f;

    [Header("Locomotion to disable until start")]
    public Behaviour[] locomotionComponents;

    bool started;
    /// <summary>
    /// Skybox is cached before it is cleared so StartSequence can restore the scene's original one.
    /// </summary>
    Material cachedSkybox;
    ColorAdjustments colorAdjustments;

    void Awake()
    {
        if (!mainCamera) mainCamera = Camera.main;
        cachedSkybox = RenderSettings.skybox;
        if (startVolume && startVolume.profile)
            startVolume.profile.TryGet(out colorAdjustments);

        // ✅ 시작 시 스카이박스 제거 (캡슐 사라짐)
        if (disableSkyboxOnStart)
        {
            RenderSettings.skybox = null;
            if (mainCamera)
            {
                mainCamera.clearFlags = CameraClearFlags.SolidColor;
                mainCamera.backgroundColor = Color.black;
            }
            DynamicGI.UpdateEnvironment();
        }

        // ✅ 시작 시 카메라는 UI + HandsLayer만 보이게
        SetCameraToUIAndHandsOnly();

        // UI는 보이게
        if (startCanvas) startCanvas.SetActive(true);

        // ✅ 시작 전에는 이동/조작 막기
        SetLocomotion(false);

        AudioListener.pause = true;   // Start 전 사운드 멈춤
        if (startButton)
            startButton.onClick.AddListener(StartGame);
    }

    void SetCameraToUIAndHandsOnly()
    {
        if (!mainCamera) return;

        int uiLayer = LayerMask.NameToLayer(uiLayerName);
        // An unknown layer name gives -1, so the mask falls back to 0 instead of shifting by a
        // negative amount.
        int uiMask = (uiLayer >= 0) ? (1 << uiLayer) : 0;

        int handsMask = handsLayerMask.value;
        // handsLayerMask가 비어있으면 UI만 보일 수 있으니 Inspector에서 반드시 지정 필요함!

        mainCamera.cullingMask = uiMask | handsMask;
    }

    public void StartGame()
    {
        // Guards against a second click starting the sequence twice.
        if (started) return;
        started = true;

        // 버튼 누르자마자 UI는 숨김
        if (startCanvas) startCanvas.SetActive(false);

        StartCoroutine(StartSequence());
    }

    IEnumerator StartSequence()
    {
        // 1) 볼륨 노출 페이드
        if (startVolume)
        {
            startVolume.gameObject.SetActive(true);
            startVolume.weight = 1f;
        }

        float startExposure = (colorAdjustments != null) ? colorAdjustments.postExposure.value : 0f;
        float t = 0f;

        while (t < fadeDuration)
        {
            t += Time.deltaTime;
            float a = Mathf.Clamp01(t / fadeDuration);

            if (colorAdjustments != null)
                colorAdjustments.postExposure.value = Mathf.Lerp(startExposure, targetExposure, a);

            yield return null;
        }

        if (colorAdjustments != null)
            colorAdjustments.postExposure.value = targetExposure;

        // ✅ (중요) 스카이박스 다시 켜기 (게임 환경 복구)
        // ✅ 게임 환경(캡슐) 다시 켜기
        if (disableSkyboxOnStart)
        {
            // Restored only when it was cleared in Awake, so the flag must not change between the
            // two.
            RenderSettings.skybox = cachedSkybox;

            if (mainCamera)
            {
                // 캡슐(스카이박스) 다시 보이게
                mainCamera.clearFlags = CameraClearFlags.Skybox;
            }

            DynamicGI.UpdateEnvironment();
        }

        // ✅ 카메라 Culling을 “월드 화면”으로 복구
        if (mainCamera)
        {
            mainCamera.cullingMask = worldCullingMask;
        }

        // ✅ 월드가 다시 보이기 시작할 때만 볼륨 끄기
        if (startVolume)
            startVolume.gameObject.SetActive(false);

        // ✅ 조작(이동/텔레포트/그랩) 다시 켜기
        SetLocomotion(true);

        // 사운드 다시 켜기
        AudioListener.pause = false;
    }


    void SetLocomotion(bool enabled)
    {
        if (locomotionComponents == null) return;

        for (int i = 0; i < locomotionComponents.Length; i++)
        {
            if (locomotionComponents[i] != null)
                locomotionComponents[i].enabled = enabled;
        }
    }

    void OnDestroy()
    {
        if (startButton)
            startButton.onClick.RemoveListener(StartGame);

        // 혹시 Start 버튼 없이 씬이 바뀌는 경우를 대비해 Audio 복구는 해둠
        AudioListener.pause = false;
    }
}

/*
 * Swings this object about its local Y axis by openAngleY once the key socket selects anything. It
 * then fades the view to black by lowering a Volume's Color Adjustments post exposure, and can
 * replace the skybox with solid black. Finally it limits the camera to one named layer and shows a
 * hidden canvas. Start prepares the target rotation and hides the canvas, Update drives the swing
 * each frame, and reaching the target starts the fade coroutine one time.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.XR.Interaction.Toolkit.Interactors;
using UnityEngine.Rendering.Universal;
using UnityEngine.Rendering;

public class DoorRotateOnKey : MonoBehaviour
{
    public XRSocketInteractor keySocket;

    [Header("Audio")]
    public AudioSource audioSource;
    public AudioClip openClip;

    public float openAngleY = 95f;
    public float speed = 60f;

    [Header("Fade To Black (Volume)")]
    public Volume fadeVolume;          // Post Exposure 조절하는 Volume
    public float fadeDuration = 1.5f;
    public float targetExposure = -15f;

    [Header("Camera")]
    public Camera mainCamera;                 // 비우면 Camera.main 사용
    public bool removeSkyboxAtEnd = true;     // ✅ 스카이박스 제거 옵션

    [Header("Activate UI After Fade")]
    public GameObject canvasToActivate;       // StartCanvas(최종 UI)

    /// <summary>
    /// Each of these three flags only ever goes from false to true, so the swing, the sound and the
    /// fade each start once.
    /// </summary>
    private bool opening;
    private bool soundPlayed;
    private bool fadeStarted;

    private Quaternion startRot;
    private Quaternion targetRot;

    private ColorAdjustments colorAdjustments;

    void Start()
    {
        startRot = transform.localRotation;
        // The target adds openAngleY to the starting local Y angle. Example: a start of 10° and
        // the default 95 gives 105°.
        targetRot = Quaternion.Euler(startRot.eulerAngles.x, startRot.eulerAngles.y + openAngleY, startRot.eulerAngles.z);

        if (!mainCamera) mainCamera = Camera.main;

        if (fadeVolume && fadeVolume.profile)
            fadeVolume.profile.TryGet(out colorAdjustments);

        // ✅ 처음엔 최종 UI를 숨겨둠
        if (canvasToActivate) canvasToActivate.SetActive(false);

        // 소켓 연결되면 문이 서서히 여는 방식
        keySocket.selectEntered.AddListener(_ => OpenNow());
    }

    void Update()
    {
        if (!opening) return;

        // The sound plays on the first Update after opening begins, not inside OpenNow.
        if (!soundPlayed)
        {
            soundPlayed = true;
            if (audioSource && openClip) audioSource.PlayOneShot(openClip);
        }

        // Turns at speed degrees per second. Example: 95° at 60 gives a swing of about 1.6 s.
        transform.localRotation = Quaternion.RotateTowards(
            transform.localRotation,
            targetRot,
            speed * Time.deltaTime
        );

        // The fade begins once the door is within 0.1° of its target.
        if (!fadeStarted && Quaternion.Angle(transform.localRotation, targetRot) < 0.1f)
        {
            fadeStarted = true;
            StartCoroutine(FadeToBlackThenSwitchCamera());
        }
    }

    public void OpenNow()
    {
        opening = true;
    }

    IEnumerator FadeToBlackThenSwitchCamera()
    {
        if (fadeVolume)
        {
            fadeVolume.gameObject.SetActive(true);
            fadeVolume.weight = 1f;
        }

        // The fade starts from the exposure already in the profile, or 0 when no Color Adjustments
        // override was found.
        float startExposure = colorAdjustments ? colorAdjustments.postExposure.value : 0f;
        float t = 0f;

        while (t < fadeDuration)
        {
            t += Time.deltaTime;
            // Clamping keeps the blend within 0 to 1 when the last frame passes fadeDuration.
            float a = Mathf.Clamp01(t / fadeDuration);
            if (colorAdjustments)
                colorAdjustments.postExposure.value = Mathf.Lerp(startExposure, targetExposure, a);
            yield return null;
        }

        // Sets the exact target in case the last frame's blend fell short of it.
        if (colorAdjustments)
            colorAdjustments.postExposure.value = targetExposure;

        // ✅ 화면 완전 검은색을 위해 스카이박스 제거
        if (removeSkyboxAtEnd)
        {
            RenderSettings.skybox = null;

            if (mainCamera)
            {
                // ✅ 카메라가 하늘 그리는 것도 제거
                mainCamera.clearFlags = CameraClearFlags.SolidColor;
                mainCamera.backgroundColor = Color.black;
            }

            // Refreshes environment lighting so ambient light stops using the removed skybox.
            DynamicGI.UpdateEnvironment();
        }

        // 볼륨 끄기
        if (fadeVolume)
            fadeVolume.gameObject.SetActive(false);

        // ✅ UI Layer만 보이도록
        if (mainCamera)
        {
            int uiLayer = LayerMask.NameToLayer(uiLayerName);
            // Leaves only that single layer bit in the camera's mask, so everything else stops
            // rendering.
            mainCamera.cullingMask = (1 << uiLayer);
        }

        // ✅ 다음 UI 출력
        if (canvasToActivate)
            canvasToActivate.SetActive(true);
    }

    public string uiLayerName = "UI";
}

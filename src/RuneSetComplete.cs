/*
 * Listens for OnRevealed on each rune in runes. Once every rune reports IsRevealed, shows the
 * final decal and light, plays a sound, spawns one effect, and starts a coroutine that activates
 * the key after keyActivateDelay seconds. Awake hides the key, decal and light at the start.
 */
using System.Collections;
using UnityEngine;

public class RuneSetComplete : MonoBehaviour
{
    public RuneReveal[] runes;          // blue, red
    public GameObject finalDecal;       // 비석 중앙 장식
    public Light finalLight;

    public ParticleSystem completeFxPrefab;
    public Transform fxPoint;
    public Vector3 fxScale = Vector3.one;

    public AudioSource audioSource;
    public AudioClip completeClip;

    // ✅ 룬이 모두 끝나면 3초 후 키 등장
    [Header("Key")]
    public GameObject keyObject;
    public float keyActivateDelay = 3f;

    private bool done;

    private void Awake()
    {
        if (finalDecal) finalDecal.SetActive(false);
        if (finalLight) finalLight.enabled = false;

        // 시작 시 키는 숨김(시작부터 있으면 즉시 끄기)
        if (keyObject) keyObject.SetActive(false);
    }

    private void OnEnable()
    {
        if (runes == null) return;
        for (int i = 0; i < runes.Length; i++)
        {
            if (runes[i] != null)
                runes[i].OnRevealed += OnRuneRevealed;
        }
    }

    private void OnDisable()
    {
        if (runes == null) return;
        for (int i = 0; i < runes.Length; i++)
        {
            if (runes[i] != null)
                runes[i].OnRevealed -= OnRuneRevealed;
        }
    }

    private void OnRuneRevealed(RuneReveal _)
    {
        // done makes sure the completion steps run once, even if more reveal events arrive.
        if (done) return;

        // ✅ 모든 룬이 IsRevealed인지 확인
        for (int i = 0; i < runes.Length; i++)
        {
            // Completion needs every entry to be non-null and revealed, so a single null slot
            // keeps it from ever firing.
            if (runes[i] == null || runes[i].IsRevealed == false)
                return;
        }

        done = true;

        if (finalDecal) finalDecal.SetActive(true);
        if (finalLight) finalLight.enabled = true;

        // 완료 사운드
        if (audioSource && completeClip)
            audioSource.PlayOneShot(completeClip);

        // FX 1번만
        SpawnFxOnce();

        // ✅ 핵심: 바로 키를 켜지 말고 3초 뒤예약
        StartCoroutine(ActivateKeyDelayed());
    }

    private IEnumerator ActivateKeyDelayed()
    {
        // The wait runs on this component's coroutine, so deactivating this GameObject during the
        // wait means the key is never shown.
        yield return new WaitForSeconds(keyActivateDelay);
        if (keyObject) keyObject.SetActive(true);
    }

    private void SpawnFxOnce()
    {
        if (!completeFxPrefab) return;

        Transform p = fxPoint ? fxPoint : transform;

        // The effect uses a fixed world rotation of -90° about Z instead of fxPoint's rotation,
        // which differs from the rune effect.
        Quaternion rot = Quaternion.Euler(0f, 0f, -90f);

        var fx = Instantiate(completeFxPrefab, p.position, rot);
        fx.transform.localScale = fxScale;
        fx.Play();

        float life = fx.main.duration + fx.main.startLifetime.constantMax + 0.5f;
        Destroy(fx.gameObject, life);
    }
}

/*
 * Tracks three XR sockets through one shared selectEntered handler, which counts how many sockets
 * hold an item and reacts only when that count rises. Each rise plays an insert sound, the first
 * two rises add a one-shot particle burst, and a looping mixing effect runs from the first insert
 * until the third. When all three are filled, CraftSequence disables the sockets, destroys the
 * ingredients, plays the final effects and activates a reward object that already exists in the
 * scene at the spawn point. Update then spins it, raises it and bobs it, using flags that the
 * coroutine sets and that the reward's first grab clears. The grab also hands the reward back to
 * physics.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.XR.Interaction.Toolkit;
using UnityEngine.XR.Interaction.Toolkit.Interactors;
using UnityEngine.XR.Interaction.Toolkit.Interactables;

public class CauldronCraftTorch : MonoBehaviour
{
    [Header("Sockets")]
    public XRSocketInteractor socketCrystal;
    public XRSocketInteractor socketSkull;
    public XRSocketInteractor socketTorch;

    [Header("Reward (existing in scene)")]
    public GameObject rewardTorch;
    public Transform spawnPoint;
    public Transform riseTargetPoint;
    public float riseDuration = 1.5f;
    public float spinSpeed = 90f;

    [Header("Idle Bob")]
    public float bobAmplitude = 0.06f;
    public float bobFrequency = 1.2f;
    public Vector3 insert1FxScale = Vector3.one;
    public Vector3 insert2FxScale = Vector3.one;


    [Header("FX Scale")]
    public Vector3 spawnBurstFxScale = Vector3.one;
    public Vector3 mixingFxScale = Vector3.one;


    [Header("FX Prefabs")]
    public ParticleSystem spawnBurstFxPrefab;      // 생성 펑!
    public Transform spawnBurstFxPoint;
    public ParticleSystem mixingFxPrefab;          // "합체 연출" (반짝/소용돌이 등)
    public Transform mixingFxPoint;

    [Header("Insert FX (1st and 2nd throw)")]
    public ParticleSystem insert1FxPrefab;         // 1st 던졌을 때
    public Transform insert1FxPoint;
    public ParticleSystem insert2FxPrefab;         // 2nd 던졌을 때
    public Transform insert2FxPoint;

    [Header("Audio")]
    public AudioSource audioSource3D;
    public AudioClip insertClip1;
    public AudioClip insertClip2;
    public AudioClip insertClip3;
    public AudioClip finalClip;

    [Header("Final FX (optional)")]
    public ParticleSystem craftFX;
    public AudioSource successAudio;

    /// <summary>
    /// Set once all three sockets are filled. After that, socket events are ignored, and Update
    /// only animates the reward while this is true.
    /// </summary>
    private bool crafted;

    private Rigidbody rewardRb;
    private XRGrabInteractable rewardGrab;

    /// <summary>
    /// rising and bobbing are never true together. The rise sets bobbing when it ends, and a grab
    /// clears both. startPos and topPos are set by CraftSequence before rising starts.
    /// </summary>
    private bool rising;
    private bool bobbing;
    private Vector3 startPos;
    private Vector3 topPos;
    private float riseT;
    private float bobTime;

    /// <summary>
    /// Highest filled-socket count reached so far. It only grows, so taking an item out and putting
    /// it back does not replay effects. Example: two sockets filled, one emptied, then refilled
    /// gives a new count of 2, which is not greater than 2, so nothing plays.
    /// </summary>
    private int filledCount = 0; // 0~3
    /// <summary>
    /// Kept so StartMixingFx can skip making a duplicate and StopMixingFx can find the running
    /// instance.
    /// </summary>
    private ParticleSystem mixingFxInstance;


    /// <summary>
    /// Caches the reward's Rigidbody and grab component before the reward is shown. HookSocket
    /// skips sockets left unassigned.
    /// </summary>
    void Awake()
    {
        if (rewardTorch != null)
        {
            rewardRb = rewardTorch.GetComponent<Rigidbody>();
            rewardGrab = rewardTorch.GetComponent<XRGrabInteractable>();
        }

        HookSocket(socketCrystal);
        HookSocket(socketSkull);
        HookSocket(socketTorch);
    }

    void OnDestroy()
    {
        UnhookSocket(socketCrystal);
        UnhookSocket(socketSkull);
        UnhookSocket(socketTorch);
    }

    void HookSocket(XRSocketInteractor s)
    {
        if (s == null) return;
        s.selectEntered.AddListener(OnAnySocketFilled);
    }

    void UnhookSocket(XRSocketInteractor s)
    {
        if (s == null) return;
        s.selectEntered.RemoveListener(OnAnySocketFilled);
    }

    /// <summary>
    /// Recounts filled sockets from each socket's hasSelection instead of adding one per event, so
    /// the count reflects the sockets' current state. Example: crystal and skull filled while
    /// filledCount is 1 gives newCount 2, which plays the second sound and second insert effect.
    /// </summary>
    void OnAnySocketFilled(SelectEnterEventArgs args)
    {
        if (crafted) return;

        bool hasCrystal = socketCrystal != null && socketCrystal.hasSelection;
        bool hasSkull = socketSkull != null && socketSkull.hasSelection;
        bool hasTorch = socketTorch != null && socketTorch.hasSelection;

        int newCount = (hasCrystal ? 1 : 0) + (hasSkull ? 1 : 0) + (hasTorch ? 1 : 0);

        // Leaves out events that do not raise the count, such as a refill after a removal.
        if (newCount <= filledCount) return;
        filledCount = newCount;

        // 1️⃣ 사운드
        PlayInsertSound(filledCount);
        // 3️⃣ 1/2 투입 연출
        PlayInsertFx(filledCount);
        // 2️⃣ 1개 들어가면 합체 FX 시작
        if (filledCount == 1)
            StartMixingFx();

        // 3개 들어가면 합체 FX 멈추고 최종 craft
        if (filledCount >= 3)
        {
            // The mixing loop ends here at the third insert, before the full-set check below
            // starts the craft.
            StopMixingFx();
        }

        // 최종 조건 체크
        if (hasCrystal && hasSkull && hasTorch)
        {
            // Set before the coroutine starts, so any later socket event returns at the top
            // instead of starting a second craft.
            crafted = true;
            StartCoroutine(CraftSequence());
        }
    }

    /// <summary>
    /// Maps counts 1, 2 and 3 to their clips. Any other count, or an unassigned clip, plays
    /// nothing.
    /// </summary>
    void PlayInsertSound(int n)
    {
        if (audioSource3D == null) return;

        AudioClip clip = null;
        if (n == 1) clip = insertClip1;
        else if (n == 2) clip = insertClip2;
        else if (n == 3) clip = insertClip3;
        if (clip != null)
            audioSource3D.PlayOneShot(clip);
    }


    /// <summary>
    /// Only the first and second inserts get a burst here. A third insert returns early, because
    /// its visuals come from CraftSequence.
    /// </summary>
    void PlayInsertFx(int n)
    {
        ParticleSystem fx = null;
        Transform point = null;
        Vector3 scale = Vector3.one;


        if (n == 1)
        {
            fx = insert1FxPrefab;
            point = insert1FxPoint;
            scale = insert1FxScale;
        }
        else if (n == 2)
        {
            fx = insert2FxPrefab;
            point = insert2FxPoint;
            scale = insert2FxScale;
        }
        else
        {
            return;
        }
        if (fx == null) return;

        // Falls back to the mixing point and then to this object, so the burst still appears when
        // its own point is unassigned.
        Transform p = (point != null) ? point :
                      (mixingFxPoint != null) ? mixingFxPoint :
                      transform;

        var inst = Instantiate(fx, p.position, p.rotation);
        // The instance has no parent, so this scale is applied in world terms.
        inst.transform.localScale = scale;
        inst.Play();

        // 자동 정리
        float life = inst.main.duration + inst.main.startLifetime.constantMax + 0.5f;
        Destroy(inst.gameObject, life);
    }

    void StartMixingFx()
    {
        if (mixingFxPrefab == null) return;
        if (mixingFxInstance != null) return; // 이미 돌고 있으면 중복 생성 X

        Transform p = (mixingFxPoint != null) ? mixingFxPoint : transform;

        // Parented to the point so it follows that transform. Its scale below is therefore
        // relative to the point.
        mixingFxInstance = Instantiate(mixingFxPrefab, p.position, p.rotation, p);
        mixingFxInstance.transform.localScale = mixingFxScale;
        mixingFxInstance.Play();
    }

    void StopMixingFx()
    {
        if (mixingFxInstance == null) return;

        // StopEmittingAndClear removes live particles at once, so the delayed Destroy only removes
        // the leftover object.
        mixingFxInstance.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);
        Destroy(mixingFxInstance.gameObject, mixingFxInstance.main.duration + mixingFxInstance.main.startLifetime.constantMax + 0.5f);
        // Cleared so a later StartMixingFx can create a new instance, and so repeat calls here
        // return early.
        mixingFxInstance = null;
    }

    void Update()
    {
        if (!crafted) return;
        if (rewardTorch == null || !rewardTorch.activeSelf) return;

        // spin always
        if (rising || bobbing)
            rewardTorch.transform.Rotate(rewardTorch.transform.up, spinSpeed * Time.deltaTime, Space.World);

        if (rising)
        {
            riseT += Time.deltaTime;
            // Normalized rise progress. Example: with riseDuration 1.5, after 0.75 s t is 0.5, and
            // SmoothStep gives 0.5, putting the reward halfway. Motion eases in near both ends.
            float t = Mathf.Clamp01(riseT / riseDuration);
            float smooth = Mathf.SmoothStep(0f, 1f, t);

            rewardTorch.transform.position = Vector3.Lerp(startPos, topPos, smooth);

            if (t >= 1f)
            {
                rising = false;
                bobbing = true;
                // Resetting bobTime starts the sine at zero offset, so bobbing begins exactly at
                // topPos without a jump.
                bobTime = 0f;
            }
        }
        else if (bobbing)
        {
            bobTime += Time.deltaTime;
            // Vertical offset from topPos. Example: frequency 1.2 gives one cycle about every 0.83
            // s, and the offset stays within ±0.06.
            float bob = Mathf.Sin(bobTime * bobFrequency * Mathf.PI * 2f) * bobAmplitude;
            rewardTorch.transform.position = topPos + new Vector3(0f, bob, 0f);
        }
    }

    IEnumerator CraftSequence()
    {
        // 1) lock sockets
        // Sockets are disabled before their items are destroyed so nothing can be reinserted
        // during the sequence.
        socketCrystal.socketActive = false;
        socketSkull.socketActive = false;
        socketTorch.socketActive = false;

        // 2) destroy ingredients
        Destroy(socketCrystal.firstInteractableSelected.transform.gameObject);
        Destroy(socketSkull.firstInteractableSelected.transform.gameObject);
        Destroy(socketTorch.firstInteractableSelected.transform.gameObject);

        // (optional) stop mixing fx / final fx
        StopMixingFx();

        if (craftFX) craftFX.Play();
        // successAudio takes precedence. finalClip plays on the 3D source only when no
        // successAudio is assigned.
        if (successAudio) successAudio.Play();
        else if (audioSource3D && finalClip) audioSource3D.PlayOneShot(finalClip);

        // Short pause between the final effect and the reward's appearance.
        yield return new WaitForSeconds(0.2f);

        // 3) spawn FX at spawn time
        if (spawnBurstFxPrefab != null)
        {
            // Uses spawnPoint when no burst point is set. If both are missing, the burst is
            // skipped but the reward still spawns.
            Transform p = (spawnBurstFxPoint != null) ? spawnBurstFxPoint : spawnPoint;
            if (p != null)
            {
                var inst = Instantiate(spawnBurstFxPrefab, p.position, p.rotation);
                inst.transform.localScale = spawnBurstFxScale;
                inst.Play();

                float life = inst.main.duration + inst.main.startLifetime.constantMax + 0.5f;
                Destroy(inst.gameObject, life);
            }
        }
        // 4) spawn torch + rise
        rewardTorch.transform.position = spawnPoint.position;
        rewardTorch.SetActive(true);

        if (rewardRb)
        {
            // Kinematic with no gravity, so physics does not fight Update's direct position writes
            // during the rise and bob.
            rewardRb.isKinematic = true;
            rewardRb.useGravity = false;
        }

        if (rewardGrab)
        {
            rewardGrab.enabled = true;
            // Removed again on the first grab, so OnRewardGrabbedFirstTime runs once per craft.
            rewardGrab.selectEntered.AddListener(OnRewardGrabbedFirstTime);
        }

        startPos = spawnPoint.position;
        // With no target point, the reward rises 0.4 units straight up from the spawn point.
        topPos = (riseTargetPoint != null) ? riseTargetPoint.position : (spawnPoint.position + Vector3.up * 0.4f);
        riseT = 0f;

        rising = true;
        bobbing = false;
    }

    /// <summary>
    /// Clearing both flags stops Update from writing the position, so the grab interactable alone
    /// moves the reward from here on.
    /// </summary>
    void OnRewardGrabbedFirstTime(SelectEnterEventArgs args)
    {
        // 1) 연출 중단
        rising = false;
        bobbing = false;

        // 2) 리스너 제거
        if (rewardGrab)
            rewardGrab.selectEntered.RemoveListener(OnRewardGrabbedFirstTime);

        // 3) 즉시 물리 복구 (드랍해도 바로 떨어짐)
        if (rewardRb)
        {
            rewardRb.isKinematic = false;
            rewardRb.useGravity = true;

            // Continuous dynamic detection and interpolation suit a freely thrown object that
            // moves fast once physics takes over.
            rewardRb.collisionDetectionMode = CollisionDetectionMode.ContinuousDynamic;
            rewardRb.interpolation = RigidbodyInterpolation.Interpolate;
        }
    }

}

/*
 * Plays clipA and clipB in turn on the required AudioSource. Each call schedules the next one with
 * Invoke after the current clip's length. Disabling the component cancels that schedule and stops
 * playback.
 */
using UnityEngine;

[RequireComponent(typeof(AudioSource))]
public class AlternatingLoopAudio : MonoBehaviour
{
    public AudioClip clipA;
    public AudioClip clipB;

    private AudioSource source;
    private bool playA = true;

    private void Awake()
    {
        source = GetComponent<AudioSource>();
        source.loop = false;
    }

    private void OnEnable()
    {
        PlayNext();
    }

    private void PlayNext()
    {
        if (!source || (!clipA && !clipB))
            return;

        AudioClip next = playA ? clipA : clipB;
        // The turn flips before the null check, so a missing clip returns without a new Invoke and
        // the cycle stops until the component is re-enabled.
        playA = !playA;

        if (!next)
            return;

        source.clip = next;
        source.Play();

        // 클립 길이 끝나면 다음 재생
        Invoke(nameof(PlayNext), next.length);
    }

    private void OnDisable()
    {
        CancelInvoke();
        if (source)
            source.Stop();
    }
}

/*
 * Each frame, finds RuneReveal components on colliders in runeLayer within radius and lights them.
 * Runes found last frame but missing this frame are unlit. The previous set carries last frame's
 * runes forward.
 */
using System.Collections.Generic;
using UnityEngine;

public class MagicTorchAura : MonoBehaviour
{
    public float radius = 2.5f;
    public LayerMask runeLayer;

    /// <summary>
    /// At most 64 overlapping colliders are read per frame, and any beyond that are dropped.
    /// </summary>
    private Collider[] hits = new Collider[64];
    private readonly HashSet<RuneReveal> current = new HashSet<RuneReveal>();
    private readonly HashSet<RuneReveal> previous = new HashSet<RuneReveal>();

    private void Update()
    {
        current.Clear();

        int count = Physics.OverlapSphereNonAlloc(
            transform.position, radius, hits, runeLayer
        );

        for (int i = 0; i < count; i++)
        {
            // Looking in parents means a rune with several child colliders is added once, since
            // the HashSet ignores duplicates.
            var rune = hits[i].GetComponentInParent<RuneReveal>();
            if (rune) current.Add(rune);
        }

        // 사라진 룬은 끄기 (타이머는 RuneReveal에서 유지됨)
        foreach (var r in previous)
        {
            if (!current.Contains(r))
                r.SetLit(false);
        }

        // 새로 들어온 룬은 켜기/유지
        foreach (var r in current)
            r.SetLit(true);

        // 다음 프레임 캐싱
        previous.Clear();
        foreach (var r in current) previous.Add(r);
    }
}

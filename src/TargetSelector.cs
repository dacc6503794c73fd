/*
 * Picks a target for this object from the enemies, the player or both, either the nearest
 * candidate or a random one. Update searches at most once every 0.1 seconds and only while there
 * is no target. An optional interval drops the target now and then to force a new choice.
 * OnTargetChanged fires once per Update in which the target was cleared or set.
 * allConsideredObjects yields the candidates lazily, skipping enemies marked to be ignored by
 * auto-aim and enemies too far away on z.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// attach this component to an enemy script for automatically select a target based on given criteria.
/// </summary>
public sealed class TargetSelector : ResettableMonoBehaviour
{
    [Flags]
    public enum SearchGroups
    {
        Enemies = 1,
        Player = 2
    }

    public enum SearchMode
    {
        Nearest = 0,
        Random = 1
    }


    /// <summary>
    /// A flags value, so Enemies and Player can be combined to search both groups.
    /// </summary>
    public SearchGroups searchGroups;
    public SearchMode searchMode;

    /// <summary>
    /// Enemies whose z distance is greater than this are never candidates.
    /// </summary>
    public float maxAllowedZDist = 1;

    /// <summary>
    /// If bigger 0, then every that many seconds the target is deleted and a new one is selected
    /// </summary>
    public float reselectIntervalSeconds;

    internal event EventHandler OnTargetChanged;

    /// <summary>
    /// A destroyed target compares equal to null under Unity's check, so a new search starts.
    /// </summary>
    internal GameObject target;

    private float nextSearchTime;
    private float nextReselectTime;

    public override void Start()
    {
        // Zero times make the very first Update search at once.
        nextSearchTime = nextReselectTime = 0;
        target = null;
    }

    void Update()
    {
        bool targetChanged = false;

        if (Time.time > nextSearchTime)
        {
            // For example, with an interval of 5 the target is dropped at about 0, 5 and 10
            // seconds. The event fires even if the same object is picked again.
            if (reselectIntervalSeconds > 0 && Time.time > nextReselectTime)
            {
                target = null;
                targetChanged = true;
                nextReselectTime = Time.time + reselectIntervalSeconds;
            }

            if (target == null)
            {
                if (searchMode == SearchMode.Random)
                {
                    // The candidates are copied into a list so that one of them can be picked by
                    // index.
                    List<GameObject> list = new List<GameObject>(allConsideredObjects());
                    if (list.Count > 0)
                    {
                        // The integer overload excludes its upper bound, so every index from 0 to
                        // Count - 1 can be picked.
                        target = list[UnityEngine.Random.Range(0, list.Count)];
                        targetChanged = true;
                    }
                }
                else
                {
                    float minSqrDist = float.PositiveInfinity;

                    // Squared distances keep the same order as true distances, so no square root
                    // is needed. With no candidates the target stays null and no event fires.
                    foreach (GameObject cgo in allConsideredObjects())
                    {
                        Vector3 d = cgo.transform.position - transform.position;
                        float sqDist = d.sqrMagnitude;

                        switch (searchMode)
                        {
                            case SearchMode.Nearest:
                                if (sqDist < minSqrDist)
                                {
                                    minSqrDist = sqDist;
                                    target = cgo;
                                    targetChanged = true;
                                }
                                break;
                        }
                    }
                }
            }

            nextSearchTime = Time.time + 0.1f;
        }

        if (targetChanged)
        {
            if (OnTargetChanged != null)
                OnTargetChanged(this, null);
        }
    }

    IEnumerable<GameObject> allConsideredObjects()
    {
        // The Enemies bit is tested on its own, so a value with both bits set yields enemies first
        // and then the player.
        if ((searchGroups & SearchGroups.Enemies) != 0)
        {
            foreach (Enemy enemy in ObjectManager.Enemies)
            {
                if (enemy.isIgnoredByAutoAim)
                    continue;
                
                Vector3 dist = enemy.transform.position - transform.position;
                if (Mathf.Abs(dist.z) > maxAllowedZDist)
                    continue;
                yield return enemy.gameObject;
            }
        }

        // The player is not filtered by z distance.
        if ((searchGroups & SearchGroups.Player) != 0 && Player.Instance != null)
            yield return Player.Instance.gameObject;
    }

    public override void OnPooled()
    { }

    public override void ResetBehaviour()
    { }
}

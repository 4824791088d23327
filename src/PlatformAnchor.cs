/*
 * Serializable data for platform spawning. Each Platform pairs a prefab with chance, unlock and
 * limit values set in the Inspector plus a runtime count, and each PlatformAnchor pairs a spawn
 * Transform with its runtime occupancy.
 */
using UnityEngine;

[System.Serializable]
public class Platform
{
    public GameObject Prefab;
    [Range(1f, 25f)]
    public int Chance = 1;
    [Range(0f, 25f)]
    public int AppearAfterDropoffCount = 0;
    [Range(1f, 10f)]
    public int LimitCount = 1;
    [System.NonSerialized]
    public int CurrentCount = 0;
}

[System.Serializable]
public class PlatformAnchor
{
    public Transform Anchor;
    [System.NonSerialized]
    public bool InUse = false;
    [System.NonSerialized]
    public Platform CurrentPlatform = null;
    [System.NonSerialized]
    public GameObject SpawnedPlatform = null;
}

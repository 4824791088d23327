/*
 * Maps prefab names, or PrefabNames enum values, to GameObjects, with per-device replacements.
 * EnsureInstance finds a scene object named "PrefabManager" or loads one from Resources. When it
 * creates the instance, it swaps each entry's PfbGameObject for the first override whose
 * TypeOverride matches the head device, or DebugOverride when that is set. Every static
 * Instantiate overload goes through EnsureInstance and GetInfo and then clones the selected
 * prefab. A string lookup returns null for an unknown name. An enum lookup indexes Prefabs by the
 * enum's integer value, so the array order must match PrefabNames.
 */
using System;
using UnityEngine;

[Serializable]
public class PrefabInfo
{
    /// <summary>
    /// Matched by GetInfo with an ordinal, case-sensitive comparison.
    /// </summary>
    public string Name;
    public GameObject PfbGameObject;
    /// <summary>
    /// Scanned in order, and the first entry whose TypeOverride equals the device wins.
    /// </summary>
    public PrefabOverride[] Overrides;
}

[Serializable]
public class PrefabOverride
{
    public HardwareSetup.DeviceType TypeOverride;
    public GameObject Override;
}

public class PrefabManager : MonoBehaviour
{
    public static PrefabManager Instance;

    public PrefabInfo[] Prefabs;
    public GameObject NewPrefab;
    public UnityEngine.Object Folder;
    /// <summary>
    /// NULL means the detected head device is used.
    /// </summary>
    public HardwareSetup.DeviceType DebugOverride = HardwareSetup.DeviceType.NULL;

    public static PrefabManager EnsureInstance()
    {
        // Once Instance is set, it is returned as is and device setup does not run again.
        if (Instance == null)
        {
            GameObject go = GameObject.Find("PrefabManager");
            if (go != null)
            {
                Instance = go.GetComponent<PrefabManager>();
                // The scene object found here is set up for the device in the same way as a loaded
                // one.
                Instance.SetupDeviceSpecificEffects();
                return Instance;
            }

            UnityEngine.Object pfb = Resources.Load("Prefabs/Support/PrefabManager");
            GameObject newObj = GameObject.Instantiate(pfb, Vector3.zero, Quaternion.identity) as GameObject;
            newObj.name = "PrefabManager";
            Instance = newObj.GetComponent<PrefabManager>();
            Instance.SetupDeviceSpecificEffects();
        }

        return Instance;
    }

    void SetupDeviceSpecificEffects()
    {
        HardwareSetup.DeviceType device = HardwareSetup.GetHeadDevice();
        if (DebugOverride != HardwareSetup.DeviceType.NULL)
        {
            device = DebugOverride;
        }

        foreach (PrefabInfo info in Prefabs)
        {
            for (int i = 0; i < info.Overrides.Length; i++)
            {
                PrefabOverride over = info.Overrides[i];
                if (over.TypeOverride == device)
                {
                    // Replaces the default prefab in place, so every later Instantiate for this
                    // entry clones the override.
                    info.PfbGameObject = over.Override;
                    break;
                }
            }
        }      
    }

    public PrefabInfo GetInfo( string name)
    {
        for (int i = 0; i < this.Prefabs.Length; i++)
        {
            PrefabInfo info = this.Prefabs[i];
            // With duplicate names, the first entry in the array is returned.
            if (info.Name.Equals(name, System.StringComparison.Ordinal))
            {
                return info;
            }
        }

        return null;
    }

    public static GameObject Instantiate( string name, Transform parent, bool InstantiateInWorldSpace = false)
    {
        PrefabManager instance = PrefabManager.EnsureInstance();
        PrefabInfo info = instance.GetInfo(name);
        if (info == null)
        {
            return null;
        }

        GameObject pfb = info.PfbGameObject;
        // When InstantiateInWorldSpace is false, the prefab's local transform is kept relative to
        // the parent.
        GameObject go = (GameObject)GameObject.Instantiate(pfb, parent, InstantiateInWorldSpace);   
        return go;
    }

    public static GameObject Instantiate( string name, Vector3 position, Quaternion rotation, Transform parent = null)
    {
        PrefabManager instance = PrefabManager.EnsureInstance();
        PrefabInfo info = instance.GetInfo(name);
        if (info == null)
        {
            return null;
        }

        GameObject pfb = info.PfbGameObject;
        // A null parent creates a root object at the given pose.
        GameObject go = (parent == null) ? (GameObject)GameObject.Instantiate(pfb, position, rotation) : (GameObject)GameObject.Instantiate(pfb, position, rotation, parent);        
        return go;
    }

    //
    // Below are Enum accessers and Instantiators.
    //

    public PrefabInfo GetInfo(PrefabNames name)
    {
        // For example, a value whose integer is 3 returns Prefabs[3]. This overload does no name
        // check, so a reordered array silently returns the wrong prefab.
        return Prefabs[(int)name];
    }


    public static GameObject Instantiate(PrefabNames name, Transform parent, bool InstantiateInWorldSpace = false)
    {
        PrefabManager instance = PrefabManager.EnsureInstance();
        PrefabInfo info = instance.GetInfo(name);
        if (info == null)
        {
            return null;
        }

        GameObject pfb = info.PfbGameObject;
        GameObject go = (GameObject)GameObject.Instantiate(pfb, parent, InstantiateInWorldSpace);
        return go;
    }

    public static GameObject Instantiate(PrefabNames name, Vector3 position, Quaternion rotation, Transform parent = null)
    {
        PrefabManager instance = PrefabManager.EnsureInstance();
        PrefabInfo info = instance.GetInfo(name);
        if (info == null)
        {
            return null;
        }

        GameObject pfb = info.PfbGameObject;
        GameObject go = (parent == null) ? (GameObject)GameObject.Instantiate(pfb, position, rotation) : (GameObject)GameObject.Instantiate(pfb, position, rotation, parent);
        return go;
    }

    public static GameObject Instantiate(PrefabNames name)
    {
        PrefabManager instance = PrefabManager.EnsureInstance();
        PrefabInfo info = instance.GetInfo(name);
        if (info == null)
        {
            return null;
        }

        GameObject pfb = info.PfbGameObject;
        // Not parented, so the clone keeps the prefab's own position and rotation.
        GameObject go = (GameObject)GameObject.Instantiate(pfb);
        return go;
    }
}

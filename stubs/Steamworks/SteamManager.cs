// Stand-in for Steamworks.NET's usual SteamManager script: a self-creating singleton that starts the Steam API and runs its callbacks each frame.
using Steamworks;
using UnityEngine;

public class SteamManager : MonoBehaviour
{
    static SteamManager s_instance;
    bool m_bInitialized;

    public static SteamManager Instance
    {
        get
        {
            if (s_instance == null) return new GameObject("SteamManager").AddComponent<SteamManager>();
            return s_instance;
        }
    }

    public static bool Initialized => Instance.m_bInitialized;

    void Awake()
    {
        if (s_instance != null) { Destroy(gameObject); return; }
        s_instance = this;
        DontDestroyOnLoad(gameObject);
        m_bInitialized = SteamAPI.Init();
        if (!m_bInitialized) Debug.LogError("[Steamworks.NET] SteamAPI_Init() failed.");
    }

    void OnDestroy()
    {
        if (s_instance != this) return;
        s_instance = null;
        if (m_bInitialized) SteamAPI.Shutdown();
    }

    void Update()
    {
        if (m_bInitialized) SteamAPI.RunCallbacks();
    }
}

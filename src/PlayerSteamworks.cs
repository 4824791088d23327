using UnityEngine;

/// <summary>
/// Keeps the Steam connection up on the "steam" platform. Creating it starts SteamManager, which
/// initialises the Steam API and runs its callbacks each frame. If Steam was not running at that
/// moment, the failed manager is dropped every RetryInterval seconds so the next one tries again,
/// and the code waiting on SteamManager.Initialized goes on once Steam is up.
/// </summary>
public class PlayerSteamworks : SingletonMonoBehaviourOnDemand<PlayerSteamworks>
{
    public float RetryInterval = 5f;

    float nextRetryAt;

    void Awake()
    {
        DontDestroyOnLoad(gameObject);
        // Asking starts SteamManager, so the API is initialised from here on.
        Debug.LogFormat("PlayerSteamworks: Steam initialized: {0}", SteamManager.Initialized);
        nextRetryAt = Time.realtimeSinceStartup + RetryInterval;
    }

    void Update()
    {
        if (SteamManager.Initialized)
        {
            return;
        }

        if (Time.realtimeSinceStartup >= nextRetryAt)
        {
            nextRetryAt = Time.realtimeSinceStartup + RetryInterval;
            Debug.Log("PlayerSteamworks: Steam is not initialized, retrying");
            Destroy(SteamManager.Instance.gameObject);
        }
    }
}

using System;
using System.Collections;
using System.Collections.Generic;
using System.Net;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using I2.Loc;
using UnityEngine;
using UnityEngine.XR;
using Debug = UnityEngine.Debug;

[Serializable]
public class GameException
{
    public string Message;
    public string Stacktrace;

    public GameException(string message, string stacktrace)
    {
        Message = message;
        Stacktrace = stacktrace;
    }
}

[Serializable]
public class AnalyticsSession
{
    public long SubmissionDateTicks;
    public long SessionStartedTicks;
    public int SessionNumber;
    public GameState SessionState;
    public bool ForcedQuit;

    public int HighestScore;
    public int CurrentScore;

    public int BuildingCrashes;
    public int CarCrashes;
    public int BearsKilled;

    public int TotalDrillsSpawned;
    public int TotalLasersSpawned;
    public int TotalMinesSpawned;
    public int TotalMissilesSpawned;

    public int HitByMissile;
    public int HitByDrill;
    public int HitByLaser;
    public int HitByMine;

    public int TriggeredMine;
    public int MissileHitCrate;

    public int CaughtByMagnet;
    public int StolenByMagnet;
    public int RecoveredByMagnet;

    public int GoldenEggsSpawned;
    public int GoldenCarsSpawned;

    public int GoldBirdEggsTriggered;
    public int GoldEggsWreckingBalled;
    public int GoldBirdsCollected;
    public int GoldBirdsWreckingBalled;
    public int GoldBirdsBlackHoled;

    public int GoldCarsCollected;
    public int GoldCarsBlackHoled;
    public int GoldCarsWreckingBalled;

    public int MissilesWreckingBalled;
    public int BirdWreckingBalled;

    public int GoldCarsCoinsCollected;
    public int GoldCarsCoinsCollectedAverage;

    public int TimesHitArcadeMachine;
    public int TimesHitArcadeJoystick;

    public int FragmentsCollected;

    public string VR;
    public string GPU;
    public string CPU;
    public int RAM;
    public int VRAM;
    public bool UnityEditor;
    public string Display;
    public string Input;
    public int GamesettingsHash;
    public string StartupId;

    public string AnonymousId;
    public string SystemLanguage;
    public string LocalizationManagerLanguageCode;

    public List<Snapshot> Snapshots = new List<Snapshot>();
    public List<GameException> Exceptions = new List<GameException>();
    public List<DeliveryTypeStats> DeliveryStats = new List<DeliveryTypeStats>();
    public List<string> ConnectedControllers = new List<string>();

    public void Setup()
    {
        SessionStartedTicks = DateTime.Now.ToUniversalTime().Ticks;
        SessionState = SingletonMonoBehaviourOnDemand<GameStateManager>.Instance != null
            ? SingletonMonoBehaviourOnDemand<GameStateManager>.Instance.gameState : GameState.None;

        VR = XRDevice.model;
        GPU = SystemInfo.graphicsDeviceName;
        VRAM = SystemInfo.graphicsMemorySize;
        CPU = SystemInfo.processorType;
        RAM = SystemInfo.systemMemorySize;
        Display = HardwareSetup.GetHeadDevice().ToString();
        Input = HardwareSetup.GetInputDevice().ToString();

        GamesettingsHash = SingletonMonoBehaviourOnDemand<GameSettings>.Instance != null
            ? SingletonMonoBehaviourOnDemand<GameSettings>.Instance.SettingsHash : 0;

        SystemLanguage = System.Globalization.CultureInfo.InstalledUICulture.Name;
        LocalizationManagerLanguageCode = LocalizationManager.CurrentLanguageCode;

        SessionNumber = PlayerPrefs.GetInt("SessionNumber", 0);
        PlayerPrefs.SetInt("SessionNumber", ++SessionNumber);

        string anonid = PlayerPrefs.GetString("AnonymousId", Guid.NewGuid().ToString());
        PlayerPrefs.SetString("AnonymousId", anonid);
        AnonymousId = anonid;

        HighestScore = PlayerPrefs.GetInt("HighScore", 0);

        if (string.IsNullOrEmpty(AnalyticsManager.StartupId))
        {
            AnalyticsManager.StartupId = Guid.NewGuid().ToString();
        }

        StartupId = AnalyticsManager.StartupId;

        // Controllers.
        if (Rewired.ReInput.controllers != null)
        {
            var controllers = Rewired.ReInput.controllers.Controllers;
            foreach (var controller in controllers)
            {
                ConnectedControllers.Add(controller.name);
            }
        }
        
        UnityEditor = false;
#if UNITY_EDITOR

        UnityEditor = true;
#endif
    }

    public DeliveryTypeStats GetDeliveryStats(DeliveryType bearType)
    {
        foreach (var deliveryTypeStats in DeliveryStats)
        {
            if (deliveryTypeStats.BearType == bearType) return deliveryTypeStats;
        }

        return null;
    }
}

[Serializable]
public class SerializableQuaternion
{
    public float x;
    public float y;
    public float z;
    public float w;
}

[Serializable]
public class SerializableVector3
{
    public float x;
    public float y;
    public float z;
}

[Serializable]
public class DeliveryTypeStats
{
    public DeliveryType BearType;
    public int DeliveryCount;
    public float AverageDeliveryTime;
}

public static class DeliveryTypeMatcher
{
    public static Dictionary<Type, DeliveryType> Matches;
    static DeliveryTypeMatcher()
    {
        
        var matches = new Dictionary<Type, DeliveryType>();
        matches.Add(typeof(BearPassengerTaxi),          DeliveryType.Timed);
        matches.Add(typeof(BearPassengerCollection),    DeliveryType.Pickups);
        matches.Add(typeof(BearPassengerWrecking),      DeliveryType.Wrecking);
        matches.Add(typeof(BearPassengerScientist),     DeliveryType.Scientist);
        matches.Add(typeof(BearPassengerPoliceChaseRobber),   DeliveryType.PoliceChase);
        matches.Add(typeof(BearPassengerBasket),        DeliveryType.BabyCatcher);
        matches.Add(typeof(BearPassengerArtist),        DeliveryType.Artist);
        matches.Add(typeof(BearPassengerStopGo),        DeliveryType.StopGo);
        matches.Add(typeof(BearPassengerOnFire),        DeliveryType.OnFire);
           
        Matches = matches;
    }
}

[Serializable]
public class Snapshot
{
    public long Time;
    public float Frametime;

    public int CurrentScore;

    public int BirdCount;
    public int CarCount;
    public int BuildingCount;

    public int MissilesAround;
    public int MagnetBanditsAround;
    public int MinesAround;
    public int DrillsAround;
    public int CurrentDeliveries;
    public DeliveryType CurrentDelivery;
    public int LasersAround;
    public int BulletHellWaveNumber;

    public void Setup()
    {
        Time = DateTime.Now.Ticks / TimeSpan.TicksPerSecond;
        Frametime = AnalyticsManager.CurrentFrametimeAverage;

        CurrentScore = SingletonMonoBehaviourOnDemand<GameStatusManager>.Instance.money;
        CurrentDeliveries = SingletonMonoBehaviourOnDemand<GameStatusManager>.Instance.OrdersCompleted;

        BirdCount   = TypedObjectTracking<BirdUnit>.Instances.Count;
        CarCount    = TypedObjectTracking<CivilianVehicle>.Instances.Count;

        MinesAround = TypedObjectTracking<BanditMine>.Instances.Count;
        MissilesAround = TypedObjectTracking<BanditMissile>.Instances.Count;
        MagnetBanditsAround = TypedObjectTracking<BanditMagnet>.Instances.Count;
        LasersAround = TypedObjectTracking<MineLaser>.Instances.Count;
        DrillsAround = TypedObjectTracking<BanditDrill>.Instances.Count;
    }
}

[SelectionBase]
public class AnalyticsManager : SingletonMonoBehaviourOnDemand<AnalyticsManager>
{
    [ReadOnly] public AnalyticsSession DebugCurrentSession;

    public static AnalyticsSession CurrentSession = null;
    public static string StartupId;

    [NonSerialized]
    public bool BusySending = false;
    [NonSerialized]
    public bool AlreadyAttemptedExitSubmit = false;

    public static float CurrentFrametimeAverage = 0;
    private int CurrentFrameCount = 0;
    private float LastFrametime = 0;

    [NonSerialized] 
    private string serverUrl = "https://analytics.example/";

    private static string JsonString = null;

    private float LastPassengerPickup = 0;
    private DeliveryType LastPassengeryType;

    private Coroutine FramerateRoutine;
    
    private int PreFrenzyCoins;
    private int FrenzyCount;
    
    private void OnEnable()
    {
        SingletonMonoBehaviourOnDemand<EventManager>.Instance.EventGameStateChanged += OnGameStateChanged;

        SingletonMonoBehaviourOnDemand<EventManager>.Instance.EventOnPickup += OnPassengerPickup;
        SingletonMonoBehaviourOnDemand<EventManager>.Instance.EventOnDropoff += OnPassengerDropoff;
        SingletonMonoBehaviourOnDemand<EventManager>.Instance.EventOnAbort += OnPassengerAbort;

        SingletonMonoBehaviourOnDemand<EventManager>.Instance.EventLanderFrenzyStart += OnFrenzyStarted;
        SingletonMonoBehaviourOnDemand<EventManager>.Instance.EventLanderFrenzyEnd += OnFrenzyEnded;

        Application.logMessageReceived += OnLog;
        
        FramerateRoutine = StartCoroutine(DoWatchFramerate());
    }
    
    private void OnDisable()
    {
        SingletonMonoBehaviourOnDemand<EventManager>.Instance.EventGameStateChanged -= OnGameStateChanged;

        SingletonMonoBehaviourOnDemand<EventManager>.Instance.EventOnPickup -= OnPassengerPickup;
        SingletonMonoBehaviourOnDemand<EventManager>.Instance.EventOnDropoff -= OnPassengerDropoff;
        SingletonMonoBehaviourOnDemand<EventManager>.Instance.EventOnAbort -= OnPassengerAbort;

        SingletonMonoBehaviourOnDemand<EventManager>.Instance.EventLanderFrenzyStart -= OnFrenzyStarted;
        SingletonMonoBehaviourOnDemand<EventManager>.Instance.EventLanderFrenzyEnd -= OnFrenzyEnded;

        Application.logMessageReceived -= OnLog;

        if (FramerateRoutine != null)
        {
            StopCoroutine(FramerateRoutine);
        }
    }
    
    private void OnLog(string message, string stacktrace, LogType logType)
    {
        if (!SingletonMonoBehaviourOnDemand<GameSettings>.Instance.OptionEnableAnonymousExceptionReportingWithAnalytics
        || CurrentSession == null
        || logType == LogType.Warning
        || logType == LogType.Assert
        || logType == LogType.Log)
        {
            return;
        }

        var exception = new GameException(message, stacktrace);
        CurrentSession.Exceptions.Add(exception);
    }
    
    private void OnFrenzyStarted(Lander lander)
    {
        PreFrenzyCoins = SingletonMonoBehaviourOnDemand<GameStatusManager>.Instance.money;
    }
    
    private void OnFrenzyEnded(Lander lander)
    {
        var delta = SingletonMonoBehaviourOnDemand<GameStatusManager>.Instance.money - PreFrenzyCoins;
        if (CurrentSession != null)
        {
            FrenzyCount++;
            
            CurrentSession.GoldCarsCoinsCollected += delta;
            CurrentSession.GoldCarsCoinsCollectedAverage = CurrentSession.GoldCarsCoinsCollected / FrenzyCount;
        }
    }

    private void OnApplicationQuit()
    {
        if (AlreadyAttemptedExitSubmit) return;
        if (!BusySending) 
        {
            Debug.LogWarning("Game was forced shut, maybe through X button.");

            if (CurrentSession == null || !SingletonMonoBehaviourOnDemand<GameSettings>.Instance.OptionEnableAnonymousAnalytics) 
            {
                Debug.LogWarning("Couldnt find session, or analytics were disabled. Wont send!");
                return;
            }

            CurrentSession.ForcedQuit = true;
            SubmitCurrentSession();
            AlreadyAttemptedExitSubmit = true;
        }
    }

    private void OnGameStateChanged(GameState oldState, GameState newState)
    {
        if (newState == GameState.Game
        ||  newState == GameState.FirstTimeStartup
        ||  newState == GameState.Title 
        || newState == GameState.BulletHell
        || newState == GameState.GameHard)
        {
            ConfigureNewSession();
            return;
        }

        if (newState == GameState.Finish)
        {
            SubmitCurrentSession();
            return;
        }
    }

    private void OnPassengerPickup(Lander lander, DropoffZone pickupZone, DropoffZone deliverZone)
    {
        LastPassengerPickup = Time.time;

        if (lander.CurrentPassenger != null)
        {
            bool result = DeliveryTypeMatcher.Matches.TryGetValue(lander.CurrentPassenger.GetType(), out LastPassengeryType);
            if (!result)
            {
                Debug.LogWarningFormat("Couldn't find type for passenger: {0}", lander.CurrentPassenger.GetType().Name);
                LastPassengeryType = DeliveryType.None;
            }
        }
        else
        {
            LastPassengeryType = DeliveryType.None;
        }

        var snapshot = new Snapshot();
        snapshot.Setup();
        snapshot.CurrentDelivery = LastPassengeryType;

        CurrentSession.Snapshots.Add(snapshot);
    }
    
    private void OnPassengerDropoff(Lander lander, DropoffZone pickupZone, DropoffZone deliverZone)
    {
        var deliveryTime = Time.time - LastPassengerPickup;

        var existingStats = CurrentSession.GetDeliveryStats(LastPassengeryType);
        if (existingStats == null)
        {
            existingStats = new DeliveryTypeStats();
            existingStats.BearType = LastPassengeryType;
            existingStats.DeliveryCount = 1;
            existingStats.AverageDeliveryTime = deliveryTime;
            CurrentSession.DeliveryStats.Add(existingStats);
        }
        else
        {
            existingStats.DeliveryCount++;
            existingStats.AverageDeliveryTime =
                existingStats.AverageDeliveryTime + (deliveryTime - existingStats.AverageDeliveryTime)
                / existingStats.DeliveryCount;
        }
    }

    private void OnPassengerAbort(Lander lander, DropoffZone pickupZone, DropoffZone deliverZone)
    {
        
    }
    
    public void ConfigureNewSession()
    {
        CurrentSession = new AnalyticsSession();
        CurrentSession.Setup();
        DebugCurrentSession = CurrentSession;
        
        FrenzyCount = 0;
        PreFrenzyCoins = 0;
    }

    public void SubmitCurrentSession()
    {
        if (!SingletonMonoBehaviourOnDemand<GameSettings>.Instance.OptionEnableAnonymousAnalytics) return;

        if (CurrentSession == null)
        {
            Debug.LogWarning("Tried to submit a session that hasn't started yet?");
            return;
        }

        CurrentSession.SubmissionDateTicks = System.DateTime.Now.ToUniversalTime().Ticks;

        CurrentSession.CurrentScore = SingletonMonoBehaviourOnDemand<GameStatusManager>.Instance.money;
        if(CurrentSession.CurrentScore > CurrentSession.HighestScore) {
            
            CurrentSession.HighestScore = CurrentSession.CurrentScore;
        }

        JsonString = JsonUtility.ToJson(CurrentSession);

        Debug.LogFormat("Submitting analytics: {0}", JsonString);

        BusySending = true;
        Thread postUrlThread = new Thread(SubmitUrl);
        postUrlThread.Start();

    }

    private IEnumerator DoWatchFramerate()
    {
        CurrentFrametimeAverage = Time.deltaTime;
        CurrentFrameCount = 0;
        while (true)
        {
            yield return null;

            CurrentFrameCount = Mathf.Min(CurrentFrameCount + 1, 180);

            float frametimeMs = Time.deltaTime * 1000;
            LastFrametime = frametimeMs;
            CurrentFrametimeAverage += (frametimeMs - CurrentFrametimeAverage) / CurrentFrameCount;
        }
    }

    private void SubmitUrl()
    {
        if (!SingletonMonoBehaviourOnDemand<GameSettings>.Instance.OptionEnableAnonymousAnalytics)
        {
            BusySending = false;
            return;
        }

        try
        {
            ServicePointManager.ServerCertificateValidationCallback = MyRemoteCertificateValidationCallback;

            string serverOverride = SingletonMonoBehaviourOnDemand<GameSettings>.Instance.AnalyticsServerOverride;
            string GameSettingsEndpoint = String.Format("{0}submitanalytics", string.IsNullOrEmpty(serverOverride) ? serverUrl : serverOverride);
            WebClient client = new WebClient();

            // This is where the request is sent to the server!
            string response = client.UploadString(GameSettingsEndpoint, JsonString);
            Debug.LogFormat("Response from server: {0}", response);
            BusySending = false;
        }
        catch (Exception e)
        {
            Debug.LogError("The analytics server might be down. Not a big deal!");
            Debug.LogErrorFormat("Error submitting anonymous analytics: {0}", e.Message);
            BusySending = false;
        }
    }

    public bool MyRemoteCertificateValidationCallback(System.Object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors sslPolicyErrors)
    {
        bool isOk = true;
        if ((sslPolicyErrors & (SslPolicyErrors.RemoteCertificateNameMismatch | SslPolicyErrors.RemoteCertificateNotAvailable)) != 0) {
            return false;
        }
        // If there are errors in the certificate chain, look at each error to determine the cause.
        if (sslPolicyErrors != SslPolicyErrors.None) {
            for (int i=0; i<chain.ChainStatus.Length; i++) {
                if (chain.ChainStatus[i].Status == X509ChainStatusFlags.RevocationStatusUnknown) {
                    continue;
                }
                chain.ChainPolicy.RevocationFlag = X509RevocationFlag.EntireChain;
                chain.ChainPolicy.RevocationMode = X509RevocationMode.Online;
                chain.ChainPolicy.UrlRetrievalTimeout = new TimeSpan (0, 1, 0);
                chain.ChainPolicy.VerificationFlags = X509VerificationFlags.NoFlag;
                bool chainIsValid = chain.Build ((X509Certificate2)certificate);
                if (!chainIsValid) {
                    isOk = false;
                    break;
                }
            }
        }
        return isOk;
    }
}

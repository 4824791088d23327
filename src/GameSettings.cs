/*
 * Holds the tunable game settings as public fields on one on-demand singleton component, filled
 * from JSON through GameSettingsSerializeHelper. Enabling it reads the Default file into the
 * instance, then applies each "--config <name>" command-line argument on top and records the hash
 * of the last override read in SettingsHash. Because JsonUtility.FromJsonOverwrite assigns only
 * the fields present in the JSON, an override file can hold just the keys it changes, and every
 * other field keeps the value already loaded.
 */
using System;
using UnityEngine;
using Rewired;
using Solvanix.Util.Extension;

#pragma warning disable CS0414

/// <summary>
/// Every public instance field maps to a JSON key of the same name; renaming a field makes existing
/// files stop setting it, and it then keeps its previous value.
/// </summary>
[Serializable]
public class GameSettings : SingletonMonoBehaviourOnDemand<GameSettings>
{
    /// <summary>
    /// Static, so JsonUtility neither writes nor reads it; it is the base name that becomes
    /// Default.json in the GameSettings folder one level above Application.dataPath for reads,
    /// writes and editor reloads.
    /// </summary>
    public static string DefaultGameSettingsFile = "Default";

    // Main
    public string GameVersion;
    /// <summary>
    /// Runtime edits to these fields last only until the next reload, which overwrites every key
    /// the file contains.
    /// </summary>
    public bool EnableGuiDebug;
    public bool EnableCameraMouseEvents;
    public bool EnablePauseAllowed;
    public string VRHeadsetOverride;
    public string InputDeviceOverride;
    public string PlatformSDK;

    public bool GameGraphicsEnablePostProcessing;
    public int OverrideTargetFramerate;
    public float OverrideXRRenderViewportScale;
    public float OverrideXREyeResolutionScale;


    // Camera
    public bool HailOnThrust;
    public bool DisableEverythingExceptShipAndTower;
    public float CameraOffsetX;
    public float CameraOffsetY;
    public float CameraOffsetZ;
    public float CameraDistance;
    public bool InputOptionAllowLockedPositionToggle;
    public bool InputOptionAllowLockedRotationToggle;
    public bool InputOptionAllowFreeformToggle;
    public bool InputOptionAllowZTarget;
    public bool InputOptionSmoothThirdPersonCamera;
    public float InputOptionAngleLerpRate;
    public float InputOptionHorizontalSensitivity;
    public float InputOptionVerticalSensitivity;
    public bool InputOptionEnableVibrations;
    public float InputOptionVibrationIntensityXInput;
    public float InputOptionVibrationIntensityDS4;
    public float InputOptionVibrationIntensityOther;
    public bool InputOptionSmoothThirdPersonCameraAngles;
    public bool InputOptionChaseCam;
    public bool DisableBearOrderBubbles;
    public bool DisableTaxiOrderBonusMessage;
    public bool DisableAllpopupTextMessages;
    public bool DisableScoreboardFromShowing;
    public bool CameraReverseOrientation;
    public float CameraAutocorrectLerpRate;
    public float FreeCamLookHorizontalSensitivity;
    public float FreeCamLookVerticalSensitivity;
    public float FreeCamMoveHorizontalSensitivity;
    public float FreeCamMoveVerticalSensitivity;

    // Game Options
    public bool ForceTutorialAlways;
    public int GameOptionMaximumShaderLOD;
    public bool GameOptionEnableCheatCodes;
    public bool GameOptionMissilesBreakCrates;
    public bool GameOptionEnableMusic;
    public bool GameOptionEnableLeaderboard;
    public bool GameOptionEnableStartMenu;
    public bool GameOptionEnableGui;
    public bool GameOptionGoldenBirds;
    public bool GameOptionGoldenBears;
    public bool GameOptionGoldenBearsRandomFragmentSpawns;
    public bool GameOptionGoldenBearsImmediateStart;
    public bool GameOptionDeliveryMessages;
    public bool GameOptionFirstDeliveryFromSpawn;
    public bool GameOptionShowOffscreenLanderIcon;
    public bool OptionEnableAnonymousAnalytics;
    public bool OptionEnableAnonymousExceptionReportingWithAnalytics;
    // When non-empty, replaces AnalyticsManager's built-in server address (ends with '/').
    public string AnalyticsServerOverride;

    // Platforms
    public float GameOptionPlatformSpawnChance;
    public float GameOptionPlatformDespawnChance;
    public int GameOptionPlatformInitialCount;

    // Game Match
    public int GameMoneyInitial;
    public int GameMoneyRequiredToUnlockBulletHell;
    public int GameMoneyRequiredToUnlockHardMode;
    public float GameCameraScale;

    // Populations : Bears
    public int BearPopulationPerPlatformMin;
    /// <summary>
    /// Loaded independently of the Min value; this class keeps no order between the two.
    /// </summary>
    public int BearPopulationPerPlatformMax;

    // Populations : Crow
    public int BirdPopulationGlobalMaxBase;
    public int BirdPopulationGlobalMaxPerPlatform;
    public float BirdPopulationSpawnRate;
    public float GoldenBirdCooldown;
    public float GoldenBirdChance;

    // Populations : Bears
    public float GoldenBearFragmentSpawnInterval;
    public float GoldenBearFragmentLifetime;
    public float GoldenBearFragmentSpawnOnDropoffChancePerPickup;
    public float GoldenBearFragmentSpawnOnDropoffChanceCap;
    public int GoldenBearFragments;

    // Game Round
    public int AutoStartTimeSeconds;
    public int RoundTimeSeconds;

    // Deliveries
    public float PassengerRewardTimeWeightPickup;
    public float PassengerRewardTimeWeightDelivery;
    public float PassengerDeliverRewardTimeBase;
    public float PassengerDeliverRewardTimePerUnitDistance;
    public int PassengerDeliverRewardMoney;
    public float PassengerDeliverTimeout;
    public int PassengerNumOrdersCompletedUntilCarsEnter;
    public float PassengerCollectItemTimeBonus;
    public float PassengerWreckingItemTimeBonus;
    public int GoldenCarBlackHoleReward;
    public int GoldenBirdBlackHoleReward;

    // Lander
    public float LanderDamageStunTime;
    public float LanderDamageStunLoseGameTime;
    public float LanderDamageStunLoseGameTimePassengerTimeFactor;
    public float LanderDamageInvincibleTime;
    public float LanderDamageInvincibleStunFactor;
    public float LanderFuelMax;
    public float LanderFuelRefuelRate;
    public float LanderFuelDrainRate;
    public float LanderThrustForce;
    public float LanderThrustCarryPenaltyMassFactor;
    public float LanderThrustForceNoFuelMultiplier;
    public float LanderThrustTriggerPower;
    public bool LanderSlamDown;
    public bool LanderSlamDpad;
    public float LanderSlamForce;
    public float LanderSlamCooldown;
    public float LanderDeviceRotationXAxisOffset;
    public float LanderDeviceRotationXAxisScaleForward;
    public float LanderDeviceRotationXAxisScaleBackward;
    public float LanderDeviceRotationLerp;
    public float LanderTorqueMaxAngularVelocity;
    public float LanderTorqueForce;
    public float LanderTorqueApproachDampen;
    public float LanderTorqueApproachDampenPower;
    public float LanderBrakeForce;
    public float LanderBrakeForceRamp;
    public float LanderBrakeTorque;
    public float LanderBrakeTorqueRamp;
    public float LanderBrakeReleaseRamp;
    public float LanderWinchBreakForce;
    public float LanderHitSurfaceBounceForce;

    // Challenge Mode
    public float ChallengeModeToubleStartBoost;
    public float TroubleStartDelay;
    public float TroubleChanceCap;
    public float TroubleChanceIncrease;
    public float TroubleChanceScoreFactor;
    public float TroubleChanceAddOnDelivery;
    public float TroubleChanceAddOnGoldCar;

    // Bandit Weights
    public float TroubleChanceWeightBanditMagnets;
    public float TroubleChanceWeightBanditMissiles;
    public float TroubleChanceWeightBanditMines;

    // Bandit Missile Launcher
    public float BanditMissileLauncherStayTime;
    public float BanditMissileLauncherBarrageInterval;
    public int BanditMissileLauncherBarrageShots;
    public float BanditMissileLauncherBarrageShotInterval;
    public float BanditMissileLauncherScanRange;

    // Bandit Mine Dropper
    public int BanditMineDropperShots;
    public float BanditMineHeight;
    public float BanditMineWide;
    public float BanditMineLifetime;

    // Bandit Magnet
    public float BanditMagnetPullForce;
    public float BanditMagnetPullForceBoost;
    public float BanditMagnetCoinsSteal;

    // Car Traffic
    public bool TrafficPreSpawn;
    public int TrafficCarLimit;
    public float TrafficCarSpeedMultiplier;
    public float TrafficCarGoldenCarChance;
    /// <summary>
    /// Like the bear population pair, Min and Max are read separately with no order kept between
    /// them.
    /// </summary>
    public float TrafficCarGoldenCarDelayMin;
    public float TrafficCarGoldenCarDelayMax;

    // Network
    public bool PhotonOfflineMode;
    public int PhotonNetworkSendRate;

    // Localization
    public string LanguageCodeDefault;

    // Sound
    public bool AudioMuted;

    // WreckingBear and ScientistBear
    public bool WreckingBearAutoSpin;
    public float WreckingBearSpinSpeed;
    public float WreckingBearSpinSpeedApplyToLanderFactor;
    public float WreckingBearSpinWarmupTime;
    public bool ScientistBearWobblyJoints;

    /// <summary>
    /// Not serialized, so reading or writing JSON never touches it; ReadSettings discards the hash
    /// ReadSingle returns, leaving the override path here as the one place that sets it, and a
    /// missing override file stores -1.
    /// </summary>
    [NonSerialized]
    public int SettingsHash = 0;

    /// <summary>
    /// Re-reads the Default file over the live instance without re-applying --config overrides, so
    /// values an override set remain until the Default file itself contains those keys.
    /// </summary>
    [ConsoleCommand("settings.reload", "shift+r")]
    public static void SettingsReload()
    {
        // Static, and acts on GameSettings.Instance through the helper rather than on any
        // particular component.
        GameSettingsSerializeHelper.Instance.ReadSettings();
    }

    public void OnEnable()
    {
        // The Default file must load first so that override files replace only the keys they list.
        GameSettingsSerializeHelper.Instance.ReadSettings();

        // Check if the settings have been overridden
        CheckConfigOverride();
    }

    /// <summary>
    /// Scans the raw process arguments; each "--config" followed by a name loads that file over the
    /// instance in argument order, so with "--config a --config b" file b wins for shared keys and
    /// its hash is kept.
    /// </summary>
    static void CheckConfigOverride()
    {
        GameSettingsSerializeHelper settingsHelper = GameSettingsSerializeHelper.Instance;

        // Check system command line
        string commandLineString = Environment.CommandLine;
        string[] commandLineArgs = Environment.GetCommandLineArgs();
        for (int index = 0; index < commandLineArgs.Length; index += 1)
        {
            string arg = commandLineArgs[index];
            // A trailing "--config" with nothing after it is skipped by the bounds check.
            if (arg == "--config" && index + 1 < commandLineArgs.Length)
            {
                // For "game.exe --config Hard", configName is "Hard" and the file read is
                // Hard.json in the GameSettings folder.
                string configName = commandLineArgs[index + 1];
                Debug.LogFormat("Loading --config override: '{0}'", configName);
                // A name with no matching file logs "Settings not found", leaves all fields
                // unchanged and sets SettingsHash to -1.
                Instance.SettingsHash = settingsHelper.ReadSingle<GameSettings>(configName, Instance);
            }
        }
    }
}

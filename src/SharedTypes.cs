/*
 * Declares shared data types with no behaviour: gameplay, input and state enums, event and
 * callback signatures, and provider interfaces for controller, headset and localization code.
 * Several enums are Serializable or carry explicit numbers, so their member order and values are
 * part of how they are stored and compared.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using System.Resources;
using DG.Tweening;
using Gvr.Internal;

/// <summary>
/// Members take implicit values 0 to 9, with None as the default 0; Unity stores enum fields as
/// integers, so reordering or inserting members changes what saved fields mean.
/// </summary>
[Serializable]
public enum DeliveryType
{
	None,
	Timed,
	Pickups,
	Wrecking,
	Scientist,
	BabyCatcher,
	PoliceChase,
	Artist,
	StopGo,
	OnFire
}

[Serializable]
public enum DropoffStatus
{
	Empty,
	PickupReady,
	DropoffPending,
	DropoffReady
}

public struct ClickedEventArgs
{
	public wvr.WVR_DeviceType device;
	public uint flags;
	public Vector2 axis;
}

public enum EControllerButtons
{
	/// <summary>
	/// These values are not independent bits: Trigger (17) equals Menu (1) OR Touchpad (16), so
	/// combining members with bitwise OR cannot be told apart from Trigger.
	/// </summary>
	Menu = 1,
	Touchpad = 16,
	Trigger = 17
}

public delegate void ClickedEventHandler(object sender, ClickedEventArgs e);

public enum InputActionButton
{

	/// <summary>
	/// ANY is the sum of BTN_ONE through BTN_MENU (2+4+8+16+32+64+128+256+512 = 1022), so masking
	/// with it tests those nine bits; bit 1 and BTN_SYSTEM are outside it.
	/// </summary>
	ANY = 1022,
	BTN_ONE = 2,
	BTN_TWO = 4,
	BTN_THREE = 8,
	BTN_FOUR = 16,
	BTN_WINCH = 32,
	BTN_RAW_TRIGGER = 64,
	BTN_RAW_GRIP = 128,
	BTN_RAW_TRACKPAD = 256,
	BTN_MENU = 512,

	/// <summary>
	/// BTN_SYSTEM (1024) is the only button bit not covered by ANY.
	/// </summary>
	BTN_SYSTEM = 1024
}

[Serializable]
public enum GameState
{
	None,
	FirstTimeStartup,
	Title,
	Game,
	Finish,
	Attract,
	PerformanceTest,
	BulletHell,
	GameHard,
	Tutorial
}

public enum GvrConnectionState
{
	/// <summary>
	/// Error sits at -1, so the rest run Disconnected 0, Scanning 1, Connecting 2, Connected 3.
	/// </summary>
	Error = -1,
	Disconnected,
	Scanning,
	Connecting,
	Connected
}

public enum GvrErrorType
{
	None,
	/// <summary>
	/// NoFrameAavilable follows as 3; after the jump, NoPropertyAvailable becomes 1000001.
	/// </summary>
	ControllerCreateFailed = 2,
	NoFrameAavilable,
	NoEventAvailable = 1000000,
	NoPropertyAvailable
}

public enum GvrEventType
{
	/// <summary>
	/// Invalid is -1 and the numbering restarts at 1, giving SafetyRegionExit 2 and
	/// SafetyRegionEnter 3; 0 has no member.
	/// </summary>
	Invalid = -1,
	Recenter = 1,
	SafetyRegionExit,
	SafetyRegionEnter
}

public enum GvrKeyboardError
{
	UNKNOWN,
	SERVICE_NOT_CONNECTED,
	NO_LOCALES_FOUND,
	SDK_LOAD_FAILED
}

public enum GvrKeyboardInputMode
{
	DEFAULT,
	NUMERIC
}

public enum GvrRecenterEventType
{
	Invalid = -1,
	RecenterEventRestart = 1,
	RecenterEventAligned
}

public enum GvrRecenterFlags
{
	/// <summary>
	/// Zero is the only defined value.
	/// </summary>
	None = 0
}

public enum GvrSafetyRegionType
{
	None,

	Cylinder
}

public enum EButtonPressEvent
{
	PointerDown,
	PointerClick,
	PointerSubmit
}

public interface IGvrArmModelReceiver
{
	GvrBaseArmModel ArmModel { get; set; }
}

public interface IGvrInputModuleController
{
	EventSystem eventSystem { get; }

	List<RaycastResult> RaycastResultCache { get; }

	bool ShouldActivate();

	void Deactivate();

	GameObject FindCommonRoot(GameObject g1, GameObject g2);

	BaseEventData GetBaseEventData();

	RaycastResult FindFirstRaycast(List<RaycastResult> candidates);
}

public interface IGvrPointerHoverHandler : IEventSystemHandler
{
	void OnGvrPointerHover(PointerEventData eventData);
}

public interface IGvrScrollSettings
{
	bool InertiaOverride { get; }

	float DecelerationRateOverride { get; }
}

public interface IPointerHoverHandler : IEventSystemHandler
{
	void OnPointerHover(PointerEventData eventData);
}

public enum EGazeInputEvent
{
	PointerDown,
	PointerClick,
	PointerSubmit
}

public enum GameCheatInput
{
	Up,
	Right,
	Down,
	Left,
	Trigger,
	/// <summary>
	/// Trigger is implicitly 4, so 5 has no member; Menu follows as 7 and None as 8.
	/// </summary>
	Grip = 6,
	Menu,

	None
}

/// <summary>
/// Values rise from F (0) to S (5).
/// </summary>
public enum Grade
{
	F,
	D,
	C,
	B,
	A,
	S
}

internal enum InputHapticLayerType
{
	HAPTIC,
	HAPTIC_SHORT,
	HAPTIC_LONG
}

public enum NotificationType
{
	Danger,
	Crate,
	Fragment,
	Suitcase,
	Destination
}

[Serializable]
public enum PrefabNames
{
	/// <summary>
	/// Members are numbered by position, so a name added in the middle shifts the integer of every
	/// later member in serialized fields, while names appended at the end keep earlier values.
	/// </summary>
	ArtistCanvas,
	BanditMagnet,
	BanditMine,
	BanditMineDropper,
	BanditMissile,
	BanditMissileLauncher,
	Bear,
	BearBasketSpawner,
	BearFireman,
	BearFiremanNew,
	BearOrderBasket,
	BearOrderCollectionBriefcases,
	BearOrderCollectionHoneypots,
	BearOrderPoliceChaseRobber,
	BearOrderScientist,
	BearOrderStopGo,
	BearOrderTaxi,
	BearOrderWrecking,
	BearPassengerArtist,
	BearPassengerBasket,
	BearPassengerCollectionBriefcases,
	BearPassengerCollectionHoneypots,
	BearPassengerOnFire,
	BearPassengerPoliceChaseRobber,
	BearPassengerScientist,
	BearPassengerStopGo,
	BearPassengerTaxi,
	BearPassengerWrecking,
	BearPoliceman,
	BearScientist,
	BearSleeping,
	BearSpawn,
	Bird,
	BlimpVehicle,
	Block,
	BlockKill,
	Bridge,
	BuildingCactus,
	BuildingCage,
	BuildingFan,
	BuildingHoop,
	Campsite,
	CivilianVehicleConvertible,
	CivilianVehicleConvertible01,
	CivilianVehicleGold,
	CivilianVehicleRaccoonChase,
	CivilianVehicleSedan,
	CivilianVehicleSedan01,
	CivilianVehicleSpawner,
	CloudTest,
	ConfettiCannon,
	ConnectionSlotFemale,
	ConnectionSlotMale,
	Crate,
	Diner,
	DropoffZone,
	DropoffZoneDiner,
	Factory01,
	FireStation,
	Flock,
	FloorCloud,
	FriendBot,
	GoldEgg,
	GoldenBird,
	GoldenBirdCollectable,
	GoldenCarSpawnTrigger,
	HomeDepot,
	ItemDroppedHoney,
	Lander,
	LanderWinch,
	LandingCylinder,
	Launchpad,
	LightRing,
	Logo,
	ObstacleRing,
	Park,
	PatrolCar,
	PatrolCarCircle,
	PfxPlatformLanding,
	PickupBriefcase,
	PickupGoldenBear,
	PickupGoldenBearFragment,
	PickupHoneyOrb,
	PickupHoneyPot,
	Platform0,
	Platform1,
	PlatformTall,
	PushSwitch,
	RocketPieceBooster,
	SmallStop01,
	SpinSwitch,
	StartArrowIndicator,
	TaxiStop,
	Traffic,
	TrafficBlimps,
	TrafficLightSpin,
	TrafficNodeTracer,
	Tree,
	WindBarriers,
	BanditBulletHellBoss,
	PickupHoneyBigOrb,
	BanditMineBlack,
	ProjectileDrill
}

[Serializable]
public enum SkyboxSettingNames
{
	Day,
	Night,
	Summer
}

[Serializable]
public enum SpatialSettingsType
{
	Preset,
	Custom
}

namespace Assets.OVR.Scripts
{
	/// <summary>
	/// Receives the object to act on, whether it is the last in its set, and a selected index.
	/// </summary>
	public delegate void FixMethodDelegate(UnityEngine.Object obj, bool isLastInSet, int selectedIndex);
}

namespace Gvr.Internal
{
	internal interface IControllerProvider
	{
		bool SupportsBatteryStatus { get; }

		void OnPause();

		void OnResume();

		/// <summary>
		/// Fills the ControllerState instance passed in rather than returning a new one.
		/// </summary>
		void ReadState(ControllerState outState);
	}

	internal interface IHeadsetProvider
	{
		bool SupportsPositionalTracking { get; }

		void PollEventState(ref HeadsetState outState);

		/// <summary>
		/// Each TryGet member returns whether a value was available and writes it through the ref
		/// parameter.
		/// </summary>
		bool TryGetFloorHeight(ref float floorHeight);

		bool TryGetRecenterTransform(ref Vector3 position, ref Quaternion rotation);

		bool TryGetSafetyRegionType(ref GvrSafetyRegionType safetyType);

		bool TryGetSafetyCylinderInnerRadius(ref float innerRadius);

		bool TryGetSafetyCylinderOuterRadius(ref float outerRadius);
	}

	internal enum gvr_feature
	{
		HeadPose6dof = 3
	}

	internal enum gvr_property_type
	{
		/// <summary>
		/// Numbering starts at 1, so SafetyCylinderOuterRadius is 5.
		/// </summary>
		TrackingFloorHeight = 1,
		RecenterTransform,
		SafetyRegion,
		SafetyCylinderInnerRadius,
		SafetyCylinderOuterRadius
	}

	internal enum gvr_recenter_flags
	{
		None = 0
	}
}

namespace I2.Loc
{
	public interface ILocalizationParamsManager
	{
		string GetParameterValue(string Param);
	}

	public interface IResourceManager_Bundles
	{
		/// <summary>
		/// The constraint limits loaded types to UnityEngine.Object and its subclasses.
		/// </summary>
		T LoadFromBundle<T>(string path) where T : UnityEngine.Object;
	}
}

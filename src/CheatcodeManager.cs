/*
 * Watches the player's controller while the lander is paused, records directional and button
 * presses in a 16-slot ring buffer, and toggles cheats whose input sequence matches the newest
 * presses. HandleCheatCodes builds the cheat list two frames after enabling. Each input then runs
 * ScanForCode, which first tries to switch an active cheat off and only then looks for one to
 * switch on. Active cheats live in ActiveCodes, and DeactivateAll clears them when the game
 * reaches the finish or title state, through the EventManager subscription made in OnEnable.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;

/// <summary>
/// A cheatcode is a sequence of controller inputs that activates a special mode in game.
/// </summary>
public class CheatcodeManager : MonoBehaviour
{
  /// <summary>
  /// Ring buffer of recent inputs; inputIndex is the slot the next input goes to, so the newest
  /// input sits just before it.
  /// </summary>
  [NonSerialized]
  public GameCheatInput[] lastInputs = new GameCheatInput[16];

  [NonSerialized]
  public int inputIndex = 0;

  /// <summary>
  /// Cheats currently on; one without a Deactivate action is never removed by TryDeactivate, only
  /// by DeactivateAll.
  /// </summary>
  [NonSerialized]
  public List<GameCheat> ActiveCodes = new List<GameCheat>();

  [NonSerialized]
  public List<GameCheat> CodeList = new List<GameCheat>();

  public GameObject PfbMissile;
  public GameObject PfbFriendBot;
  public GameObject PS_RainingBears;

  void OnEnable()
  {
    // The rain effect starts hidden; with cheats disabled in settings the object is destroyed
    // before the input loop starts or the state handler is registered.
    PS_RainingBears.SetActive(false);

    if (!SingletonMonoBehaviourOnDemand<GameSettings>.Instance.GameOptionEnableCheatCodes)
    {
      GameObject.Destroy(this.gameObject);
      return;
    }
    StartCoroutine(HandleCheatCodes());

    SingletonMonoBehaviourOnDemand<EventManager>.Instance.EventGameStateChanged += OnGameStateChanged;
  }
  void OnDisable()
  {
    SingletonMonoBehaviourOnDemand<EventManager>.Instance.EventGameStateChanged -= OnGameStateChanged;
  }

  /// <summary>
  /// Builds every cheat once the lander exists. The values restored on deactivation (bounce force,
  /// gravity, thrust) are captured here, at build time, and the delegates close over them and over
  /// the lander pl.
  /// </summary>
  void BuildCodeList()
  {
    Lander pl = TypedObjectTracking<Lander>.Instances[0];
    float originalBouncyLander = SingletonMonoBehaviourOnDemand<GameSettings>.Instance.LanderHitSurfaceBounceForce;

    CodeList.Add(new GameCheat(
      name: "RESET_SPEED",
      code: new GameCheatInput[] {
        GameCheatInput.Up,
        GameCheatInput.Right,
        GameCheatInput.Down,
        GameCheatInput.Left},
      activate: delegate ()
      {
        pl.TargetTimescale = 1f;
      },
      deactivate: delegate ()
      {
        pl.TargetTimescale = 1f;
      }));

    CodeList.Add(new GameCheat(
      name: "SPEED_UP",
      code: new GameCheatInput[] {
        GameCheatInput.Up,
        GameCheatInput.Up,
        GameCheatInput.Right,
        GameCheatInput.Right},
      activate: delegate ()
      {
        pl.TargetTimescale = 2.0f;
      },
      deactivate: delegate ()
      {
        pl.TargetTimescale = 1f;
      }));

    CodeList.Add(new GameCheat(
      name: "SPEED_DOWN",
      code: new GameCheatInput[] {
        GameCheatInput.Down,
        GameCheatInput.Down,
        GameCheatInput.Left,
        GameCheatInput.Left},
      activate: delegate ()
      {
        pl.TargetTimescale = 0.5f;
      },
      deactivate: delegate ()
      {
        pl.TargetTimescale = 1f;
      }));

    CodeList.Add(new GameCheat(
      name: "BEARS_ARE_MISSILES",
      code: new GameCheatInput[] {
        GameCheatInput.Right,
        GameCheatInput.Right,
        GameCheatInput.Grip,
        GameCheatInput.Grip},
      activate: delegate ()
      {
        // BearOrder bears are left alone; each other bear is replaced by a missile 2 units above
        // it, keeping its rotation, that chases the lander.
        List<GameObject> bearsToExplodeInto = new List<GameObject>();
        foreach (Bear b in TypedObjectTracking<Bear>.Instances)
        {
          if (b as BearOrder != null)
          {
            continue;
          }

          GameObject go = b.gameObject;
          bearsToExplodeInto.Add(go);
        }

        for (int i = 0; i < bearsToExplodeInto.Count; i++)
        {
          GameObject go = bearsToExplodeInto[i];
          Vector3 targetWorldPos = go.transform.position + Vector3.up * 2.0f;
          Quaternion transformRot = go.transform.rotation;
          GameObject.Destroy(go);

          GameObject missile = GameObject.Instantiate(PfbMissile, targetWorldPos, transformRot);

          BanditMissile missileScript = missile.GetComponent<BanditMissile>();
          missileScript.ChaseTarget(pl.gameObject);
        }
      },
      deactivate: null));

    CodeList.Add(new GameCheat(
      name: "MORE_CARS",
      code: new GameCheatInput[] {
        GameCheatInput.Left,
        GameCheatInput.Right,
        GameCheatInput.Trigger,
        GameCheatInput.Trigger,
        GameCheatInput.Grip,
        GameCheatInput.Grip,
      },
      activate: delegate ()
      {
        StartCoroutine(DoSpawnABunchOfCars());
      },
      deactivate: null));

    CodeList.Add(new GameCheat(
    name: "RAINING_BEARS",
      code: new GameCheatInput[] {
      GameCheatInput.Left,
      GameCheatInput.Down,
      GameCheatInput.Trigger,
      GameCheatInput.Grip,
      GameCheatInput.Grip,
    },
      activate: delegate ()
      {
        // Activation toggles the effect, deactivation always hides it.
        PS_RainingBears.SetActive(!PS_RainingBears.activeSelf);
      },
      deactivate: delegate ()
      {
        PS_RainingBears.SetActive(false);
      }));

    CodeList.Add(new GameCheat(
      name: "BOUNCY_LANDER",
      code: new GameCheatInput[] {
        GameCheatInput.Left,
        GameCheatInput.Left,
        GameCheatInput.Left,
        GameCheatInput.Left,
        GameCheatInput.Left,
      },
      activate: delegate ()
      {
        SingletonMonoBehaviourOnDemand<GameSettings>.Instance.LanderHitSurfaceBounceForce = 50.0f;
      },
      deactivate: delegate ()
      {
        SingletonMonoBehaviourOnDemand<GameSettings>.Instance.LanderHitSurfaceBounceForce = originalBouncyLander;
      }));

    CodeList.Add(new GameCheat(
      name: "RESET_BOUNCE_LANDER",
      code: new GameCheatInput[] {
        GameCheatInput.Right,
        GameCheatInput.Right,
        GameCheatInput.Right,
        GameCheatInput.Right,
        GameCheatInput.Right,
      },
      activate: delegate ()
      {
        SingletonMonoBehaviourOnDemand<GameSettings>.Instance.LanderHitSurfaceBounceForce = originalBouncyLander;
      },
      deactivate: delegate ()
      {
        SingletonMonoBehaviourOnDemand<GameSettings>.Instance.LanderHitSurfaceBounceForce = originalBouncyLander;
      }));

    CodeList.Add(new GameCheat(
      name: "ROAD_RAGE",
      code: new GameCheatInput[] {
        GameCheatInput.Down,
        GameCheatInput.Trigger,
        GameCheatInput.Down,
        GameCheatInput.Trigger,
        GameCheatInput.Down,
        GameCheatInput.Trigger,
      },
      activate: delegate ()
      {
        foreach (CivilianVehicle civ in TypedObjectTracking<CivilianVehicle>.Instances)
        {
          civ.ForceRoadRage();
        }
      },
      deactivate: null));

    Vector3 originalGravity = Physics.gravity;
    CodeList.Add(new GameCheat(
      "GRAVITY_CHANGE",
      code: new GameCheatInput[5],
      activate: delegate ()
      {
        Physics.gravity = Vector3.zero;
      },
      deactivate: delegate ()
      {
        Physics.gravity = originalGravity;
      }));

    float originalThrustForce = SingletonMonoBehaviourOnDemand<GameSettings>.Instance.LanderThrustForce;
    CodeList.Add(new GameCheat(
      "HEAVY_LANDER",
      code: new GameCheatInput[] {
        GameCheatInput.Grip,
        GameCheatInput.Grip,
        GameCheatInput.Trigger,
        GameCheatInput.Grip,
        GameCheatInput.Grip,
      },
      activate: delegate ()
      {
        // Thrust drops to 75% of the build-time value, e.g. 20 becomes 15.
        SingletonMonoBehaviourOnDemand<GameSettings>.Instance.LanderThrustForce = originalThrustForce * 0.75f;
      },
      deactivate: delegate ()
      {
        SingletonMonoBehaviourOnDemand<GameSettings>.Instance.LanderThrustForce = originalThrustForce;
      }));

    CodeList.Add(new GameCheat(
      "FRIEND_BOT",
      code: new GameCheatInput[] {
        GameCheatInput.Up,
        GameCheatInput.Up,
        GameCheatInput.Grip,
        GameCheatInput.Grip,
        GameCheatInput.Up,
        GameCheatInput.Up,
      },
      activate: delegate ()
      {
        // The bot spawns at the lander and grows from 1% to full scale over 0.25 s with an
        // overshooting ease.
        GameObject go = GameObject.Instantiate(PfbFriendBot, pl.transform.position, pl.transform.rotation);
        go.transform.localScale = Vector3.one * 0.01f;
        go.transform.DOScale(1.0f, 0.25f).SetEase(Ease.OutBack);
      },
      deactivate: delegate ()
      {
        // Every tracked friend bot is destroyed after 0.1 s, skipping entries already destroyed.
        List<DroneFriend> tracker = TypedObjectTracking<DroneFriend>.Instances;

        for (int i = 0; i < tracker.Count; i++)
        {
          DroneFriend b = tracker[i];
          if (b == null)
          {
            continue;
          }

          GameObject.Destroy(b.gameObject, 0.1f);
        }
      }));
  }

  /// <summary>
  /// Raises the traffic limit to 100, then spawns one car every 0.1 s until the difference from 100
  /// is covered; e.g. 30 existing cars give 70 spawns over about 7 s.
  /// </summary>
  IEnumerator DoSpawnABunchOfCars()
  {
    SingletonMonoBehaviourOnDemand<GameSettings>.Instance.TrafficCarLimit = 100;

    int currentCarCount = TypedObjectTracking<CivilianVehicle>.Instances.Count;

    int targetCarCount = 100;
    int delta = Mathf.Abs(targetCarCount - currentCarCount);
    for (int i = 0; i < delta; i++)
    {
      yield return new WaitForSeconds(0.1f);
      SingletonMonoBehaviourOnDemand<TrafficManager>.Instance.SpawnCar();
    }
  }

  void ShowCheatDeactivated()
  {
    // Shows a localized notice 3 units above the first tracked lander, rising and timing out after
    // 1.5 s, with two particle bursts attached to the lander.
    Lander pl = TypedObjectTracking<Lander>.Instances[0];

    GamePopupMessage.Popup(pl.transform.position + Vector3.up * 3.0f, LOC.Get("TAXI_CHEATS/DISABLE_CHEAT"))
      .Lift(2.50f, 1.35f)
      .Timer(1.50f);

    ParticleManager.PlayEffectAttachTransform("LanderBurstRays", pl.transform);
    ParticleManager.PlayEffectAttachTransform("ShinyBurst", pl.transform);
  }

  void ShowCheatActivated(GameCheat cheat)
  {

    Lander pl = TypedObjectTracking<Lander>.Instances[0];

    // The text key is built from the cheat name, so each cheat needs a matching TAXI_CHEATS entry.
    GamePopupMessage.Popup(pl.transform.position + Vector3.up * 3.0f, LOC.Get("TAXI_CHEATS/" + cheat.Name))
      .Lift(2.50f, 1.35f)
      .Timer(1.50f);

    ParticleManager.PlayEffectAttachTransform("LanderBurstRays", pl.transform);
    ParticleManager.PlayEffectAttachTransform("ShinyBurst", pl.transform);
  }

  IEnumerator HandleCheatCodes()
  {
    // Waits two frames before building the list, then polls every frame; inputs are recorded only
    // while the lander is paused.
    yield return null;
    yield return null;
    BuildCodeList();
    for (int i = 0; i < lastInputs.Length; i++)
    {
      lastInputs[i] = GameCheatInput.None;
    }

    HardwareSetup.DeviceType device = HardwareSetup.GetHeadDevice();

    // Touchpad headsets register a direction on a trackpad click and use a lower threshold; analog
    // sticks register it on the frame the stick first passes the threshold.
    bool isTouchpadNotAnalogStick = device == HardwareSetup.DeviceType.OCULUS || device == HardwareSetup.DeviceType.WAVE;

    double axisThreshold = 0.75;
    if (isTouchpadNotAnalogStick)
    {
      axisThreshold = 0.65f;
    }

    Lander pl = TypedObjectTracking<Lander>.Instances[0];

    bool lastTriggeredAxisHit = false;

    while (true)
    {
      yield return null;

      if (pl.controller == null || pl.controller.input == null || pl.IsPaused == false)
      {
        continue;
      }

      PlayerControllerInput input = pl.controller.input;

      Vector2 axis = input.DeviceGetAxis();

      bool triggeredAxisHit = axis.magnitude >= axisThreshold;
      // Edge detection, so holding the stick past the threshold adds one input, not one per frame.
      bool actuallyTriggerAxisHit = triggeredAxisHit && !lastTriggeredAxisHit;

      lastTriggeredAxisHit = triggeredAxisHit;

      if (isTouchpadNotAnalogStick)
      {
        actuallyTriggerAxisHit = input.DeviceGetPressDown(InputActionButton.BTN_RAW_TRACKPAD);
      }

      // The direction tests are independent, so a diagonal can add two inputs: axis (0.8, 0.8)
      // passes both y and x at 0.75 and adds Up then Right.
      if (actuallyTriggerAxisHit && axis.y > axisThreshold)
      {
        AddToInputs(GameCheatInput.Up);
      }
      if (actuallyTriggerAxisHit && axis.x > axisThreshold)
      {
        AddToInputs(GameCheatInput.Right);
      }
      if (actuallyTriggerAxisHit && axis.y < -axisThreshold)
      {
        AddToInputs(GameCheatInput.Down);
      }
      if (actuallyTriggerAxisHit && axis.x < -axisThreshold)
      {
        AddToInputs(GameCheatInput.Left);
      }
      if (input.DeviceGetPressDown(InputActionButton.BTN_RAW_GRIP))
      {
        AddToInputs(GameCheatInput.Grip);
      }
      if (input.DeviceGetPressDown(InputActionButton.BTN_RAW_TRIGGER))
      {
        AddToInputs(GameCheatInput.Trigger);
      }
      if (input.DeviceGetPressDown(InputActionButton.BTN_MENU))
      {
        AddToInputs(GameCheatInput.Menu);
      }
    }
  }

  /// <summary>
  /// Stores the input and advances the write slot with wrap-around (15 goes to 0). It then rescans
  /// at once, so a code is detected on the input that completes it.
  /// </summary>
  private void AddToInputs(GameCheatInput inputCode)
  {
    lastInputs[inputIndex] = inputCode;
    inputIndex++;
    inputIndex = safeMod(inputIndex, lastInputs.Length);
    ScanForCode();
  }

  private void OnGameStateChanged(GameState oldState, GameState newState)
  {
    // Finishing a run or returning to the title turns all cheats off.
    if (newState == GameState.Finish || newState == GameState.Title)
    {
      DeactivateAll();
    }
  }

  /// <summary>
  /// Shows one notice for the whole batch, runs each non-null Deactivate and empties the list.
  /// </summary>
  private void DeactivateAll()
  {
    if (ActiveCodes.Count > 0)
    {
      ShowCheatDeactivated();
    }

    foreach (GameCheat code in ActiveCodes)
    {
      if (code.Deactivate != null)
      {
        code.Deactivate();
      }
    }
    ActiveCodes.Clear();
  }

  /// <summary>
  /// Entering an active cheat's code again turns it off; only cheats with a Deactivate action are
  /// removed, at most one per input.
  /// </summary>
  private bool TryDeactivate()
  {
    GameCheat deactivatedCheat = null;

    foreach (GameCheat code in ActiveCodes)
    {
      // Steps back Code.Length slots from the write slot so Match checks the newest inputs; e.g.
      // inputIndex 2 and a four-input code start at 14, covering slots 14, 15, 0 and 1.
      int eIndex = inputIndex;
      for (int j = 0; j < code.Code.Length; j++)
      {
        eIndex--;
        eIndex = safeMod(eIndex, lastInputs.Length);
      }
      bool deactivate = Match(code.Code, eIndex);
      if (deactivate)
      {
        if (code.Deactivate != null)
        {
          code.Deactivate();
          deactivatedCheat = code;
          ShowCheatDeactivated();
          break;
        }
      }
    }

    if (deactivatedCheat != null)
    {
      ActiveCodes.Remove(deactivatedCheat);
      return true;
    }

    return false;
  }

  /// <summary>
  /// Deactivation wins: if the latest inputs switched a cheat off, nothing is activated by the same
  /// input. Otherwise the first cheat in list order whose code ends at the newest input is
  /// activated.
  /// </summary>
  private void ScanForCode()
  {
    if (TryDeactivate())
    {
      return;
    }

    foreach (GameCheat code in CodeList)
    {
      int activateIndex = inputIndex;
      for (int j = 0; j < code.Code.Length; j++)
      {
        activateIndex--;
        activateIndex = safeMod(activateIndex, lastInputs.Length);
      }
      bool activate = Match(code.Code, activateIndex);
      if (activate)
      {
        // The notice comes before Activate runs; a cheat already listed (one with no Deactivate)
        // is listed again.
        if (code.Activate != null)
        {
          ShowCheatActivated(code);
          code.Activate();
          ActiveCodes.Add(code);
          return;
        }
      }
    }
  }

  /// <summary>
  /// Compares the code against the buffer from startIndex forward, wrapping at the end, and fails
  /// on the first mismatch.
  /// </summary>
  private bool Match(GameCheatInput[] array, int startIndex)
  {
    int index = startIndex;
    for (int i = 0; i < array.Length; i++)
    {
      if (lastInputs[index] != array[i])
      {
        return false;
      }
      index++;
      index = safeMod(index, lastInputs.Length);
    }
    return true;
  }

  /// <summary>
  /// A modulo that stays in 0..y-1 for negative x, which C# % alone does not give: safeMod(-1, 16)
  /// = (-1 + 16) % 16 = 15.
  /// </summary>
  private int safeMod(int x, int y)
  {
    return (x % y + y) % y;
  }
}

// The tutorial, the first-start tooltip, the radial check and the height calibration.
using I2.Loc;
using TMPro;
using UnityEngine;
using Xunit;

public class TutorialTests : RigWorld
{
    /// <summary>
    /// Adds a mesh renderer child with its own new material, so the code under test can read and
    /// write material properties on it.
    /// </summary>
    static Renderer Lit(GameObject parent, string name)
    {
        var r = Child(parent, name, typeof(MeshRenderer)).GetComponent<MeshRenderer>();
        r.sharedMaterial = new Material((Shader)null);
        return r;
    }

    // The tutorial as the scene holds it.
    static TutorialState Tutorial() => Object.Instantiate(EngineHost.BuildPrefab(() =>
    {
        var go = new GameObject("Tutorial", typeof(TutorialState));
        var t = go.GetComponent<TutorialState>();
        TextMeshPro Text(string name) => Child(go, name, typeof(TextMeshPro), typeof(Localize)).GetComponent<TextMeshPro>();
        t.TaxiJoint = Child(go, "Taxi").transform;
        t.tutorialNode = Child(go, "Node").transform;
        t.landerCapture = Child(go, "Capture").transform;
        // Set while the prefab sits at the origin, so its local offset is (0, 6, 0); in the
        // instance placed at (0, 3, 10) the capture point is at (0, 9, 10).
        t.landerCapture.position = Vector3.up * 6f;
        t.instructionsSprite = Child(go, "Instructions", typeof(SpriteRenderer)).GetComponent<SpriteRenderer>();
        t.controllerSprite = Child(go, "Controller", typeof(SpriteRenderer)).GetComponent<SpriteRenderer>();
        t.radial = Child(go, "Radial", typeof(RadialCheckTutorial)).GetComponent<RadialCheckTutorial>();
        t.radial.RendererRing = Lit(go, "Ring");
        t.radial.RendererRingOuter = Lit(go, "RingOuter");
        t.textLeft = Text("Left"); t.textRight = Text("Right"); t.textForward = Text("Forward"); t.textBackward = Text("Backward");
        t.textThruster = Text("Thruster"); t.textCalibrate = Text("Calibrate"); t.textOK = Text("OK"); t.textProgress = Text("Progress");
        t.textReleaseThruster = Text("Release"); t.textController = Text("ControllerText");
        // All five preview transforms are one shared child.
        t.previewLeft = t.previewRight = t.previewForward = t.previewBackward = t.previewThruster = Child(go, "Preview").transform;
        t.ArrowLeft = Lit(go, "ArrowLeft").gameObject; t.ArrowRight = Lit(go, "ArrowRight").gameObject;
        t.ArrowForward = Lit(go, "ArrowForward").gameObject; t.ArrowBackward = Lit(go, "ArrowBackward").gameObject;
        t.Bear = Child(go, "Bear", typeof(Animator));
        t.InstructionsBillboard = Child(go, "Billboard");
        t.Overlay = Lit(go, "Overlay");
        return go;
    }), new Vector3(0f, 3f, 10f), Quaternion.identity).GetComponent<TutorialState>();

    /// <summary>
    /// The left Touch controller the test drives; each Hold writes its pose and trigger.
    /// </summary>
    OVRInput.StandInDevice hand;

    /// <summary>
    /// Sets the pose and trigger, presses PrimaryIndexTrigger for any trigger above zero, and steps
    /// until the condition holds.
    /// </summary>
    void Hold(Quaternion pose, float trigger, System.Func<bool> until)
    {
        hand.rotation = pose;
        hand.indexTrigger = trigger;
        hand.buttons = trigger > 0f ? OVRInput.Button.PrimaryIndexTrigger : OVRInput.Button.None;
        StepUntil(until, 5);
    }

    [Fact]
    public void TutorialRunsItsFiveStepsAndReturnsToTitle()
    {
        Scene("oculus");
        var tutorial = Tutorial();
        hand = OVRInput.Device(OVRInput.Controller.LTouch);
        hand.connected = true;
        // Entering the Tutorial state already saves TutorialPlayed as 1.
        StepUntil(() => GameStateManager.Instance.gameState == GameState.Tutorial);
        Assert.Equal(1, PlayerPrefs.GetInt("TutorialPlayed"));
        // The first lesson is a plain thrust, held until the release prompt shows.
        Hold(Quaternion.identity, 0.5f, () => tutorial.textReleaseThruster.gameObject.activeSelf);
        // Four lessons, each with its prompt and a pose: roll +50° about z for left, -50° for
        // right, pitch +60° about x for forward, -30° for backward.
        var steps = new[] { (tutorial.textLeft, Quaternion.Euler(0f, 0f, 50f)), (tutorial.textRight, Quaternion.Euler(0f, 0f, -50f)),
            (tutorial.textForward, Quaternion.Euler(60f, 0f, 0f)), (tutorial.textBackward, Quaternion.Euler(-30f, 0f, 0f)) };
        var chargeLoop = GameObject.Find("play_ring_charge_loop").GetComponent<AudioSource>();
        foreach (var (text, pose) in steps)
        {
            // The trigger stays released until the lesson's prompt appears; with no hold, the
            // charge loop must stay silent for the 5 steps after.
            Hold(Quaternion.identity, 0f, () => text.gameObject.activeSelf);
            EngineHost.Step(5);
            Assert.False(chargeLoop.isPlaying);
            // Holding the pose with half trigger completes the lesson and brings the release
            // prompt back.
            Hold(pose, 0.5f, () => tutorial.textReleaseThruster.gameObject.activeSelf);
        }
        Hold(Quaternion.identity, 0f, () => tutorial.textThruster.gameObject.activeSelf);
        // The last lesson takes a full trigger and ends in the Title state, with the charge loop
        // stopped and the saved flag still 1.
        Hold(Quaternion.identity, 1f, () => GameStateManager.Instance.gameState == GameState.Title);
        Assert.False(chargeLoop.isPlaying);
        Assert.Equal(1, PlayerPrefs.GetInt("TutorialPlayed"));
    }

    // The tutorial on an Oculus rig, past its first thrust, showing the left step.
    TutorialState TutorialAtLeftStep()
    {
        Scene("oculus");
        var tutorial = Tutorial();
        hand = OVRInput.Device(OVRInput.Controller.LTouch);
        hand.connected = true;
        StepUntil(() => GameStateManager.Instance.gameState == GameState.Tutorial);
        Hold(Quaternion.identity, 0.5f, () => tutorial.textReleaseThruster.gameObject.activeSelf);
        Hold(Quaternion.identity, 0f, () => tutorial.textLeft.gameObject.activeSelf);
        return tutorial;
    }

    [Fact]
    public void LeavingTheTutorialMidHoldStopsItsChargeLoop()
    {
        var tutorial = TutorialAtLeftStep();
        var chargeLoop = GameObject.Find("play_ring_charge_loop").GetComponent<AudioSource>();
        // Holding the left pose with the trigger starts the charge loop; leaving to Title mid-hold
        // must stop it within one step.
        Hold(Quaternion.Euler(0f, 0f, 50f), 0.5f, () => chargeLoop.isPlaying);
        GameStateManager.Instance.ChangeGameState(GameState.Title);
        EngineHost.Step();
        Assert.False(chargeLoop.isPlaying);
    }

    [Fact]
    public void ForceCompleteStepSkipsOnlyTheCurrentStep()
    {
        var tutorial = TutorialAtLeftStep();
        // Skips the left lesson only: the right prompt appears and is still showing 150 steps
        // later with no input.
        tutorial.ForceCompleteStep();
        Hold(Quaternion.identity, 0f, () => tutorial.textRight.gameObject.activeSelf);
        EngineHost.Step(150);
        Assert.True(tutorial.textRight.gameObject.activeSelf);
    }

    [Fact]
    public void GamepadStaysOutOfTheTutorial()
    {
        // No device override here; after 30 steps the game is still at FirstTimeStartup rather
        // than in Tutorial.
        Scene();
        Tutorial();
        EngineHost.Step(30);
        Assert.Equal(GameState.FirstTimeStartup, GameStateManager.Instance.gameState);
    }

    [Theory] // The lesson is offered once: with TutorialPlayed saved a start stays out of it, unless ForceTutorialAlways is set.
    [InlineData(false, GameState.FirstTimeStartup)]
    [InlineData(true, GameState.Tutorial)]
    public void ALaterStartSkipsTheTutorialUnlessForced(bool force, GameState after)
    {
        PlayerPrefs.SetInt("TutorialPlayed", 1);
        GameSettings.Instance.ForceTutorialAlways = force;
        Scene("oculus");
        Tutorial();
        EngineHost.Step(30);
        Assert.Equal(after, GameStateManager.Instance.gameState);
    }

    [Theory] // The instructions name the detected device's thrust button.
    [InlineData("vive", "Hold the trigger to thrust upward")]
    [InlineData("daydream", "Hold the touchpad to thrust upward")]
    public void InstructionsNameTheDevicesButton(string device, string thrust)
    {
        Scene(device);
        var tutorial = Tutorial();
        // The thrust prompt's text depends on the device string passed to Scene.
        StepUntil(() => GameStateManager.Instance.gameState == GameState.Tutorial);
        Assert.Equal(thrust, tutorial.textThruster.text);
    }

    [Fact]
    public void FirstStartTooltipShowsUntilTheLanderFlies()
    {
        Scene();
        // The manager is made after Scene, and its tooltip prefab is set right away, before the 8
        // steps in which the tooltip appears.
        var manager = new GameObject("TutorialManager", typeof(TutorialManager)).GetComponent<TutorialManager>();
        manager.PfbTooltip = EngineHost.BuildPrefab(() =>
        {
            var go = new GameObject("PfbTooltip", typeof(TutorialTooltip));
            Child(go, "Text", typeof(TextMeshPro), typeof(Localize));
            return go;
        });
        EngineHost.Step(8);
        var tooltip = Object.FindObjectOfType<TutorialTooltip>();
        Assert.Equal("Pull the trigger to take off!", tooltip.GetComponentInChildren<TextMeshPro>().text);
        // The tooltip sits at the lander's position plus its Offset, and still does after takeoff,
        // so it follows the lander.
        Assert.Equal(lander.transform.position + tooltip.Offset, tooltip.transform.position);
        // Thrust comes through the Rewired player "Lander1" axis, not through the OVR hand.
        Rewired.ReInput.players.GetPlayer("Lander1").SetAxis("Thruster", 1f);
        StepUntil(() => lander.landerState == Lander.LanderState.TakeOff);
        EngineHost.Step(5);
        Assert.Equal(lander.transform.position + tooltip.Offset, tooltip.transform.position);
        // After takeoff the tooltip is destroyed.
        StepUntil(() => tooltip == null, 2);
    }

    [Fact]
    public void HeldTriggerFillsTheRadialCheckUntilFinished()
    {
        Scene();
        EngineHost.Step(6);
        var radial = Object.Instantiate(EngineHost.BuildPrefab(() =>
        {
            var r = new GameObject("PfbRadialCheck", typeof(RadialCheck)).GetComponent<RadialCheck>();
            r.RendererRing = Lit(r.gameObject, "Ring");
            r.RendererRingOuter = Lit(r.gameObject, "RingOuter");
            r.StarbearSpriteWink = Child(r.gameObject, "Wink", typeof(SpriteRenderer)).GetComponent<SpriteRenderer>();
            r.StarbearSpriteThumbsUp = Child(r.gameObject, "ThumbsUp", typeof(SpriteRenderer)).GetComponent<SpriteRenderer>();
            r.Pfx = Child(r.gameObject, "Pfx", typeof(ParticleSystem)).GetComponent<ParticleSystem>();
            r.VisualNode = Child(r.gameObject, "Visual").transform;
            return r.gameObject;
        })).GetComponent<RadialCheck>();
        // The lander is put in WaitingOnRadial before the sequence starts, and the radial leaves
        // it in that state when it finishes.
        lander.landerState = Lander.LanderState.WaitingOnRadial;
        radial.StartSeq(lander);
        // Reading .material gives the renderer's own material instance, the one whose _Filled
        // value the assertions read.
        var filled = radial.RendererRing.material;
        var pad = Rewired.ReInput.players.GetPlayer("Lander1");
        pad.SetAxis("Thruster", 1f);
        EngineHost.Step(25);
        // 25 steps of thrust fill the ring to about half, with the charge loop playing; 10
        // released steps drain it back to between 0.2 and 0.4 and stop the loop.
        Assert.InRange(filled.GetFloat("_Filled"), 0.4f, 0.6f);
        Assert.True(GameObject.Find("play_ring_charge_loop").GetComponent<AudioSource>().isPlaying);
        pad.SetAxis("Thruster", 0f);
        EngineHost.Step(10);
        Assert.InRange(filled.GetFloat("_Filled"), 0.2f, 0.4f);
        Assert.False(GameObject.Find("play_ring_charge_loop").GetComponent<AudioSource>().isPlaying);
        pad.SetAxis("Thruster", 1f);
        // Holding again fills it to exactly 1 and finishes it; no charge loop source is then
        // playing, and the radial object is destroyed afterwards.
        StepUntil(() => radial.isFinished, 2);
        Assert.Equal(1f, filled.GetFloat("_Filled"));
        Assert.DoesNotContain(Object.FindObjectsOfType<AudioSource>(), a => a.name == "play_ring_charge_loop" && a.isPlaying);
        Assert.Equal(Lander.LanderState.WaitingOnRadial, lander.landerState);
        StepUntil(() => radial == null, 2);
    }

    [Fact]
    public void F8OrGripHeldTwoSecondsSetsTheHeight()
    {
        Scene();
        var height = new GameObject("HeightOffset", typeof(HeightOffset)).transform;
        int changes = 0;
        EventManager.Instance.EventHeightChange += () =>
        {
            changes++;
            // Each height change is expected to put the HeightOffset 18 below the main camera.
            Assert.Equal(Player.Instance.mainCamera.transform.position.y - 18f, height.position.y);
        };
        // Waits for the console listener object to exist before pressing F8.
        StepUntil(() => GameObject.Find("ConsoleCommandListener") != null);
        EngineHost.Step(6);
        // F8 changes the height after one step.
        Input.StandInPress(KeyCode.F8);
        EngineHost.Step(1);
        Assert.Equal(1, changes);
        // Holding the Debug_Reset button gives no change through 95 steps and one change by 105.
        Rewired.ReInput.players.GetPlayer("Lander1").SetButton("Debug_Reset", true);
        EngineHost.Step(95);
        Assert.Equal(1, changes);
        EngineHost.Step(10);
        Assert.Equal(2, changes);
    }
}

/*
 * Runs a pause button panel. Open scales the panel in and sets the menu time scale to 0 once it is
 * fully shown. Close scales it out and sets the time scale back to 1 at once. SetInput restarts a
 * coroutine that, each frame, puts a beam at the controller tip and raycasts at the button to show
 * the hover quad. On a trigger press over the button, it closes the menu, switches the skybox to
 * day and moves the game to Title by way of None. Awake finds the child nodes by fixed paths, so
 * those nodes must exist.
 */
using UnityEngine;
using DG.Tweening;
using System.Collections;

public class PlayerControllerLanderDaydreamPauseMenu : MonoBehaviour {

    /// <summary>
    /// True while the panel is open, and Toggle decides from it.
    /// </summary>
    bool state;

    Transform scaleNode;

    PlayerControllerInput input;
    Transform inputTip;
    /// <summary>
    /// Kept so a later SetInput can stop the earlier loop before starting a new one.
    /// </summary>
    IEnumerator inputFunc;

    Transform beamNode;
    Transform hoverNode;
    BoxCollider buttonCollider;

    public void Awake()
    {
        this.scaleNode = this.transform.Find("ScaleNode");
        this.beamNode = this.transform.Find("BeamNode");
        this.hoverNode = this.transform.Find("ScaleNode/QuadHover");
        this.buttonCollider = transform.Find("ScaleNode/Quad").GetComponent<BoxCollider>();
        this.scaleNode.gameObject.SetActive(false);
        this.hoverNode.gameObject.SetActive(false);
        this.beamNode.gameObject.SetActive(false);
    }

    public void Toggle()
    {
        if (state)
        {
            this.Close();
        }
        else
        {
            this.Open();
        }
    }

    public void SetInput(PlayerControllerInput newInput)
    {
        this.input = newInput;
        // The tip is found by a fixed path under the input's transform. DoInput reads it every
        // frame, so that path must exist.
        this.inputTip = newInput.transform.Find("ArmModel/Visual/ControllerFBX/MeshScale/ControllerMesh/Tip");
        if (inputFunc != null)
        {
            this.StopCoroutine(inputFunc);
        }
        inputFunc = DoInput();
        this.StartCoroutine(inputFunc);
    }

    public void Open()
    {
        state = true;
        this.beamNode.gameObject.SetActive(true);
        scaleNode.gameObject.SetActive(true);
        this.scaleNode.localScale = Vector3.zero;
        // Kills any running scale tween without completing it, so a close still in progress cannot
        // run its deactivate callback after reopening.
        this.scaleNode.DOKill(false);
        // Runs on unscaled time so the tween still plays while the time scale is 0. The time scale
        // drops to 0 only after the panel is fully shown.
        this.scaleNode.DOScale(1f, 0.2f).SetUpdate(true).OnComplete(()=> {
            SingletonMonoBehaviourOnDemand<PauseTimeScaleManager>.Instance.MenuTargetTimeScale = 0f;
        });
    }

    public void Close()
    {
        this.beamNode.gameObject.SetActive(false);
        state = false;
        scaleNode.DOKill(false);
        this.scaleNode.DOScale(0f, 0.1f).SetUpdate(true).OnComplete(() => {
            this.scaleNode.gameObject.SetActive(false);
        });
        // The time scale goes back to 1 at once, without waiting for the scale-out to finish.
        SingletonMonoBehaviourOnDemand<PauseTimeScaleManager>.Instance.MenuTargetTimeScale = 1f;
    }



    IEnumerator DoInput()
    {
        while (true)
        {

            if (this.input == null)
            {
                yield break;
            }
            
                Vector3 tip = inputTip.position;
                Vector3 fwd = inputTip.forward;

                this.beamNode.position = tip;
                this.beamNode.transform.rotation = inputTip.rotation;

                Ray ray = new Ray(tip, fwd);
                RaycastHit info = new RaycastHit();
                // Tests only this button's collider, up to 25 units from the tip.
                bool hit = this.buttonCollider.Raycast(ray, out info, 25);
                this.hoverNode.gameObject.SetActive(hit);
                bool trigger = this.input.DeviceGetHairTriggerDown();

                if (hit && trigger)
                {
                    // Closing first restores the time scale before the game state changes.
                    this.Close();
                    if (SkyboxManager.Instance != null)
                    {
                        SkyboxManager.Instance.ConfigureSceneWithSetting(SkyboxSettingNames.Day, true);
                    }
                    // The state goes to None and, one frame later, to Title, so Title arrives as a
                    // separate change.
                    SingletonMonoBehaviourOnDemand<GameStateManager>.Instance.ChangeGameState(GameState.None);
                    yield return null;
                    SingletonMonoBehaviourOnDemand<GameStateManager>.Instance.ChangeGameState(GameState.Title);
                    // The loop ends here, so the pause menu responds to input again only after
                    // another SetInput call.
                    yield break;
                }
            
            yield return null;
        }
    }
}

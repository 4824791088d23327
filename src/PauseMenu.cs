/*
 * Runs a four-button pause panel (Resume, Return, Tutorial, Quit) that is aimed at with a ray from
 * a controller tip. Awake finds the child nodes by name, records each button's authored scale and
 * hides everything. Open and Close animate the panel on unscaled time and set
 * PauseTimeScaleManager's menu target time scale to 0 or 1. SetInput must be called to start the
 * DoInput coroutine. That coroutine moves the beam each frame and reacts to hover and trigger only
 * while the target time scale is 0, that is after Open. A trigger press on a hovered button
 * animates it, closes the menu and then resumes, returns to the title, starts the tutorial or
 * quits.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.SceneManagement;

public class PauseMenu : MonoBehaviour
{
    /// <summary>
    /// True from Open until Close; Toggle picks which of the two to call from it.
    /// </summary>
    [NonSerialized]
    public bool state;

    Transform scaleNode;

    PlayerControllerInput input;
    Transform inputTip;
    /// <summary>
    /// Holds the running input coroutine so SetInput can stop the old one first; otherwise two
    /// loops would both drive the beam and answer triggers.
    /// </summary>
    IEnumerator inputFunc;
        
    Transform beamNode;

    Transform tfmResume;
    Transform tfmReturn;
    Transform tfmTutorial;
    Transform tfmQuit;

    Vector3 scaleResume;
    Vector3 scaleReturn;
    Vector3 scaleTutorial;
    Vector3 scaleQuit;

    BoxCollider buttonResume;
    BoxCollider buttonReturn;
    BoxCollider buttonTutorial;
    BoxCollider buttonQuit;

    Transform hoverResume;
    Transform hoverReturn;
    Transform hoverTutorial;
    Transform hoverQuit;
        
    /// <summary>
    /// The hierarchy must contain ScaleNode and BeamNode, and ScaleNode must hold Resume, Return,
    /// Tutorial and Quit, each with a Hover child. Transform.Find returns null for a missing name,
    /// which makes the following lines throw.
    /// </summary>
    public void Awake()
    {
        scaleNode = transform.Find("ScaleNode");
        beamNode = transform.Find("BeamNode");

        tfmResume = scaleNode.Find("Resume");
        tfmReturn = scaleNode.Find("Return");
        tfmTutorial = scaleNode.Find("Tutorial");
        tfmQuit = scaleNode.Find("Quit");

        // The authored scales are captured before Open zeroes the buttons; they are the pop-in
        // targets and the base for the hover wave.
        scaleResume = tfmResume.localScale;
        scaleReturn = tfmReturn.localScale;
        scaleTutorial = tfmTutorial.localScale;
        scaleQuit = tfmQuit.localScale;
            
        buttonResume = tfmResume.GetComponent<BoxCollider>();
        buttonReturn = tfmReturn.GetComponent<BoxCollider>();
        buttonTutorial = tfmTutorial.GetComponent<BoxCollider>();
        buttonQuit = tfmQuit.GetComponent<BoxCollider>();

        hoverResume = scaleNode.Find("Resume/Hover");
        hoverReturn = scaleNode.Find("Return/Hover");
        hoverTutorial = scaleNode.Find("Tutorial/Hover");
        hoverQuit = scaleNode.Find("Quit/Hover");

        scaleNode.gameObject.SetActive(false);
        beamNode.gameObject.SetActive(false);
        // Highlights start at zero scale and grow only while their button is hovered.
        hoverResume.localScale = Vector3.zero;
        hoverReturn.localScale = Vector3.zero;
        hoverTutorial.localScale = Vector3.zero;
        hoverQuit.localScale = Vector3.zero;
    }

    public void Toggle()
    {
        if (state)
        {
            Close();
        }
        else
        {
            Open();
        }
    }

    public void SetInput(PlayerControllerInput newInput, Transform newInputTip)
    {
        input = newInput;
        inputTip = newInputTip;

        // Without a tip transform, rays and the beam come from the input component's own
        // transform.
        if (inputTip == null)
        {
            inputTip = input.transform;
        }
        
        if (inputFunc != null)
        {
            StopCoroutine(inputFunc);
        }
        inputFunc = DoInput();
        StartCoroutine(inputFunc);
    }

    public void Open()
    {
        state = true;
        beamNode.gameObject.SetActive(true);
        scaleNode.gameObject.SetActive(true);
        // Zero X scale makes the panel unfold sideways to full size over 0.15 s.
        scaleNode.localScale = new Vector3(0.0f, 1.0f, 1.0f);
        scaleNode.DOKill();
        // SetUpdate(true) runs the tween on unscaled time, so Time.timeScale does not slow or stop
        // it.
        scaleNode.DOScale(1.0f, 0.15f).SetUpdate(true).SetEase(Ease.InCubic);

        tfmResume.localScale = Vector3.zero;
        tfmReturn.localScale = Vector3.zero;
        tfmTutorial.localScale = Vector3.zero;
        tfmQuit.localScale = Vector3.zero;

        // Staggered pop-in: Resume starts after 0.075 s and the other three after 0.15 s. Each
        // DOKill first cancels a tween left over from an earlier Open or Close.
        float delayScale = 0.075f;
        tfmResume.DOKill();
        tfmResume.DOScale(scaleResume, 0.2f).SetEase(Ease.OutBack).SetUpdate(true).SetDelay(delayScale * 1);

        tfmReturn.DOKill();
        tfmReturn.DOScale(scaleReturn, 0.2f).SetEase(Ease.OutBack).SetUpdate(true).SetDelay(delayScale * 2);

        tfmTutorial.DOKill();
        tfmTutorial.DOScale(scaleTutorial, 0.2f).SetEase(Ease.OutBack).SetUpdate(true).SetDelay(delayScale * 2);

        tfmQuit.DOKill();
        tfmQuit.DOScale(scaleQuit, 0.2f).SetEase(Ease.OutBack).SetUpdate(true).SetDelay(delayScale * 2);
        
        PauseTimeScaleManager.Instance.MenuTargetTimeScale = 0.0f;
    }

    public void Close()
    {
        // The beam hides at once, while the panel collapses over 0.1 s and is deactivated only
        // when that tween completes.
        beamNode.gameObject.SetActive(false);

        state = false;
        
        tfmResume.DOKill();
        tfmReturn.DOKill();
        tfmTutorial.DOKill();
        tfmQuit.DOKill();
        scaleNode.DOKill();
        // If Open runs before this finishes, its scaleNode.DOKill cancels the tween without
        // completing it, so this callback never hides the reopened panel.
        scaleNode.DOScale(new Vector3(0.0f, 1.0f, 1.0f), 0.1f).SetUpdate(true).OnComplete(() =>
        {
            scaleNode.gameObject.SetActive(false);
        });

        PauseTimeScaleManager.Instance.MenuTargetTimeScale = 1.0f;
    }
        
    /// <summary>
    /// Collider.Raycast tests only this one collider, so another button or object in front does not
    /// block the 100-unit ray from the tip.
    /// </summary>
    bool CheckButton(BoxCollider button)
    {
        Vector3 pos = inputTip.position;
        Vector3 fwd = inputTip.forward;
        Ray inputRay = new Ray(pos, fwd);

        RaycastHit hit = new RaycastHit();
        bool isHovering = button.Raycast(inputRay, out hit, 100);
        if (isHovering)
        {
            return true;
        }

        return false;
    }

    IEnumerator DoInput()
    {
        // Waits one frame before the first poll.
        yield return null;
        while (true)
        {
            // The loop ends when the input is gone; only a new SetInput call starts it again.
            if (input == null)
            {
                yield break;
            }
            
            Vector3 tip = inputTip.position;
            Vector3 fwd = inputTip.forward;

            // The beam follows the tip even while the menu is closed.
            beamNode.position = tip;
            beamNode.transform.rotation = inputTip.rotation;

            bool isHoverResume = CheckButton(buttonResume);
            bool isHoverReturn = CheckButton(buttonReturn);
            bool isHoverTutorial = CheckButton(buttonTutorial);
            bool isHoverQuit = CheckButton(buttonQuit);

            // A target time scale above zero means the menu is not open, so hover and trigger
            // handling are skipped for this frame.
            if (PauseTimeScaleManager.Instance.MenuTargetTimeScale > 0.0f)
            {
                yield return null;
                continue;
            }

            if (Input.GetKeyDown(KeyCode.Escape))
            {
                // Escape hands off to the platform's quit confirmation and skips button handling
                // for this frame.
                OVRManager.PlatformUIConfirmQuit();
                yield return null;
                continue;
            }
            
            float speed = 0.2f;
            // A step of 0.2 per frame takes a highlight from 0 to 1 in five frames, so the speed
            // follows frame rate rather than time.
            hoverResume.localScale = Vector3.MoveTowards(hoverResume.localScale, isHoverResume ? Vector3.one : Vector3.zero, speed);
            hoverReturn.localScale = Vector3.MoveTowards(hoverReturn.localScale, isHoverReturn ? Vector3.one : Vector3.zero, speed);
            hoverTutorial.localScale = Vector3.MoveTowards(hoverTutorial.localScale, isHoverTutorial ? Vector3.one : Vector3.zero, speed);
            hoverQuit.localScale = Vector3.MoveTowards(hoverQuit.localScale, isHoverQuit ? Vector3.one : Vector3.zero, speed);

            float waveScale = 0.05f;
            // wave runs from 1.0 to 1.1, for example 1.1 when the sine is 1, and repeats every
            // 2π/8 ≈ 0.79 s of real time.
            float wave = 1.0f + waveScale + Mathf.Sin(Time.realtimeSinceStartup * 8) * waveScale;

            tfmResume.localScale = isHoverResume ? (scaleResume * wave) : scaleResume;
            tfmReturn.localScale = isHoverReturn ? (scaleReturn * wave) : scaleReturn;
            tfmTutorial.localScale = isHoverTutorial ? (scaleTutorial * wave) : scaleTutorial;
            tfmQuit.localScale = isHoverQuit ? (scaleQuit * wave) : scaleQuit;

            // A single press acts on the first hovered button in the order Resume, Return,
            // Tutorial, Quit.
            bool trigger = input.DeviceGetHairTriggerDown();
            if (trigger)
            {
                if (isHoverResume)
                {
                    // Flattens the button's Y scale to zero; the real-time wait of the same length
                    // lets it play out before Close.
                    tfmResume.DOScale(Vector3.Scale(scaleResume, new Vector3(1.0f, 0.0f, 1.0f)), 0.15f).SetEase(Ease.OutQuart).SetUpdate(true);
                    yield return new WaitForSecondsRealtime(0.15f);
                    Close();
                    
                    yield break;
                }
                else if (isHoverReturn)
                {
                    tfmReturn.DOScale(Vector3.Scale(scaleReturn, new Vector3(1.0f, 0.0f, 1.0f)), 0.15f).SetEase(Ease.OutQuart).SetUpdate(true);
                    yield return new WaitForSecondsRealtime(0.15f);
                    Close();
                    
                    if (SkyboxManager.Instance != null)
                    {
                        // Skybox reset runs only when a SkyboxManager instance exists.
                        SkyboxManager.Instance.ConfigureSceneWithSetting(SkyboxSettingNames.Day, false);
                    }
                    // Goes to None, waits a frame, then goes to Title, so the two state changes
                    // happen on separate frames.
                    SingletonMonoBehaviourOnDemand<GameStateManager>.Instance.ChangeGameState(GameState.None);
                    yield return null;
                    SingletonMonoBehaviourOnDemand<GameStateManager>.Instance.ChangeGameState(GameState.Title);
                    yield break;
                }
                else if (isHoverTutorial)
                {
                    tfmTutorial.DOScale(Vector3.Scale(scaleTutorial, new Vector3(1.0f, 0.0f, 1.0f)), 0.15f).SetEase(Ease.OutQuart).SetUpdate(true);
                    yield return new WaitForSecondsRealtime(0.15f);
                    Close();
                    
                    if (SkyboxManager.Instance != null)
                    {
                        SkyboxManager.Instance.ConfigureSceneWithSetting(SkyboxSettingNames.Day, false);
                    }
                    SingletonMonoBehaviourOnDemand<GameStateManager>.Instance.ChangeGameState(GameState.None);
                    yield return null;
                    SingletonMonoBehaviourOnDemand<GameStateManager>.Instance.ChangeGameState(GameState.Tutorial);
                    yield break;
                }
                else if (isHoverQuit)
                {
                    tfmQuit.DOScale(Vector3.Scale(scaleQuit, new Vector3(1.0f, 0.0f, 1.0f)), 0.15f).SetEase(Ease.OutQuart).SetUpdate(true);
                    yield return new WaitForSecondsRealtime(0.15f);
                    Close();

                    // Unlike the real-time waits above, this 0.1 s wait counts scaled time.
                    yield return new WaitForSeconds(0.1f);
                    ApplicationQuitWrapper.Quit();
                    yield break;
                }
            }

            // One pass per frame.
            yield return null;
        }
    }
}

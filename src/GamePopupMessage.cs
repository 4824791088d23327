/*
 * Spawns floating world-space text popups from prefabs in Resources, either as plain text or as a
 * localisation term. A static Popup or PopupLOC call creates and places the popup, turns it toward
 * the camera's position at the popup's height, and scales it in with a mirrored x axis. The caller
 * then chains instance methods on the returned component for bounce, lift, facing and timed
 * removal. Every tween is set to ignore Unity's time scale, and the timed removals wait in real
 * time.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Collections;
using DG.Tweening;
using I2.Loc;
using TMPro;

public class GamePopupMessage : MonoBehaviour {
    /// <summary>
    /// Prefabs are loaded from Resources on first use and cached in static fields, so each path is
    /// loaded only once and shared by every popup.
    /// </summary>
    private static GameObject PopupPrefab = null;
    private static GameObject PopupPrefabLOC = null;

    private static GameObject GetPopupMessage()
    {
        if (PopupPrefab == null)
        {
            // A missing asset, or one that is not a GameObject, leaves this field null.
            PopupPrefab = Resources.Load("Prefabs/UI/PfbPopupMessage") as GameObject;
        }

        return GameObject.Instantiate(PopupPrefab);
    }

    private static GameObject GetPopupMessageLOC()
    {
        if (PopupPrefabLOC == null)
        {
            PopupPrefabLOC = Resources.Load("Prefabs/UI/PfbPopupMessageLOC") as GameObject;
        }

        return GameObject.Instantiate(PopupPrefabLOC);
    }

    public static GamePopupMessage Popup(Vector3 pos, string msg)
    {
        return Popup(pos, msg, Color.white, 1f);
    }

    public static GamePopupMessage Popup(Vector3 pos, string msg, Color color, float size)
    {
        GameObject pop = GetPopupMessage();
        pop.name = "PopupMessage";

        pop.transform.position = pos;

        Vector3 camPos = Player.Instance.mainCamera.transform.position;
        // Giving the camera point the popup's own height limits LookAt to turning about the
        // vertical axis, so the popup does not tilt.
        camPos.y = pos.y;
        pop.transform.LookAt(camPos);

        pop.transform.localScale = Vector3.one*0.001f;
        // The popup grows from 0.001 to 40 times size with x negated, so size 1 ends at (-40, 40,
        // 40). SetUpdate(true) keeps the tween running when the time scale is zero.
        pop.transform.DOScale(new Vector3(-1f, 1f, 1f) * 40f * size, 0.2f).SetEase(Ease.OutBack).SetUpdate(true);

        var tmp = pop.GetComponentInChildren<TextMeshPro>();
        tmp.text = msg;
        tmp.color = color;

        if (SingletonMonoBehaviourOnDemand<GameSettings>.Instance.DisableAllpopupTextMessages)
        {
            // When popups are turned off, the object is still created and returned with empty
            // text, so chained calls on it keep working.
            tmp.text = string.Empty;
        }

        var ret = pop.GetComponent<GamePopupMessage>();
        return ret;
    }

    public static GamePopupMessage PopupLOC(Vector3 pos, string key, Color color, float size)
    {
        GameObject pop = GetPopupMessageLOC();
        pop.name = "PopupMessageLOC";

        pop.transform.position = pos;

        Vector3 camPos = Player.Instance.mainCamera.transform.position;
        camPos.y = pos.y;
        pop.transform.LookAt(camPos);

        var loc = pop.GetComponentInChildren<Localize>();
        // The text comes from the localisation term rather than from a string, and "NormalFont" is
        // passed as the second term.
        loc.SetTerm(key, "NormalFont");


        pop.transform.localScale = Vector3.one * 0.001f;
        pop.transform.DOScale(new Vector3(-1f, 1f, 1f) * 40f * size, 0.2f).SetEase(Ease.OutBack).SetUpdate(true);

        var tmp = pop.GetComponentInChildren<TextMeshPro>();
        tmp.color = color;

        if (SingletonMonoBehaviourOnDemand<GameSettings>.Instance.DisableAllpopupTextMessages)
        {
            tmp.text = string.Empty;
        }

        var ret = pop.GetComponent<GamePopupMessage>();
        return ret;
    }

    public GamePopupMessage BounceIn( float time )
    {
        // DOKill(true) completes running tweens before killing them, so the punch starts from
        // their final scale instead of halfway through.
        transform.DOKill(true);
        transform.DOPunchScale(Vector3.one * 7f, time, 10, 1f).SetUpdate(true);
        return this;
    }

    // Doing a lift
    public void LiftToUITimer(float distance, float time, float timer)
    {
        StartCoroutine(DoLiftToUITimer(distance, time, timer));
    }

    /// <summary>
    /// The popup opens to scale 60 while facing the camera's direction, then becomes a child of the
    /// camera and shrinks to 2. It moves to the lower right of the view 25 units in front, waits
    /// the timer in real time, and flattens and destroys itself.
    /// </summary>
    private IEnumerator DoLiftToUITimer(float distance, float time, float timer)
    {
        var cam = Camera.main;
        var lander = TypedObjectTracking<Lander>.Instances[0];
        this.transform.localScale = new Vector3(60f, 0f, 60f);

        transform.forward = cam.transform.forward;
        yield return transform.DOScale(new Vector3(60f, 60f, 60f), 0.75f).SetEase(Ease.OutBack).OnUpdate(() => 
        {
            transform.forward = cam.transform.forward;
        }).SetUpdate(true).WaitForCompletion();

        transform.SetParent(cam.transform);
        transform.DOScale(new Vector3(2f, 2f, 2f), 0.2f).SetEase(Ease.Linear).SetUpdate(true);

        // Viewport point (0.75, 0.05) at depth 25 is turned into world space and then into the
        // camera's local space, because the popup now moves as the camera's child.
        var worldGoal = cam.ViewportToWorldPoint(new Vector3(0.75f, 0.05f, 25f));
        var localGoal = cam.transform.InverseTransformPoint(worldGoal);

        // The late update keeps the popup facing the camera's forward after the camera has moved
        // that frame.
        yield return transform.DOLocalMove(localGoal, 0.25f, false).SetUpdate(UpdateType.Late, true).OnUpdate(()=>
        {
            transform.forward = cam.transform.forward; 
        }).WaitForCompletion();

        yield return new WaitForSecondsRealtime(timer);

        yield return transform.DOScale(new Vector3(2f, 0f, 2f), 0.2f).SetEase(Ease.InBack).SetUpdate(true).WaitForCompletion();

        Destroy(gameObject);
    }

    // Doing a lift
    public GamePopupMessage Lift(float distance, float time)
    {
        StartCoroutine(DoLift(distance, time));
        return this;
    }

    public IEnumerator DoLift( float distance, float time )
    {
        // The coroutine only starts the tween and ends; the move then runs on its own for the
        // given time.
        transform.DOMoveY(transform.position.y + distance, time).SetUpdate(true);
        yield break;
    }

    public GamePopupMessage LocalLift(float distance, float time)
    {
        StartCoroutine(DoLocalLift(distance, time));
        return this;
    }

    public IEnumerator DoLocalLift(float distance, float time)
    {
        transform.DOLocalMoveY(transform.localPosition.y + distance, time).SetUpdate(true);
        yield break;
    }


    public GamePopupMessage FaceOnce(Vector3 p)
    {
        transform.LookAt(p);
        return this;
    }
    
    public GamePopupMessage FaceOnce(Transform p)
    {
        transform.LookAt(p);
        return this;
    }

    public GamePopupMessage Face(Transform t)
    {
        StartCoroutine(DoFacing(t));
        return this;
    }

    /// <summary>
    /// This loop has no exit and stops only when the popup's object is destroyed or disabled.
    /// </summary>
    public IEnumerator DoFacing(Transform t)
    {
        while (true)
        {
            transform.LookAt(t);
            yield return null;
        }
    }

    public GamePopupMessage Timer(float t)
    {
        StartCoroutine(DoTimer(t));
        return this;
    }

    /// <summary>
    /// Waits t seconds in real time, then flattens the popup to zero height and destroys it.
    /// </summary>
    public IEnumerator DoTimer(float t)
    {
        yield return new WaitForSecondsRealtime(t);
        yield return transform.DOScale(new Vector3(0.5f, 0f, 0.5f), 0.2f).SetEase(Ease.InBack).SetUpdate(true).WaitForCompletion();
        Destroy(gameObject);
    }


}

/*
 * Crew capsule that takes up to three Bear passengers. Each boarding destroys the bear, bumps a
 * counter shown as text such as 1/3, and makes the body heavier and slower through drag.
 */
using DG.Tweening;
using TMPro;
using UnityEngine;

//-----------------------------------------------------------------------------
//-----------------------------------------------------------------------------
public class RocketPieceCrew : RocketPiece
{
    public TextMeshPro occupyText;

    private Rigidbody body = null;
    private float bodyMass = 0f;
    private float bodyDrag = 0f;

    private int crewCount = 0;
    private int crewCountMax = 0;

    //-----------------------------------------
    public override void OnEnable()
    {
        base.OnEnable();

        body = GetComponent<Rigidbody>();
        // Base mass and drag are captured once per enable, so AddCrew computes from them rather
        // than compounding.
        bodyMass = body.mass;
        bodyDrag = body.drag;

        crewCount = 0;
        crewCountMax = 3;

        UpdateText();
    }

    //-----------------------------------------
    private void UpdateText()
    {
        occupyText.text = string.Format("{0}/{1}", crewCount, crewCountMax);
    }

    //-----------------------------------------
    public bool IsFull()
    {
        return crewCount >= crewCountMax;
    }

    //-----------------------------------------
    public bool CanBoard(Bear bear)
    {
        // Same test as IsFull; the bear itself is not inspected.
        if (crewCount >= crewCountMax)
        {
            return false;
        }
        return true;
    }

    //-----------------------------------------
    public void Board(Bear bear)
    {
        // Colliders go off first, so the bear cannot trigger again while it slides into the
        // capsule over 0.2 seconds.
        bear.gameObject.DisableCollidersInChildren();

        bear.transform.DOMove(transform.position, 0.2f).OnComplete(delegate ()
        {
            Destroy(bear.gameObject);
        });

        AddCrew();
    }

    //-----------------------------------------
    public void AddCrew()
    {
        // No capacity check here; the trigger calls CanBoard before Board.
        crewCount++;

        // Example: base mass 1 and drag 0.5 with two crew gives mass 5 and drag 0.9.
        body.mass = bodyMass + (crewCount * 2f);
        body.drag = bodyDrag + (crewCount * 0.2f);

        UpdateText();

        GamePopupMessage.Popup(transform.position + (Vector3.up * 0.5f), "BOARDED",
            Color.white, 0.8f).Lift(2.5f, 1.35f).Timer(1.5f);
    }
}

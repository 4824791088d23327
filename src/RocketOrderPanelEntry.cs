/*
 * Displays one rocket order as a card with piece icons and a countdown bar. SetPanel parents the
 * card under the panel's order container. SetOrder records the start time and fills the slot
 * children with icons for each piece type, stacking them vertically; it reads prefab lists from
 * the panel, so SetPanel must come first. Start clones the timer materials and runs a coroutine
 * that updates the bar, text and warning flashes once per second while the game state is Game or
 * GameHard.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using DG.Tweening;


public class RocketOrderPanelEntry : MonoBehaviour
{
    public Transform tfmSlots;
    public UnityEngine.UI.Image TimerForeground;
    public RawImage TimerBar;
    public TMP_Text TimerText;
    RocketOrderPanel panel;
    RocketOrder order;
    float orderStartTime;
    Material TimerMaterial;
    Material ForegroundMaterial;
    public Shader IconShader;
    // Start is called before the first frame update
    void Start()
    {
        // Cloned materials let the DOFloat and DOColor tweens below change only this card, not the
        // shared asset.
        TimerMaterial= Material.Instantiate(TimerBar.material);
        TimerBar.material = TimerMaterial;
        ForegroundMaterial= Material.Instantiate(TimerForeground.material);
        TimerForeground.material = ForegroundMaterial;
        StartCoroutine(DoCountDown());
    }

    public void SetPanel(RocketOrderPanel p)
    {
        panel = p;
        transform.SetParent(panel.tfmOrders,false);
        transform.ResetAll();
    }
    IEnumerator DoCountDown()
    {
        Color warningColor = new Color(1f, 0.64313726f, 0f);
        TimerMaterial.SetFloat("_Filled",0f);
        // The bar fills from 0 to 1 during the first second, matching the one-second wait that
        // follows.
        TimerMaterial.DOFloat(1f,"_Filled",1f);
        Color originalColor1 = TimerMaterial.GetColor("_Color");
        Color originalColor2 = TimerMaterial.GetColor("_Color2");
        yield return new WaitForSeconds(1f);
        while(Time.time-orderStartTime >= 0f)
        {
            if(SingletonMonoBehaviourOnDemand<GameStateManager>.Instance.gameState != GameState.Game && 
              SingletonMonoBehaviourOnDemand<GameStateManager>.Instance.gameState != GameState.GameHard)         
            {
                break;
            }
            // Example: with orderTime 60, a start at time 100 and a current time of 130,
            // secondsRemaining is 30 and remainingNormalized is 0.5.
            float secondsRemaining = orderStartTime+order.orderTime-Time.time;
            float remainingNormalized = secondsRemaining/(order.orderTime);
            TimerText.SetText(string.Format("{0:00}", secondsRemaining));
            // update slider
            TimerMaterial.DOFloat(remainingNormalized-1f/order.orderTime,"_Filled",0.25f);
            // Between 10 and 30 seconds, the text and foreground flash orange once and yoyo back.
            // At 10 seconds or less, they flash red twice at double speed.
            if(secondsRemaining > 10f && secondsRemaining < 30f)
            {
                TimerText.DOColor(warningColor,0.25f).SetLoops(2,LoopType.Yoyo);
                ForegroundMaterial.DOColor(warningColor,"_Color",0.25f).SetLoops(2,LoopType.Yoyo);
            }
            else
            if(secondsRemaining <= 10f)
            {
                TimerText.DOColor(Color.red,0.125f).SetLoops(4,LoopType.Yoyo);
                ForegroundMaterial.DOColor(Color.red,"_Color",0.125f).SetLoops(4,LoopType.Yoyo);
            }
            yield return new WaitForSeconds(1f);
        }
        yield return new WaitForSeconds(1f);
        // out of time... actually that's our panel's job
    }

    public RocketOrder GetOrder()
    {
        return order;
    }

    public void SetOrder(RocketOrder o)
    {
        order = o;
        orderStartTime = Time.time;
        
        // Slots are stacked upward from the first slot's height. Each filled slot is placed at the
        // running offset, which then grows by its type's scale times slotVisualScale. For example,
        // with scales 0.5 and 1 and slotVisualScale 0.4, starting from 0, the slots sit at y 0 and
        // 0.2.
        float offsetY = tfmSlots.GetChild(0).transform.localPosition.y;
        for(int i = 0; i < tfmSlots.childCount; ++i)
        {
            // Slots beyond the order's piece count are hidden; if an order has more pieces than
            // there are slots, the extra pieces get no icon.
            if(i >= o.types.Count)
            {
                tfmSlots.GetChild(i).gameObject.SetActive(false);
                continue;
            }
            RocketPiece.RocketPieceType type = o.types[i];
            Transform slot = tfmSlots.GetChild(i);
            while(slot.childCount > 0)
            {
                Transform child = slot.GetChild(0);
                // Destroy only takes effect at the end of the frame, so the child is unparented
                // first to make childCount drop and let the loop finish.
                child.SetParent(null, false);
                GameObject.Destroy(child.gameObject);
            }
            // The piece type's enum value indexes both panel lists, so each list needs an entry
            // for every type.
            GameObject goSlotVisual = panel.pfbSlotVisual[(int)type];
            float visualScale       = panel.slotVisualScales[(int)type];
            GameObject vis = GameObject.Instantiate(goSlotVisual);
            slot.gameObject.SetActive(true);
            slot.transform.localPosition= new Vector3(slot.transform.localPosition.x,offsetY,slot.transform.localPosition.z);
            offsetY += visualScale * panel.slotVisualScale;

            vis.transform.SetParent(slot,false);
            vis.transform.ResetAll();
            Renderer[] renderers = vis.GetComponentsInChildren<Renderer>();
            foreach(Renderer renderer in renderers)
            {
                Material material = renderer.material;
                material.shader = IconShader;
            }
            // This multiplies the slot's current z scale by 0.01 rather than setting it, so each
            // further SetOrder on the same card flattens it again.
            slot.transform.localScale = Vector3.Scale(slot.transform.localScale,new Vector3(1f,1f,0.01f));
        }
    }
}

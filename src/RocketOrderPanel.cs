/*
 * Shows the active rocket orders as a row of entry objects, along with a round countdown and a
 * completed-order counter. OnEnable takes the order list from RocketOrderManager and starts a
 * timer coroutine that ticks once per second. OnOrderPush creates an entry, while OnOrderComplete
 * and OnOrderFail shrink and destroy matching entries. Each change calls Reposition to re-centre
 * the row. ResetPanel clears the entries and the shared order list.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using TMPro;
using DG;
using DG.Tweening;
using UnityEngine.UI;
public class RocketOrderPanel : MonoBehaviour
{
    public GameObject pfbRocketOrderPanelEntry;
    public List<GameObject> pfbSlotVisual;
    public List<float>      slotVisualScales;
    public float            slotVisualScale;
    public Transform tfmOrders;
    public TMPro.TextMeshPro Timer;
    public TextMeshPro OrderCounter;
    public ParticleSystem QuotaExceeded;
    public ParticleSystem QuotaExceededBurst;
    List<RocketOrder> orders = new List<RocketOrder>();
    List<RocketOrderPanelEntry> entries = new List<RocketOrderPanelEntry>();

    public void OnEnable()
    {
        TypedObjectTracking<RocketOrderPanel>.OnEnable(this);
        // Only the reference is stored, so orders is the manager's own list, and orders.Clear() in
        // ResetPanel empties it for the manager too.
        orders = SingletonMonoBehaviourOnDemand<RocketOrderManager>.Instance.orders;
        StartCoroutine(HandleGameTimer());
        QuotaExceeded.Stop();
    }

    public void ResetPanel()
    {
        // clear out orders early
        foreach(var entry in entries)
        {
            // The short delay lets objects linger briefly; the list is cleared immediately, so
            // later pushes never see these entries.
            GameObject.Destroy(entry.gameObject,0.1f);
        }
        entries.Clear();
        orders.Clear();
        Timer.color = Color.white;
        QuotaExceeded.Stop();
    }

    IEnumerator HandleGameTimer()
    {
        while(true)
        {
            yield return new WaitForSeconds(1f);
            float remaining = SingletonMonoBehaviourOnDemand<GameStatusManager>.Instance.RoundEnds-Time.time;
            if(remaining < 0f)
            {
                Timer.SetText("GAME OVER!");
                Timer.color = Color.red;
                // After the round ends, this waits until the state is Game or GameHard. It then
                // continues, so the timer resumes on the next one-second tick once RoundEnds has
                // moved forward.
                while(SingletonMonoBehaviourOnDemand<GameStateManager>.Instance.gameState != GameState.Game && 
                      SingletonMonoBehaviourOnDemand<GameStateManager>.Instance.gameState != GameState.GameHard)
                {
                    yield return null;
                }
                continue;
            }
            // For example, 125.7 seconds remaining gives 2 minutes and 5 seconds, displayed as
            // "[x] 02:05".
            float currentMinutes = Mathf.Floor(remaining/60f);
            float currentSeconds = Mathf.Floor(remaining%60f);
            string message = string.Format("[x] {0:00}:{1:00}",currentMinutes,currentSeconds);
            Timer.SetText(message);
        }
        
    }

    public void OnDisable()
    {
        TypedObjectTracking<RocketOrderPanel>.OnDisable(this);
    }
    // Update is called once per frame
    public void Update()
    {
        
    }

    public void OnOrderPush(RocketOrder order)
    {
        GameObject entryGo = GameObject.Instantiate(pfbRocketOrderPanelEntry);
        RocketOrderPanelEntry entry = entryGo.GetComponent<RocketOrderPanelEntry>();
        entry.SetPanel(this);
        entry.SetOrder(order);
        entries.Add(entry);
        Reposition();
    }

    public void OnOrderComplete(RocketOrder order)
    {
        for(int i = 0; i < entries.Count; ++i)
        {
            var entry = entries[i];
            if(entry.GetOrder() == order)
            {
                entries.RemoveAt(i);
                // Stepping i back after RemoveAt keeps the next entry from being skipped, so every
                // entry holding this order is removed.
                --i;
                // Killing tweens stops a running Reposition move; the removed entry is no longer
                // in the list, so later Reposition calls cannot kill this shrink.
                entry.transform.DOKill();
                entry.transform.DOScaleY(0f,0.1f).OnComplete(()=>{
                    GameObject.Destroy(entry.gameObject);
                });
            }
        }
        Reposition();
        UpdateOrderCounter();
    }

    public void OnOrderFail(RocketOrder order)
    {
        for(int i = 0; i < entries.Count; ++i)
        {
            var entry = entries[i];
            if(entry.GetOrder() == order)
            {
                entries.RemoveAt(i);
                --i;
                entry.transform.DOKill();
                entry.transform.DOScaleY(0f,0.1f).OnComplete(()=>{
                    GameObject.Destroy(entry.gameObject);
                });
            }
        }
        Reposition();
    }

    void UpdateOrderCounter()
    {
        var gameStatusManager = SingletonMonoBehaviourOnDemand<GameStatusManager>.Instance;
        OrderCounter.SetText("[x] {0}/{1}",gameStatusManager.OrdersCompleted,gameStatusManager.OrdersNeededThisRound);
        if(gameStatusManager.OrdersCompleted >= gameStatusManager.OrdersNeededThisRound)
        {
            OrderCounter.color = Color.yellow;
        }
        // The counter turns yellow once the quota is met; the particle burst fires only for
        // completions strictly beyond the quota, and again for each further one.
        if(gameStatusManager.OrdersCompleted > gameStatusManager.OrdersNeededThisRound)
        {
            QuotaExceeded.Play();
            QuotaExceeded.Emit(10);
            QuotaExceededBurst.Emit(33);
        }
    }

    void Reposition()
    {
        float spacing = 0.4f;
        for(int i = 0;i < entries.Count; ++i)
        {
            float index = ((float)i);
            // Offsets are centred on zero. Three entries give -1, 0 and 1, placed at x -0.4, 0 and
            // 0.4. Two entries give -0.5 and 0.5, placed at x -0.2 and 0.2.
            float iOffset = index -((float)entries.Count)/2f+0.5f;
            Vector3 position = Vector3.right * iOffset *spacing ;
            RocketOrderPanelEntry entry = entries[i];
            // DOKill drops any earlier move so that only the newest target is animated toward.
            entry.transform.DOKill();
            entry.transform.DOLocalMove(position,0.2f);
        }
    }

}

/*
 * Builds random rocket orders and runs their lifecycle. GenerateRandomOrder fills a bottom-to-top
 * list of piece types: a Booster, random middle pieces, then a Top. It also sets a time limit and
 * rewards. RocketOrderManager adds such orders on a timer once the game is in Game or GameHard,
 * pushes each one to every tracked RocketOrderPanel and starts a countdown coroutine for it.
 * NotifyRocketLaunch checks a launched rocket against the open orders: a match pays out through
 * OrderComplete, while an expired countdown calls OrderFail. Both paths remove the order from the
 * shared orders list.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

[System.Serializable]
public class RocketOrder
{
    /// <summary>
    /// Seconds the order stays open; DoOrderCountdown waits this long before calling OrderFail.
    /// </summary>
    public float orderTime;
    /// <summary>
    /// Piece types from bottom to top: index 0 is the Booster and the last entry is the Top.
    /// </summary>
    public List<RocketPiece.RocketPieceType> types = new List<RocketPiece.RocketPieceType>();
    /// <summary>
    /// One flag per entry in types; OrderComplete sets all of them to true, which IsDone then
    /// reports.
    /// </summary>
    public List<bool> built = new List<bool>();

    public int rewardMoney;
    /// <summary>
    /// -1 means no promotion; 0, 1 and 2 select the fireman, policeman and beekeeper promotions in
    /// OrderComplete.
    /// </summary>
    public int rewardPromotion;

    /// <summary>
    /// Generates a random order.
    /// </summary>
    /// <returns>The random order.</returns>
    /// <param name="complexity">Complexity, from 0.0 to 10.0.</param>
    public static RocketOrder GenerateRandomOrder(float complexity = 0.0f)
    {
        bool bonusPromotion = false;
        if (RandomExtension.Roll(0.33f))
        {
            bonusPromotion = true;
        }
        RocketOrder r = new RocketOrder();
        r.types.Add(RocketPiece.RocketPieceType.Booster);
        // The float range is truncated to int, then 1 is added: complexity 0.5 always gives 1, and
        // complexity 5 gives 1 to 6, cut to 1 to 3 by the cap below.
        int crewCount = (int)UnityEngine.Random.Range(0.0f, 1.0f * complexity) + 1;
        crewCount = Mathf.Min(crewCount, 3);
        if (bonusPromotion)
        {
            // The promotion bonus adds a middle piece after the cap, so an order has at most 4
            // middle pieces and 6 types in all.
            crewCount++;
        }

        RandomWeightedHelper<RocketPiece.RocketPieceType> helper = new RandomWeightedHelper<RocketPiece.RocketPieceType>();
        // Crew is weighted 0.2 against 1.0 for each resource, so middle pieces are mostly
        // resources.
        helper.Add(RocketPiece.RocketPieceType.Crew, 0.2f);
        helper.Add(RocketPiece.RocketPieceType.Resource0, 1.0f);
        helper.Add(RocketPiece.RocketPieceType.Resource1, 1.0f);

        for (int i = 0; i < crewCount; i++)
        {
            RocketPiece.RocketPieceType t = helper.GetRandom();
            r.types.Add(t);
        }
        r.types.Add(RocketPiece.RocketPieceType.Top);

        // built is filled only after Top is added, so its length matches types.
        for (int i = 0; i < r.types.Count; i++)
        {
            r.built.Add(false);
        }

        // Integer Random.Range excludes its max, adding 1 to 9 seconds: 2 middle pieces give 101
        // to 109 seconds.
        r.orderTime = 90.0f + crewCount * 5.0f + UnityEngine.Random.Range(1, 10);
        // Both integer ranges exclude the max: with 2 middle pieces the reward is 1000 + 200..600
        // + 300..800, i.e. 1500 to 2400.
        r.rewardMoney = 1000 + crewCount * 100 * UnityEngine.Random.Range(1, 4) + 100 * UnityEngine.Random.Range(3, 9);
        r.rewardPromotion = -1;

        if (bonusPromotion)
        {
            int promoType = UnityEngine.Random.Range(0, 3);
            r.rewardPromotion = promoType;
            // Promotion orders pay less; crewCount is at least 2 here, and integer division makes
            // 2 or 3 middle pieces cost 600 and 4 cost 700.
            r.rewardMoney -= 500 + ((crewCount / 2) * 100);
        }

        return r;
    }

    public bool IsMatch(List<GameObject> rocketPieceObjs)
    {
        if (this.types.Count != rocketPieceObjs.Count)
        {
            return false;
        }
        // Pieces are compared in reverse: object 0 must match the last type (the Top) and the last
        // object the Booster, after the lengths have been checked to agree.
        for (int i = 0; i < rocketPieceObjs.Count; i++)
        {
            GameObject d = rocketPieceObjs[i];
            RocketPiece p = d.GetComponent<RocketPiece>();
            RocketPiece.RocketPieceType otherT = this.types[this.types.Count - i - 1];
            if (p.rocketPieceType != otherT)
            {
                return false;
            }
        }
        return true;
    }

    /// <summary>
    /// True once every built flag is set, as OrderComplete does.
    /// </summary>
    public bool IsDone()
    {
        if (this.built.Contains(false))
        {
            return false;
        }
        return true;
    }
}

/// <summary>
/// Singleton that owns the open orders list and the coroutines that create orders and time them
/// out.
/// </summary>
public class RocketOrderManager : SingletonMonoBehaviourOnDemand<RocketOrderManager>
{
    public List<RocketOrder> orders = new List<RocketOrder>();

    public void OnEnable()
    {
        StartCoroutine(DoOrderGenerating());
    }

    public IEnumerator DoOrderGenerating()
    {
        yield return new WaitForSeconds(1.0f);
        float interval = 90.0f;
        float complexity = 0.5f;
        // The first two orders are added one second after enabling, before the game-state check
        // below.
        OrderAdd(RocketOrder.GenerateRandomOrder(complexity));
        OrderAdd(RocketOrder.GenerateRandomOrder(complexity));
        while (true)
        {
            // The game-state gate is checked once per cycle; the countdown below does not check it
            // again.
            while ((SingletonMonoBehaviourOnDemand<GameStateManager>.Instance.gameState != GameState.Game
                && SingletonMonoBehaviourOnDemand<GameStateManager>.Instance.gameState != GameState.GameHard))
            {
                yield return null;
            }
            float remaining = interval;
            while (remaining > 0)
            {
                remaining -= Time.deltaTime;
                if(orders.Count <= 0)
                {
                    // With no open orders the wait is cut to at most 10 seconds, so an empty list
                    // gets a new order soon.
                    remaining = Mathf.Min(remaining, 10.0f);
                }
                yield return null;
            }
            interval = Mathf.Max(15.0f, interval);
            // Complexity climbs 0.5 per generated order up to 5.0, raising the middle piece count
            // as traced in GenerateRandomOrder.
            complexity += 0.5f;
            complexity = Mathf.Min(complexity, 5.0f);
            OrderAdd(RocketOrder.GenerateRandomOrder(complexity));
        }
    }

	public void Update()
    {
        if ((SingletonMonoBehaviourOnDemand<GameStateManager>.Instance.gameState != GameState.Game
            && SingletonMonoBehaviourOnDemand<GameStateManager>.Instance.gameState != GameState.GameHard))
        {
            return;
        }
    }

    public void NotifyRocketLaunch(List<GameObject> rocketPieceObjs)
    {
        foreach(RocketOrder order in orders)
        {
            // Only the first matching order is completed; returning right away also stops the loop
            // once OrderComplete has removed that order from orders.
            if(order.IsMatch(rocketPieceObjs))
            {
                OrderComplete(order);
                return;
            }
        }
    }

    public IEnumerator DoOrderCountdown(RocketOrder order)
    {
        // This still runs if the order was completed first; OrderComplete marks every built flag
        // true, so this later OrderFail applies no penalty.
        yield return new WaitForSeconds(order.orderTime);
        OrderFail(order);
    }

    public void OrderAdd(RocketOrder order)
    {
        orders.Add(order);
        foreach (RocketOrderPanel p in TypedObjectTracking<RocketOrderPanel>.Instances)
        {
            p.OnOrderPush(order);
        }
        // Each order gets its own countdown, started after the panels have been told of the order.
        StartCoroutine(DoOrderCountdown(order));
    }
    public void OrderComplete(RocketOrder order)
    {
        GameStatusManager gsm = SingletonMonoBehaviourOnDemand<GameStatusManager>.Instance;
        gsm.OrdersCompleted++;
        // Marking all pieces built is what lets the pending countdown's OrderFail recognise the
        // order as done.
        for (int i = 0; i < order.built.Count; i++) order.built[i] = true;

        foreach (RocketOrderPanel p in TypedObjectTracking<RocketOrderPanel>.Instances)
        {
            p.OnOrderComplete(order);
        }
        int actualReward = order.rewardMoney;
        int actualPromotion = order.rewardPromotion;
        gsm.AddMoney(actualReward);
        // Completion adds 30 seconds of game time; an unfinished expiry in OrderFail removes 30.
        gsm.ExtendGametime(30.0f);

        if (actualPromotion == 0)
            SingletonMonoBehaviourOnDemand<BearPromotionManager>.Instance.PromoteBearFireman();
        if (actualPromotion == 1)
            SingletonMonoBehaviourOnDemand<BearPromotionManager>.Instance.PromoteBearPoliceman();
        if (actualPromotion == 2)
            SingletonMonoBehaviourOnDemand<BearPromotionManager>.Instance.PromoteBearBeekeeper();


        orders.Remove(order);
    }
    public void OrderFail(RocketOrder order)
    {
        // Completed orders also reach here from their countdown; only unfinished ones count as
        // missed.
        if (!order.IsDone())
        {
            GameStatusManager gsm = SingletonMonoBehaviourOnDemand<GameStatusManager>.Instance;
            gsm.OrdersMissed++;
            gsm.ExtendGametime(-30.0f);
        }
        foreach (RocketOrderPanel p in TypedObjectTracking<RocketOrderPanel>.Instances)
        {
            // Panels get OnOrderFail for completed orders too; Remove does nothing if
            // OrderComplete already removed the order.
            p.OnOrderFail(order);
        }
        orders.Remove(order);
    }
}

/*
 * Acts as the receiving end of a connection: a trigger on a host object that male slots find,
 * filter and attach to. CanConnect applies a type mask and a one second cooldown after
 * disconnection, the Notify methods switch the trigger off while connected and back on afterwards,
 * and ScanSlotFemales gives other code a sphere search for slots on the WinchSlot layer.
 */
using System.Collections.Generic;
using UnityEngine;

public class ConnectionSlotFemale : MonoBehaviour
{
    //============================================================================
    // DELEGATES
    //============================================================================

    public delegate void OnConnectionEvent(GameObject obj);
    public delegate void OnDisconnectionEvent();
    
    //============================================================================
    // ENUMS
    //============================================================================

    public enum SlotConnectFilter
    {
        /// <summary>
        /// Values act as bit flags matched against the male's type; Any sets every low bit, so it
        /// accepts both Winch and Cargo.
        /// </summary>
        None   = 0,
        Winch  = 1,
        Cargo  = 2,
        Any    = 255,
    }
    
    //============================================================================
    // FIELD INFO
    //============================================================================

    public SlotConnectFilter slotConnectFilter = SlotConnectFilter.Any;
    public OnConnectionEvent onConnection;
    public OnDisconnectionEvent onDisconnection;
    

    //============================================================================
    // POSTFIELD INFO
    //============================================================================

    private ConnectionSlotHost owner;
    private Rigidbody ownerBody;
    private Collider trigger;
    /// <summary>
    /// Time of the last disconnection, used by CanConnect to block reconnection for one second.
    /// </summary>
    private float lastDisconnectTime;
    private ConnectionSlotMale connectedMale;

    //============================================================================
    // METHODS 
    //============================================================================
    
    public ConnectionSlotHost GetHost()
    {
        return owner;
    }

    public bool CanConnect(ConnectionSlotMale male)
    {
        // Stops a male that has just dropped off from reattaching straight away; for example a
        // slot released at 10.0 seconds refuses until 11.0.
        if (Time.time - lastDisconnectTime < 1.0f)
            return false;

        // Bitwise match: a Winch male (1) against a Cargo filter (2) gives 0 and is refused,
        // against Any (255) gives 1 and passes; a None filter refuses every male.
        if ((male.slotConnectType & slotConnectFilter) == 0)
            return false;

        return true;
    }
    
    public void OnEnable()
    {
        // Requires a ConnectionSlotHost on this object or a parent, since the next line reads its
        // Rigidbody without a null check.
        owner = GetComponentInParent<ConnectionSlotHost>();
        ownerBody = owner.GetComponent<Rigidbody>();
        trigger = GetComponent<Collider>();
    }

    /// <summary>
    /// Pushes the host body toward the pulling object with a fixed acceleration of 20, whatever the
    /// distance.
    /// </summary>
    public void OnPullBack(GameObject obj)
    {
        Vector3 offset = obj.transform.position - transform.position;
        Vector3 offsetNormalized = offset.SafeNormalize();
        float offsetMagnitude = offset.SafeMagnitude();

        Rigidbody hostBody = owner.GetBody();
        if (hostBody != null)
        {
            hostBody.AddForce(offsetNormalized * 20.0f, ForceMode.Acceleration);
        }
    }
    
    public void NotifyHostConnected(ConnectionSlotMale male)
    {
        if (trigger != null)
        {
            // With the trigger off, overlap and cast queries on the WinchSlot layer stop finding
            // this slot while it is occupied.
            trigger.enabled = false;
        }
        connectedMale = male;

        if (onConnection != null)
        {
            onConnection(male.gameObject);
        }
    }
    
    /// <summary>
    /// Listeners run before the connection is cleared, then the trigger returns and the
    /// reconnection cooldown starts.
    /// </summary>
    public void NotifyHostDisconnected(float force)
    {
        if (onDisconnection != null)
            onDisconnection();
        connectedMale = null;
        if (trigger != null)
        {
            trigger.enabled = true;
        }
        lastDisconnectTime = Time.time;
    }

    public static void ScanSlotFemales(Vector3 pos, float radius, List<GameObject> results)
    {
        WorldQuery query = new WorldQuery();
        int mask = LayerMask.GetMask("WinchSlot"); 
        query.ScanSphereByComponent<ConnectionSlotFemale>(pos, radius, mask, QueryTriggerInteraction.Collide);
        query.FilterNearest(pos);
        // The list is cleared only after the scan, and is then filled in the order the query holds
        // after FilterNearest.
        results.Clear();

        foreach (var result in query.results)
        {
            results.Add(result);
        }
    }
}

/*
 * Drives the plug end of a connection. Every frame while unconnected it first looks for a female
 * slot within touch range and connects on contact; otherwise it looks for one within pull range
 * and draws its host toward that slot with a force that grows while the same target is kept. The
 * host joins the two through ConnectionSlotHost, and disconnection flows back from the host to
 * this slot and then to the female. Touching, pulling and pull-back are switched by flags set at
 * runtime.
 */
using System;
using UnityEngine;

public class ConnectionSlotMale : MonoBehaviour
{
    //============================================================================
    // DELEGATES
    //============================================================================

    public delegate void OnConnectionEvent(ConnectionSlotFemale female);
    public delegate void OnDisconnectionEvent();
    
    //============================================================================
    // FIELD INFO
    //============================================================================

    public ConnectionSlotFemale.SlotConnectFilter slotConnectType;
    /// <summary>
    /// Runtime switches that are not saved with the object: canConnect starts true, while canPull
    /// and canPullBack start false until other code sets them.
    /// </summary>
    [NonSerialized]
    public bool canConnect = true;
    [NonSerialized]
    public bool canPull;
    [NonSerialized]
    public bool canPullBack;
    public OnConnectionEvent onConnection;
    public OnDisconnectionEvent onDisconnection;

    //============================================================================
    // POSTFIELD INFO
    //============================================================================

    private ConnectionSlotHost owner;
    private Rigidbody ownerBody;
    private ConnectionSlotFemale connectedFemale;
    /// <summary>
    /// Pull target from the previous frame, used to tell whether the target changed.
    /// </summary>
    private ConnectionSlotFemale lastPull;
    /// <summary>
    /// Ramps from 0 to 1 while the same target is pulled, raising the pull force from 100 to 400.
    /// </summary>
    private float pullFactor;



    //============================================================================
    // METHODS 
    //============================================================================
    
    public ConnectionSlotHost GetHost()
    {
        return owner;
    }

    public ConnectionSlotFemale GetConnectedFemale()
    {
        return connectedFemale;
    }
    
    /// <summary>
    /// Requires a ConnectionSlotHost with a Rigidbody on this object or a parent; OnTouch uses that
    /// body without a null check.
    /// </summary>
    public void OnEnable()
    {
        owner = GetComponentInParent<ConnectionSlotHost>();
        ownerBody = owner.GetComponent<Rigidbody>();
    }

    public void Update()
    {
        // An existing connection stops all scanning and pulling.
        if (connectedFemale != null)
            return;
        
        ConnectionSlotFemale female = QueryTouch();
        if (female != null)
        {
            OnTouch(female);
        }
        else
        {
            var externalFemale = QueryPull();

            // A new target restarts the ramp at zero; the same target, including none twice in a
            // row, moves it up by 5 per second, reaching 1 after 0.2 seconds.
            if (externalFemale != lastPull)
            {
                pullFactor = 0.0f;
            }
            else
            {
                pullFactor = Mathf.MoveTowards(pullFactor, 1.0f, 5.0f * Time.deltaTime);
            }
            lastPull = externalFemale;
            
            if (externalFemale != null)
            {
                OnPull(externalFemale);
            }
        }
    }
    
    public void NotifyHostConnected(ConnectionSlotFemale female)
    {
        connectedFemale = female;

        if (onConnection != null)
            onConnection(female);
    }

    /// <summary>
    /// Listeners run first, then the connected female is told to clear herself and start her
    /// cooldown.
    /// </summary>
    public void NotifyHostDisconnected(float force)
    {
        if (onDisconnection != null)
            onDisconnection();

        if (connectedFemale != null)
        {
            connectedFemale.NotifyHostDisconnected(0.0f);
            connectedFemale = null;
        }
    }
    
    public void OnTouch(ConnectionSlotFemale female)
    {
        GameObject slot = female.gameObject;
        GameObject slotOwner = female.GetHost().gameObject;

        // Both bodies are stopped before the joint is built so leftover motion does not pull
        // against it.
        ownerBody.velocity = Vector3.zero;
        ownerBody.angularVelocity = Vector3.zero;
        Rigidbody femaleObj = slotOwner.GetComponent<Rigidbody>();
        femaleObj.velocity = Vector3.zero;
        femaleObj.angularVelocity = Vector3.zero;
        
        // Winch males ask for free joint rotation and all other types for locked rotation.
        owner.ConnectHostMaleToExternalFemale(female, slotConnectType == ConnectionSlotFemale.SlotConnectFilter.Winch ? ConfigurableJointMotion.Free : ConfigurableJointMotion.Locked);
    }

    public void OnPull(ConnectionSlotFemale female)
    {
        GameObject slot = female.gameObject;

        Vector3 dif = slot.transform.position - transform.position;
        Vector3 difNormal = dif.SafeNormalize();
        float difMagnitude = dif.SafeMagnitude();

        Rigidbody hostBody = owner.GetBody();
        if (hostBody != null)
        {
            Vector3 hostDif = hostBody.transform.position - transform.position;
            Vector3 hostPos = slot.transform.position + hostDif;

            // Example: with the ramp full the base is 400; at 4 units away 1/4 gives 100, and any
            // distance of one unit or less gives the full 400.
            float pullFactorLocal = 100.0f + 300.0f * pullFactor;
            float pullFactorMagnitude = (Mathf.Clamp01(1.0f / difMagnitude)) * pullFactorLocal;
            // Inside a quarter unit the pull is turned off; the one unit touch query normally
            // connects before this.
            if (difMagnitude < 0.25f)
                pullFactorMagnitude = 0.0f;
            
            // The force is scaled by frame time, so the pull adds a steady acceleration per
            // second.
            hostBody.AddForce((difNormal) * pullFactorMagnitude * Time.deltaTime, ForceMode.Acceleration);
        }

        if (canPullBack)
        {
            // When enabled, the female's host is also drawn toward this slot, so both sides move
            // together.
            female.OnPullBack(gameObject);
        }
    }
    
    public ConnectionSlotFemale QueryTouch()
    {
        if (!canConnect)
        {
            return null;
        }

        Vector3 center = transform.position;
        // The empty array is replaced by the overlap result right away.
        Collider[] touches = {};
        float scanSize = 1.0f;

        int mask = LayerMask.GetMask("WinchSlot");
        
        touches = Physics.OverlapSphere(center, scanSize, mask, QueryTriggerInteraction.Collide);
   
        // The first collider that passes is returned; a slot is skipped if it lacks the component,
        // fails CanConnect, or belongs to this same host.
        foreach (var touch in touches)
        {
            var slot = touch.GetComponent<ConnectionSlotFemale>();
            if (!slot)
            {
                continue;
            }

            if (!slot.CanConnect(this))
            {
                continue;
            }

            if (slot.GetHost() == GetHost())
            {
                continue;
            }
            return slot;
        }

        return null;
    }

    public ConnectionSlotFemale QueryPull()
    {
        if (!canPull)
        {
            return null;
        }
        
        // The search starts a tenth of a unit along the slot's up axis.
        Vector3 center = transform.position + transform.up * 0.1f;

        // Search direction turned from world down toward the slot's up axis by at most 0.1
        // radians.
        Vector3 normal = Vector3.RotateTowards(Vector3.down, transform.up, 0.1f, 0.0f);
        float distance = 6.0f;
        float scanSize = 4.5f;
        float coneSize = 5.0f;

        int mask = LayerMask.GetMask("WinchSlot");
        var rayhit2 = new RaycastHit();
        // Eight result slots; further overlaps in the sphere are not looked at.
        var found = new Collider[8];
        var foundCount = Physics.OverlapSphereNonAlloc(center, scanSize, found, mask, QueryTriggerInteraction.Collide);

        for (int i = 0; i < foundCount; i++)
        {
            var collider = found[i];
            var obj = collider.gameObject;

            ConnectionSlotFemale slot;
            slot = obj.GetComponent<ConnectionSlotFemale>();
            if (!slot)
            {
                continue;
            }

            if (!slot.CanConnect(this))
            {
                continue;
            }

            if (slot.GetHost() == GetHost())
            {
                continue;
            }

            return slot;

        }
        
        // Used only when no nearby slot passed: a 5 unit wide sphere is swept 6 units along that
        // direction, and only the first hit is checked.
        bool isRayHit = Physics.SphereCast(center, coneSize, normal, out rayhit2, distance, mask, QueryTriggerInteraction.Collide);
        if (isRayHit)
        {
            var obj = rayhit2.collider.gameObject;
            ConnectionSlotFemale slot;
            slot = obj.GetComponent<ConnectionSlotFemale>();
            if (!slot)
            {
                return null;
            }

            if (!slot.CanConnect(this))
            {
                return null;
            }

            if (slot.GetHost() == GetHost())
            {
                return null;
            }
            return slot;
        }

        return null;
    }
}

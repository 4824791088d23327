/*
 * Joins a host's male slot to another host's female slot with this object's ConfigurableJoint and
 * lets that link be broken again. On connection it briefly resets the other body's rotation so the
 * joint anchors are set in an unrotated frame, aligns this body with it, reapplies the setup a
 * tenth of a second later, then notifies both slots. Breaking, whether forced or reported by
 * Unity, goes through OnJointBreak to the male slot, which passes the disconnection on to its
 * female.
 */
using System.Collections;
using DG.Tweening;
using UnityEngine;

public class ConnectionSlotHost : MonoBehaviour
{
    //============================================================================
    // FIELD INFO
    //============================================================================
    
    public ConnectionSlotMale hostMale;
    public ConnectionSlotFemale hostFemale;
    
    //============================================================================
    // POSTFIELD INFO
    //============================================================================
    
    private Rigidbody body;
    private ConfigurableJoint joint;
    /// <summary>
    /// Holds the pending break force coroutine so StopJointForceSet can cancel it.
    /// </summary>
    private IEnumerator delayedJointForceSet;
    
   
    //============================================================================
    // METHODS 
    //============================================================================

    public void OnEnable()
    {
        body = GetComponent<Rigidbody>();
    }


    /// <summary>
    /// Expects a ConfigurableJoint on this object and a host with a body behind the female slot;
    /// both bodies should already be still, as OnTouch zeroes their velocities before calling here.
    /// </summary>
    public void ConnectHostMaleToExternalFemale(ConnectionSlotFemale externalFemale, ConfigurableJointMotion jointRotation)
    {
        ConnectionSlotHost externalHost = externalFemale.GetHost();
        Rigidbody externalFemaleBody = externalHost.GetBody();
        Quaternion initialFemaleRotation = externalFemaleBody.transform.rotation;
        // Both the transform and the Rigidbody rotation are cleared so the anchor below is taken
        // from an unrotated frame; the original rotation is restored further down.
        externalFemaleBody.transform.rotation = Quaternion.identity;
        externalFemaleBody.rotation = Quaternion.identity;
        
        body.velocity = Vector3.zero;
        body.angularVelocity = Vector3.zero;
        // The host turns to face the other body's forward direction and its Rigidbody rotation is
        // synced to match.
        body.transform.localRotation = Quaternion.LookRotation(externalFemaleBody.transform.forward);
        body.rotation = body.transform.rotation;
        joint = gameObject.GetComponent<ConfigurableJoint>();
        // Automatic anchor setup is turned off so the connected anchor stays at the female slot's
        // local position.
        joint.autoConfigureConnectedAnchor = false;
        joint.anchor = Vector3.zero;
        joint.connectedAnchor = externalFemale.transform.localPosition;
        joint.connectedBody = externalFemaleBody;
        joint.anchor = Vector3.zero;
        joint.connectedAnchor = externalFemale.transform.localPosition;
        joint.connectedBody = externalFemaleBody;
        joint.breakForce = float.PositiveInfinity;
        // The coroutine is stored before starting so it can be stopped if the connection changes
        // within the second.
        delayedJointForceSet = DoSetJointSetBreakForceDelayed(joint, 1.0f, float.PositiveInfinity);
        StartCoroutine(delayedJointForceSet);

        float length = (transform.position - hostMale.transform.position).SafeMagnitude();
        float femaleLength = (externalHost.transform.position - externalFemale.transform.position).SafeMagnitude();
        float totalLength = length + femaleLength + 0.05f;

        // A tenth of a second later the facing is reapplied and the joint properties are assigned
        // again to themselves.
        var tweenRig1 =  DOVirtual.DelayedCall(0.1f, () =>
        {
             body.transform.localRotation = Quaternion.LookRotation(externalFemaleBody.transform.forward);
             body.rotation = body.transform.rotation;
             joint.anchor = joint.anchor;
             joint.connectedAnchor = joint.connectedAnchor;
             joint.connectedBody = joint.connectedBody;
        });

        externalFemaleBody.transform.rotation = initialFemaleRotation;
        externalFemaleBody.rotation = initialFemaleRotation;

        // The male is notified first, then the female, which disables her trigger and fires her
        // connection listeners.
        hostMale.NotifyHostConnected(externalFemale);
        externalFemale.NotifyHostConnected(hostMale);
    }

    public void ForceJointBreak()
    {
        var joint = gameObject.GetComponent<ConfigurableJoint>();
        if (joint)
        {
            // Slot listeners are notified before the joint fields are cleared.
            OnJointBreak(0.0f);
            // resetting the joint values seem to consistently work, while calling joint.BreakJoint() in networked client doesnt work
            joint.transform.localRotation = Quaternion.identity;
            joint.anchor = Vector3.zero;
            joint.connectedAnchor = Vector3.zero;
            joint.connectedBody = null;
            joint.transform.localRotation = Quaternion.identity;
            joint.anchor = Vector3.zero;
            joint.connectedAnchor = Vector3.zero;
        }
    }

    /// <summary>
    /// Unity calls this when the joint breaks from force; ForceJointBreak also calls it with zero.
    /// </summary>
    public void OnJointBreak(float force)
    {
        if (hostMale != null)
        {
            hostMale.NotifyHostDisconnected(force);
        }
    }

    public void StopJointForceSet()
    {
        if (delayedJointForceSet != null)
        {
            StopCoroutine(delayedJointForceSet);
        }

        delayedJointForceSet = null;
    }
    
    public IEnumerator DoSetJointSetBreakForceDelayed(ConfigurableJoint joint, float time, float force)
    {
        yield return new WaitForSeconds(time);

        // The joint may have been destroyed during the wait, so nothing is changed in that case.
        if (!joint)
        {
            yield break;
        }

        joint.breakForce = force;
    }

    public Rigidbody GetBody()
    {
        return body;
    }
}

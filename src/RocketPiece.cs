/*
 * Base component for rocket parts that registers each enabled piece with TypedObjectTracking and
 * reacts to its own connection slots. When its male slot connects, its female slot starts
 * accepting any connection. When its female slot disconnects, the filter falls back to Winch and
 * the male slot is reset to connectable without pulling. The filter goes back to Any if that male
 * is still connected. Subclasses extend OnEnable and OnTakeOff.
 */
using UnityEngine;

//-----------------------------------------------------------------------------
//-----------------------------------------------------------------------------
[SelectionBase]
public class RocketPiece : MonoBehaviour
{
    public RocketPieceType rocketPieceType = RocketPieceType.Unknown;
    public GameObject dockedRocketPieceObj = null;
    public GameObject pfbRefined = null;

    private ConnectionSlotHost slotHost = null;

    //-----------------------------------------
    public enum RocketPieceType
    {
        Unknown,
        Booster,
        Crew,
        Resource0,
        Resource1,
        Resource2,
        Resource3,
        Resource4,
        Resource5,
        Top,
    }

    //-----------------------------------------
    public virtual void OnEnable()
    {
        // Paired with the removal in OnDisable, so the tracker lists only enabled pieces.
        TypedObjectTracking<RocketPiece>.OnEnable(this);

        slotHost = GetComponent<ConnectionSlotHost>();

        var male = GetComponentInChildren<ConnectionSlotMale>();
        // Unity's boolean test skips pieces with no male or female slot among their children.
        if(male)
        {
            male.onConnection += OnConnectionMale;
        }

        var female = GetComponentInChildren<ConnectionSlotFemale>();
        if (female)
        {
            female.onDisconnection += OnDisconnectionFemale;
        }
    }

    //-----------------------------------------
    public void OnConnectionMale(ConnectionSlotFemale female)
    {
        // Assumes a female slot exists among the children; the female argument is not used.
        var slot = GetComponentInChildren<ConnectionSlotFemale>();

        slot.slotConnectFilter = ConnectionSlotFemale.SlotConnectFilter.Any;
    }

    //-----------------------------------------
    public void OnDisconnectionFemale()
    {
        var slot = GetComponentInChildren<ConnectionSlotFemale>();

        // The filter after a disconnect depends on the male side: Winch if the male is free, Any
        // if it is still attached.
        slot.slotConnectFilter = ConnectionSlotFemale.SlotConnectFilter.Winch;

        var male = GetComponentInChildren<ConnectionSlotMale>();
        if (male != null)
        {
            male.canPull = false;
            male.canPullBack = false;
            male.canConnect = true;

            var female2 = male.GetConnectedFemale();
            if (female2 != null)
            {
                slot.slotConnectFilter = ConnectionSlotFemale.SlotConnectFilter.Any;
            }
        }
    }

    //-----------------------------------------
    public virtual void OnDisable()
    {
        TypedObjectTracking<RocketPiece>.OnDisable(this);
    }

    //-----------------------------------------
    public virtual void OnTakeOff()
    {

    }

    //-----------------------------------------
    public ConnectionSlotHost GetSlotHost()
    {
        return slotHost;
    }
}

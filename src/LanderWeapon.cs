/*
 * Base weapon whose firing does nothing and which does not repeat; subclasses override Shoot and
 * DoesRepeat.
 */
using UnityEngine;

public class LanderWeapon : MonoBehaviour
{
    protected Transform parent;

    public virtual void SetParent(Transform _parent)
    {
        this.parent = _parent;
    }

    public virtual void Shoot()
    {
    }

    public virtual bool DoesRepeat()
    {
        return false;
    }
}

/*
 * Treats this object's children as mutually exclusive alternatives. On enable it activates one
 * randomly chosen child, deactivates the rest and passes the chosen child to onChange. GetActive
 * returns the first active child, or null.
 */
using UnityEngine;

//unity 2017.1 doesn't support UnityEvent serialized so callback implemented via code instead
public class RandomGroup : MonoBehaviour
{
    public delegate void OnChange( GameObject o );
    /// <summary>
    /// Starts as an empty lambda, so callers can invoke it without registering a handler.
    /// </summary>
    public OnChange onChange = (o) => { };

    public void OnEnable()
    {
        Shuffle();
    }

    public GameObject GetActive()
    {
        for (int i = 0; i < transform.childCount; i++)
        {
            Transform child = transform.GetChild(i);
            if (child.gameObject.activeSelf)
            {
                return child.gameObject;
            }
        }

        return null;
    }

    public void SetActive( int index)
    {
        for (int i = 0; i < transform.childCount; i++)
        {
            Transform child = transform.GetChild(i);
            bool val = i == index;
            child.gameObject.SetActive(val);
            if (val)
            {
                // Fires inside the loop, so children after the chosen one are still unchanged when
                // the callback runs.
                onChange( child.gameObject );
            }
        }
    }

    public void Shuffle()
    {
        int count = this.transform.childCount;
        // With no children, Range(0, 0) returns 0, SetActive's loop does nothing and onChange
        // never fires.
        int i = UnityEngine.Random.Range(0, count);
        SetActive(i);
    }

    public int GetCount()
    {
        return transform.childCount;
    }
}

/*
 * Subclass of BearOrder adding no behaviour beyond its distinct type.
 */
using UnityEngine;

public class BearOrderCollection : BearOrder
{

    public BearOrderCollection()
    {
    }
}

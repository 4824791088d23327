/*
 * Subclass of BearOrder adding no behaviour beyond its distinct type.
 */
using UnityEngine;

public class BearOrderTaxi : BearOrder
{
    public BearOrderTaxi()
    {
    }
}

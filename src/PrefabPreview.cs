/*
 * Holds a prefab reference and a private instance slot, with no methods.
 */
using UnityEngine;

public class PrefabPreview : MonoBehaviour
{
    public GameObject prefab;

    GameObject instance;
}

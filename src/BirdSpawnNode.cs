/*
 * Empty marker component that also runs in edit mode; it holds no data.
 */
using UnityEngine;

[ExecuteInEditMode]
[SelectionBase]
public class BirdSpawnNode : MonoBehaviour
{
    public BirdSpawnNode(){}
}

using UnityEngine;

//
// Adds a readonly attribute to a variable in the Inspector.
//

public class ReadOnlyAttribute : PropertyAttribute
{
}

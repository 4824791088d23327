/*
 * Logs each method in a delegate's invocation list as type, method name and owning object name.
 */
using System;
using System.Reflection;
using UnityEngine;

public static class DelegateHelper
{
    public static void LogMulticastDelegate<T>(T md)
    {
        if (md == null)
            return;

        // Arguments that are not delegates fail this cast and are ignored.
        MulticastDelegate multicast = md as MulticastDelegate;
        if (multicast == null)
            return;

        Delegate[] delegates = multicast.GetInvocationList();
        foreach (var deleg in delegates)
        {
            var target = deleg.Target;
            // Static methods have no target, so their declaring type names them instead.
            string typeName = target != null ? target.GetType().Name : deleg.Method.DeclaringType.Name;
            MethodInfo method = deleg.Method;
            MonoBehaviour targetScript = target as MonoBehaviour;
            // Targets that are not MonoBehaviours print "null" in this slot.
            string gameObjectName = targetScript != null ? targetScript.name : "null";
            Debug.LogFormat("> {0}.{1}() ({2})", typeName, method.Name, gameObjectName);
        }
    }
}

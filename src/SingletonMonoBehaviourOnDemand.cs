/*
 * Gives each subclass T a lazily created static instance. The first read of Instance finds an
 * existing T in the scene, or creates a GameObject named after T that carries it. It then invokes
 * a method named OnSingletonInit on that object through reflection, if T declares one.
 * ForceSetInstanceEarly lets a subclass register an object before that lookup happens.
 */
using System.Reflection;
using UnityEngine;

public class SingletonMonoBehaviourOnDemand<T> : MonoBehaviour where T : Component
{
    private static T instance;

    public static T Instance
    {
        get
        {
            // Unity's == also treats destroyed objects as null, so a destroyed instance is
            // recreated on the next read.
            if( instance == null)
            {
                instance = Initialize();
            }
            return instance;
        }
    }

    public static T Initialize()
    {
        string name = typeof(T).Name;

        GameObject go = null;
        
        T found = FindObjectOfType<T>();
        if (found == null)
        {
            go = new GameObject(name, typeof(T));
        }
        else
        {
            go = found.gameObject; 
        }

        T t = go.GetComponent<T>();
        if( t == null)
        {
            t = go.AddComponent<T>();
        }

        BindingFlags flags = BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance | BindingFlags.Static;
        System.Type type_t = typeof(T);
        MethodInfo method = type_t.GetMethod("OnSingletonInit", flags);
        if (method != null)
        {
            // Runs only through Initialize, not for an object registered with
            // ForceSetInstanceEarly.
            method.Invoke(t, null);
        }

        return t;
    }

    protected void ForceSetInstanceEarly( T obj)
    {
        instance = obj;
    }
}

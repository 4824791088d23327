/*
 * StateNode bundles a name, main and exit callbacks, and a loop enumerator. StateNodePool recycles
 * nodes on a shared stack. It clears every field when a node is returned and adds twenty fresh
 * nodes whenever Pop finds the stack empty.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class StateNode
{ 
    public string name;

    public MainFunction main;
    public ExitFunction exit;
    public IEnumerator loop;

    public delegate void MainFunction();

    public delegate void ExitFunction();
}

public static class StateNodePool
{
    public static Stack<StateNode> pool = new Stack<StateNode>();

	public static void Push( StateNode node)
    {
        // Clearing the fields keeps pooled nodes from holding delegates and enumerators alive.
        node.name = null;
        node.loop = null;
        node.main = null;
        node.exit = null;

        pool.Push(node);
    }

    public static StateNode Pop()
    {
        if (pool.Count <= 0)
        {
            for (int i = 0; i < 20; i++)
            {
                pool.Push(new StateNode());
            }
        }

        return pool.Pop();
    }
}

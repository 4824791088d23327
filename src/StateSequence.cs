/*
 * Runs an ordered list of pooled nodes one after another inside a coroutine. For each node the
 * main callback runs once, the loop enumerator is stepped until it ends, side actions are stopped
 * and the exit callback runs. Side actions started with StartAction run as their own coroutines,
 * tracked in the index-aligned lists actions and actionRoutines and pruned by Update once
 * finished. An abort condition is checked before main and around each loop step; when it holds,
 * the abort function is called and the run ends. Nodes are added first, then Run starts them, and
 * Clear stops everything and returns the nodes to the pool.
 */
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using UnityEngine;
using Debugger = System.Diagnostics.Debugger;

public class StateSequence : MonoBehaviour
{
	/// <summary>
	/// Guards Run against starting a second pass; it is reset when DoRun ends, stops, or Clear
	/// runs.
	/// </summary>
	bool running;
	/// <summary>
	/// Set by Cancel and read by DoRun at each node and each loop step; only Clear resets it, so a
	/// Run after Cancel stops at its first check.
	/// </summary>
	bool requestCancel;

	public List<StateNode> nodes = new List<StateNode>();

	public int NodeIndex;

	AbortCondition abortCondition;
	AbortFunction abortFunction;

	public object DebugInfo;

	public List<IEnumerator> pastActions = new List<IEnumerator>();
	public List<IEnumerator> actions = new List<IEnumerator>();
	public List<Coroutine> actionRoutines = new List<Coroutine>();
	/// <summary>
	/// Filled by RunAction when an action's enumerator runs out, and drained by Update.
	/// </summary>
	HashSet<IEnumerator> finishedActions = new HashSet<IEnumerator>();

	IEnumerator runEnumerator;

	public string DebugStatus = "<uninitialized>";

	// Use this for initialization
	void Start ()
	{
		OnScriptReload();
	}

	public void OnScriptReload()
	{
		Clear();
		RebuildDebugText();
	}

	public void OnDisable()
	{
		Clear();
	}

	/// <summary>
	/// Stops coroutines first, then calls the abort function if one was set, even when no abort
	/// happened, then returns the nodes to the pool.
	/// </summary>
	public void Clear()
	{
		for (int i = 0; i < actions.Count; i++)
		{
			var action = actions[i];
			// Relies on actionRoutines holding the coroutine for actions[i] at the same index.
			var actionRoutine = actionRoutines[i];

			pastActions.Add(action);
			StopCoroutine(actionRoutine);
		}

		if (runEnumerator != null)
		{
			StopCoroutine(runEnumerator);
		}

		DebugStatus = "<clear>";
		DebugInfo = null;

		if (abortFunction != null)
		{
			abortFunction();
		}

		running = false;
		requestCancel = false;

		for (int i = 0; i < nodes.Count; i++)
		{
			StateNodePool.Push(nodes[i]);
		}

		nodes.Clear();

		actions.Clear();
		actionRoutines.Clear();
		abortCondition = null;
		abortFunction = null;

		runEnumerator = null;
	}

	public void RebuildDebugText()
	{
	}

	public void Update()
	{
		int i = 0;
		while (i < actions.Count)
		{
			var action = actions[i];
			// Remove returns true for a finished action, so the set is drained as the lists are
			// pruned; i advances only when nothing was removed, because RemoveAt shifts the next
			// entry into slot i.
			var valid = !finishedActions.Remove(action);

			if (!valid)
			{
				actions.RemoveAt(i);
				actionRoutines.RemoveAt(i);
			}
			else
			{
				i++;
			}
		}
	}

	public delegate bool AbortCondition();
	public delegate void AbortFunction();

	public void SetAbort(AbortCondition condition, AbortFunction function = null)
	{
		abortCondition = condition;
		// A null function becomes an empty delegate, so a later abort call never sees null once
		// SetAbort has run.
		abortFunction = function ?? delegate {};
	}

	public void SetDebugInfo(object o)
	{
	}

	/// <summary>
	/// Returns the new node's index; with two nodes already added it returns 2.
	/// </summary>
	public int Add(string name, IEnumerator loop)
	{
		// Pooled nodes may hold values from an earlier use, so every field is overwritten here.
		var node = StateNodePool.Pop();
		node.name = name;
		node.loop = loop;
		node.main = null;
		node.exit = null;

		nodes.Add(node);

		return nodes.Count - 1;
	}

	public int AddDebug(string name, IEnumerator loop)
	{
		return 0;
	}

	public void Add(string name, StateNode.MainFunction main)
	{
		var node = StateNodePool.Pop();
		node.name = name;
		node.loop = null;
		node.main = main;
		node.exit = null;

		nodes.Add(node);
	}

	public void AddDebug(string name, StateNode.MainFunction main)
	{
	}

	public void Add(string name, StateNode.MainFunction main, StateNode.ExitFunction exit, IEnumerator loop)
	{
		var node = StateNodePool.Pop();

		node.name = name;
		node.main = main;
		node.exit = exit;
		node.loop = loop;

		nodes.Add(node);
	}

	public void AddDebug(string name, StateNode.MainFunction main, StateNode.ExitFunction exit, IEnumerator loop)
	{
	}

	public void AddBreakpoint()
	{
		var node = StateNodePool.Pop();

		node.name = "break";
		node.main = delegate {
			Debugger.Break();
		};

		nodes.Add(node);
	}

	public void Run()
	{
		if (running) return;

		running = true;

		runEnumerator = DoRun();
		// The enumerator is kept so Clear can stop this exact coroutine.
		StartCoroutine(runEnumerator);
	}

	public Coroutine StartAction(IEnumerator action)
	{
		actions.Add(action);

		// The wrapper records completion, and the handle is stored at the same index as the
		// action.
		var actionRoutine = StartCoroutine(RunAction(action));
		actionRoutines.Add(actionRoutine);

		return actionRoutine;
	}

	private IEnumerator RunAction(IEnumerator action)
	{
		while (action.MoveNext())
		{
			// Forwarding Current lets Unity honor yield instructions such as WaitForSeconds
			// returned by the action.
			yield return action.Current;
		}
		finishedActions.Add(action);
	}

	public void StopAction(IEnumerator action)
	{
		int actionIndex = actions.IndexOf(action);
		// An action that is not tracked, or has already been pruned, is ignored.
		if (actionIndex == -1)
		{
			return;
		}

		var actionRoutine = actionRoutines[actionIndex];
		StopCoroutine(actionRoutine);

		actions.RemoveAt(actionIndex);
		actionRoutines.RemoveAt(actionIndex);
	}

	public void StopAllActions()
	{
		for (int i = 0; i < actions.Count; i++)
		{
			var action = actions[i];
			var actionRoutine = actionRoutines[i];

			StopCoroutine(actionRoutine);
		}
		
		actions.Clear();
		actionRoutines.Clear();
	}

	public IEnumerator DoRun()
	{
		// Every run restarts at the first node.
		NodeIndex = 0;
		while (NodeIndex < nodes.Count)
		{
			if (requestCancel)
			{
				running = false;
				StopAllActions();
				yield break;
			}

			StateNode node = nodes[NodeIndex];
			var name = node.name;
			var main = node.main;
			var exit = node.exit;
			var loop = node.loop;


			DebugStatus = name;

			// Checked before main, so the main callback of the node where the abort happens never
			// runs.
			if (abortCondition != null && abortCondition())
			{
				if(abortFunction != null)
				{
					abortFunction();
				}
				running = false;
				StopAllActions();
				yield break;
			}

			if (main != null)
			{
				main();
			}

			if (loop != null)
			{
				while (true)
				{
					if (requestCancel)
					{
						running = false;
						StopAllActions();
						yield break;
					}

					if (abortCondition != null && abortCondition())
					{
						if(abortFunction != null)
						{
							abortFunction();
						}
						running = false;
						StopAllActions();
						yield break;
					}

					var isValid = loop.MoveNext();

					if (!isValid)
					{
						break;
					}

					// One loop step per yield, so the loop paces itself by what it yields.
					yield return loop.Current;

					// Checked again after resuming because the condition may have changed while
					// waiting.
					if (abortCondition != null && abortCondition())
					{
						if(abortFunction != null)
						{
							abortFunction();
						}
						running = false;
						StopAllActions();
						yield break;
					}
				}
			}
			else
			{
				if (abortCondition != null && abortCondition())
				{
					if(abortFunction != null)
					{
						abortFunction();
					}
					running = false;
					StopAllActions();
					yield break;
				}
			}

			// Actions started during this node end before its exit callback runs.
			StopAllActions();

			if (exit != null)
			{
				exit();
			}

			NodeIndex++;
			// Waits one frame between nodes, so three nodes with only a main callback take at
			// least three frames.
			yield return null;
		}

		running = false;
	}

	public bool IsRunning()
	{
		return running;
	}

	public void Cancel()
	{
		// Runs the current node's exit right away, while DoRun only sees the cancel at its next
		// resume; after a finished run NodeIndex equals nodes.Count and no exit runs.
		if(NodeIndex < nodes.Count)
		{
			var node = nodes[NodeIndex];
			var exit = node.exit;
			if(exit != null)
			{
				exit();
			}
		}
		requestCancel = true;
		StopAllActions();
	}

	public IEnumerator DoWaitSeconds(float time)
	{
		yield return new WaitForSeconds(time);
	}

	public IEnumerator DoWait(float time)
	{
		// Counts down by frame time: 0.05 with frames of 0.02 seconds goes 0.03, 0.01, -0.01,
		// giving three yields; zero or less yields none.
		while (time > 0)
		{
			time -= Time.deltaTime;

			yield return null;
		}
	}
}

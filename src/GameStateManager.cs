/*
 * Holds the current GameState and reports each change through EventManager's
 * EventGameStateChanged, which other managers subscribe to. After the first scene loads,
 * GameStateStartup reads the singleton. When the singleton is enabled, DoInitialize waits a few
 * frames, sets the day skybox and moves to FirstTimeStartup. Static console commands, bound to
 * keys, force a state directly or change Unity's physics time step.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;


public class GameStateManager : SingletonMonoBehaviourOnDemand<GameStateManager>
{
	public GameState	gameState		= GameState.None;


	/// <summary>
	/// AfterSceneLoad runs this once after the first scene has loaded; the local is unused, and the
	/// call is made only to read Instance.
	/// </summary>
	[RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.AfterSceneLoad)]
	public static void			GameStateStartup()
	{
		GameStateManager	gameStateManager	= GameStateManager.Instance;
	}


	// Use this for initialization
	void Start()
	{
	}


	public void	OnEnable()
	{
		StartCoroutine(DoInitialize());
	}


	IEnumerator DoInitialize()
	{
		{
			// Five yielded nulls put the first transition five frames later, so components that
			// subscribe to EventGameStateChanged in their own OnEnable are likely already
			// listening.
			yield return null;
			yield return null;
			yield return null;
			yield return null;
			yield return null;
		}

		// Only has an effect when the state is not already None, as on a re-enable, so
		// FirstTimeStartup is always a fresh transition.
		ChangeGameState(GameState.None);

		{
			if (SkyboxManager.Instance != null)
			{
				SkyboxManager.Instance.ConfigureSceneWithSetting(SkyboxSettingNames.Day, false);
			}
		}

		ChangeGameState(GameState.FirstTimeStartup);
	}



	public void	ChangeGameState(GameState newState)
	{
		// Setting the current state again is ignored: nothing is logged and no event fires.
		if (newState == this.gameState)
		{
			return;
		}

		Debug.LogFormat("GameStateManager: change state: '{0}' -> '{1}'", this.gameState.ToString(), newState.ToString());

		GameState	oldState	= this.gameState;
		this.gameState = newState;

		if (EventManager.Instance.EventGameStateChanged != null)
		{
			EventManager.Instance.EventGameStateChanged(oldState, newState);
		}
	}


	[ConsoleCommand("state.title", "Keypad1")]
	public static void	ConsoleGameStateTitle()
	{
		// Passing through None first makes Title a real transition, with its event, even when the
		// state is already Title.
		GameStateManager.Instance.ChangeGameState(GameState.None);
		GameStateManager.Instance.ChangeGameState(GameState.Title);
	}


	[ConsoleCommandAttributeFinalBuild("state.game", "F5")]
	public static void	ConsoleGameStateGameFinal()
	{
		GameStateManager.Instance.ChangeGameState(GameState.None);
		GameStateManager.Instance.ChangeGameState(GameState.Title);
	}


	[ConsoleCommand("state.game", "Keypad2")]
	public static void	ConsoleGameStateGame()
	{
		GameStateManager.Instance.ChangeGameState(GameState.Game);
	}


	[ConsoleCommand("state.performancetest", "KeypadPlus")]
	public static void	ConsoleGameStatePerformanceTest()
	{
		GameStateManager.Instance.ChangeGameState(GameState.PerformanceTest);
	}


	[ConsoleCommandAttributeFinalBuild("state.performancetest", "KeypadPlus")]
	public static void	ConsoleGameStatePerformanceTestFinal()
	{
		GameStateManager.Instance.ChangeGameState(GameState.PerformanceTest);
	}


	[ConsoleCommand("state.tutorial", "F6")]
	public static void	ConsoleGameStateTutorial()
	{
		GameStateManager.Instance.ChangeGameState(GameState.Tutorial);
	}


	[ConsoleCommandAttributeFinalBuild("state.tutorial", "F6")]
	public static void	ConsoleGameStateTutorialFinal()
	{
		GameStateManager.Instance.ChangeGameState(GameState.Tutorial);
	}

	[ConsoleCommand("timestep.best", "PageUp")]
	[ConsoleCommandAttributeFinalBuild("timestep.best", "PageUp")]
	public static void ConsoleTimeStepBest()
	{
		Time.fixedDeltaTime = 0.0111f;
		Time.maximumDeltaTime = 0.0111f;
	}

	[ConsoleCommand("timestep.safe", "PageDown")]
	[ConsoleCommandAttributeFinalBuild("timestep.safe", "PageDown")]
	public static void ConsoleTimeStepSafe()
	{
		// 0.0222 s is about 45 fixed steps a second, and the 0.04444 s cap allows roughly two
		// fixed steps in one slow frame, where the 0.0111 s pair above allows about one.
		Time.fixedDeltaTime = 0.0222f;
		Time.maximumDeltaTime = 0.04444f;
	}

	[ConsoleCommand("state.finish", "Keypad3")]
	public static void	ConsoleGameStateFinish()
	{
		GameStateManager.Instance.ChangeGameState(GameState.Finish);
	}


	[ConsoleCommand("state.attract", "Keypad0")]
	[ConsoleCommandAttributeFinalBuild("state.attract", "F1")]
	public static void	ConsoleGameStateAttract()
	{
		GameStateManager.Instance.ChangeGameState(GameState.Attract);
	}
}

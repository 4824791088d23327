/*
 * Tracks one timed round: its start and end times, the order counters, money and the low-time
 * alarm sound. It listens for state changes, resetting everything on entering Game or GameHard and
 * playing the game-over sound on leaving them. Update polls the remaining time, switches
 * GameStateManager to Finish when it runs out, and fades the alarm in while under ten seconds.
 * Time extensions and money changes are broadcast through EventManager, and the string methods
 * fill fixed templates with the remaining time.
 */
using System;
using System.Collections.Generic;
using UnityEngine;


public class GameStatusManager : SingletonMonoBehaviourOnDemand<GameStatusManager>
{
	public int					money;

	public float				RoundStarted;
	public float				RoundEnds;

	public int					OrdersNeededThisRound;
	public int					OrdersCompleted;
	public int					OrdersMissed;
	public int					Refuels;
	public int					Deaths;
	public List<RocketOrder>	orders	= new List<RocketOrder>();

	private AudioSource			audioTimerLow;

	private string				TimeRemainingStringFormatMMSS	= string.Copy("MM:SS");
	private string				TimeRemainingStringFormatSSMS	= string.Copy("SS:MS");
	private string				TimeRemainingStringFormatSS	= string.Copy("SS");
	private string				TimeRemainingStringFormatMS	= string.Copy("MS");


	[ConsoleCommand("status.time10000")]
	public static void	ConsoleDebugTime10000()
	{
		GameStatusManager.Instance.DebugSetRemainingTime(10000);
	}


	[ConsoleCommand("status.time15")]
	public static void	ConsoleDebugTime15s()
	{
		GameStatusManager.Instance.DebugSetRemainingTime(15);
	}


	[ConsoleCommand("status.time1")]
	public static void	ConsoleDebugTime1s()
	{
		GameStatusManager.Instance.DebugSetRemainingTime(1);
	}


	// Use this for initialization
	void Start()
	{
	}


	public void	OnEnable()
	{
		// The alarm source is created here at zero volume; OnGameStart restarts it and Update sets
		// its volume every frame.
		this.audioTimerLow = AudioManager.PlayEvent("game_timer_low_alert", Vector3.zero);
		this.audioTimerLow.volume = 0;

		EventManager.Instance.EventGameStateChanged += OnGameStateChanged;
	}


	public void OnGameStateChanged(GameState oldState, GameState newState)
	{
		// Leaving and entering are checked separately, so a move between Game and GameHard ends
		// one round and starts a new one.
		if (oldState == GameState.Game | oldState == GameState.GameHard)
		{
			OnGameEnd();
		}

		if (newState == GameState.Game | newState == GameState.GameHard)
		{
			OnGameStart();
		}
	}


	public void OnGameStart()
	{
		this.RoundStarted = Time.time;
		// For example, starting at Time.time 30 with RoundTimeSeconds 180, the round ends at 210.
		this.RoundEnds = this.RoundStarted + GameSettings.Instance.RoundTimeSeconds;
		this.OrdersNeededThisRound = 5;

		this.OrdersCompleted = 0;
		this.OrdersMissed = 0;
		this.Refuels = -1;// starts at [-1], when the round starts we get "free" initial refuel
		this.Deaths = -1;// starts at [-1], when the round starts we get "free" initial life - death doesn't count the first time

		this.money = GameSettings.Instance.GameMoneyInitial;

		this.audioTimerLow.volume = 0;
		this.audioTimerLow.Play();
	}


	public void OnGameEnd()
	{
		if (this.audioTimerLow != null)
		{
			this.audioTimerLow.volume = 0;
		}

		AudioManager.PlayEvent("game_over");
	}


	// Update is called once per frame
	public void Update()
	{
		float	timeRemaining	= this.GetRemainingTime();

		if (GameStateManager.Instance.gameState == GameState.Game | GameStateManager.Instance.gameState == GameState.GameHard)
		{
			// Running out of time ends the round only in a playing state; in other states the
			// remaining time simply keeps going negative.
			if (timeRemaining <= 0)
			{
				GameStateManager.Instance.ChangeGameState(GameState.Finish);
			}
		}


		// update timer audio state
		float	timerBlinking		= Mathf.Pow(Mathf.Sin(Time.time * 4.0f), 8.0f);
		float	basevolume			= timerBlinking;
		if (timeRemaining <= 0)
		{
			// force silence once the game is over
			basevolume = 0;
		}
		// The pulse is sin(4t) to the eighth power, between 0 and 1; MoveTowards steps at most 10
		// × deltaTime toward it, or toward 0 above ten seconds, and the result is scaled by 0.25.
		// With 5 s left, volume 0, pulse 1 and deltaTime 0.02, this gives 0.2 × 0.25 = 0.05.
		this.audioTimerLow.volume = Mathf.MoveTowards(this.audioTimerLow.volume, (timeRemaining < 10.0f) ? basevolume : 0, 10.0f * Time.deltaTime) * 0.25f;
	}


	public void	DebugSetRemainingTime(float value)
	{
		// Moves only the end time; RoundStarted is unchanged, so GetTimeSoFar is unaffected.
		this.RoundEnds = (Time.time + value);
	}

	public float	GetRemainingTime() { float timeRemaining = (this.RoundEnds - Time.time); return timeRemaining; }
	public float	GetTimeSoFar() { float timeSoFar = Time.time - RoundStarted; return timeSoFar; }

	public void		ExtendGametime(float deltaSecs)
	{
		// A negative deltaSecs shortens the round; subscribers get the new end time and the
		// change.
		this.RoundEnds += deltaSecs;

		if (EventManager.Instance.EventTimeExtended != null)
		{
			EventManager.Instance.EventTimeExtended(this.RoundEnds, deltaSecs);
		}
	}

	public void		AddMoney(int deltaMoney)
	{
		int		oldValue	= this.money;
		// Subscribers receive the new total first and the old one second.
		this.money += deltaMoney;

		if (EventManager.Instance.EventMoneyChanged != null)
		{
			EventManager.Instance.EventMoneyChanged(this.money, oldValue);
		}
	}

	public string TimeRemainingStringMMSS()
	{
		float timeRemaining = this.GetRemainingTime();

		TimeSpan time = TimeSpan.FromSeconds(timeRemaining);

		// Indices 0–1 take the minute digits and 3–4 the seconds, while index 2 keeps the ':' from
		// the template; for 75 s remaining, Minutes is 1 and Seconds is 15.
		TimeRemainingStringFormatMMSS.ReplaceAtRaw(0, time.Minutes.CharAtPlace(1));
		TimeRemainingStringFormatMMSS.ReplaceAtRaw(1, time.Minutes.CharAtPlace(0));

		TimeRemainingStringFormatMMSS.ReplaceAtRaw(3, time.Seconds.CharAtPlace(1));
		TimeRemainingStringFormatMMSS.ReplaceAtRaw(4, time.Seconds.CharAtPlace(0));

		return TimeRemainingStringFormatMMSS;
	}

	public string TimeRemainingStringSS()
	{
		float timeRemaining = this.GetRemainingTime();

		TimeSpan time = TimeSpan.FromSeconds(timeRemaining);

		TimeRemainingStringFormatSS.ReplaceAtRaw(0, time.Seconds.CharAtPlace(1));
		TimeRemainingStringFormatSS.ReplaceAtRaw(1, time.Seconds.CharAtPlace(0));

		return TimeRemainingStringFormatSS;
	}

	public string TimeRemainingStringMS()
	{
		float timeRemaining = this.GetRemainingTime();

		TimeSpan time = TimeSpan.FromSeconds(timeRemaining);

		TimeRemainingStringFormatMS.ReplaceAtRaw(0, time.Milliseconds.CharAtPlace(2));
		TimeRemainingStringFormatMS.ReplaceAtRaw(1, time.Milliseconds.CharAtPlace(1));

		return TimeRemainingStringFormatMS;
	}

	public string TimeRemainingStringSSMS()
	{
		float timeRemaining = this.GetRemainingTime();

		TimeSpan time = TimeSpan.FromSeconds(timeRemaining);

		TimeRemainingStringFormatSSMS.ReplaceAtRaw(0, time.Seconds.CharAtPlace(1));
		TimeRemainingStringFormatSSMS.ReplaceAtRaw(1, time.Seconds.CharAtPlace(0));

		TimeRemainingStringFormatSSMS.ReplaceAtRaw(3, time.Milliseconds.CharAtPlace(2));
		TimeRemainingStringFormatSSMS.ReplaceAtRaw(4, time.Milliseconds.CharAtPlace(1));

		return TimeRemainingStringFormatSSMS;
	}
}

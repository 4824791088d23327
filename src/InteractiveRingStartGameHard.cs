/*
 * A start ring that launches hard mode. When a lander enters it, the ring plays start audio and
 * switches the game state to GameHard. Whenever the state becomes Title or FirstTimeStartup, the
 * ring shows either its usable look or a locked look with unlock instructions, depending on
 * whether a PlayerPrefs key exists.
 */
using System;
using DG.Tweening;
using TMPro;
using UnityEngine;

public class InteractiveRingStartGameHard: InteractiveRing
{
	protected override void OnEnable()
	{
		base.OnEnable();
		// Paired with the removal in OnDisable, so a disabled ring leaves no handler on its event.
		EventLanderEntered += OnStartGameHard;
	}

	public override void OnGameStateChange(GameState oldState, GameState newState)
	{
		base.OnGameStateChange(oldState, newState);
		// Unlock is rechecked on each entry to a title state, so a key written during play takes
		// effect the next time the title is reached.
		if (newState == GameState.Title || newState == GameState.FirstTimeStartup)
			CheckUnlock();
	}

	private void CheckUnlock()
	{
		Transform label = transform.Find("Label");
		Transform labelNotUnlocked = transform.Find("LabelNotUnlocked");
		Transform enabledMesh = ScaleNode.transform.Find("RingMeshEnabled");
		Transform disabledMesh = ScaleNode.transform.Find("RingMeshDisabled");
		TMP_Text howToUnlockLabel = HowToUnlockInstructionsLabel.GetComponent<TMP_Text>();
		// The localized template gets the money amount needed to unlock hard mode as its single
		// format argument.
		howToUnlockLabel.SetText(String.Format(LOC.Get("TAXI/HOWTOUNLOCK_HARDMODE"), GameSettings.Instance.GameMoneyRequiredToUnlockHardMode));

		// Only the key's presence counts; its stored value is never read.
		bool unlocked = PlayerPrefs.HasKey("HardModeUnlocked");
		if (unlocked)
		{
			label.gameObject.SetActive(true);
			labelNotUnlocked.gameObject.SetActive(false);
			enabledMesh.gameObject.SetActive(true);
			disabledMesh.gameObject.SetActive(false);
			this.Enabled = true;
			this.ShowHowToUnlock = false;
		}
		else
		{
			label.gameObject.SetActive(false);
			labelNotUnlocked.gameObject.SetActive(true);
			enabledMesh.gameObject.SetActive(false);
			disabledMesh.gameObject.SetActive(true);
			this.Enabled = false;
			this.ShowHowToUnlock = true;
		}
	}

	protected override void OnDisable()
	{
		EventLanderEntered -= OnStartGameHard;
		base.OnDisable();
	}

	public void OnStartGameHard(Lander lander, InteractiveRing ring)
	{
		AudioManager.PlayEvent("game_start", ring.transform.position);

		// The voice cue plays 0.3 s after the start sound.
		DOVirtual.DelayedCall(0.3f, delegate {
			AudioManager.PlayEvent("play_ring_lets_go", transform.position);	
		});
		
		// The state change happens at once; the 0.3 s delayed voice line plays after it has
		// already switched.
		GameStateManager.Instance.ChangeGameState( GameState.GameHard );
	}
}

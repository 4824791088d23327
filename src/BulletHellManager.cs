/*
 * Handles game state changes for bullet hell mode. Entering it spawns the boss, zeroes money,
 * shrinks and sinks the taxi stop joint, points the leaderboard at a name built from the settings
 * hash and switches the skybox to night. Leaving it restores the joint to its recorded pose and
 * records the round end time.
 */
using UnityEngine;
using DG.Tweening;

public class BulletHellManager : MonoBehaviour
{
	public Transform TaxiStopJoint;
	private Vector3 TaxiStopStartPosition;
	private Vector3 TaxiStopStartScale;

	private Coroutine MoneyRoutine;

	void OnEnable()
	{
		SingletonMonoBehaviourOnDemand<EventManager>.Instance.EventGameStateChanged += OnGameStateChanged;		
	}

	void OnDisable()
	{
		SingletonMonoBehaviourOnDemand<EventManager>.Instance.EventGameStateChanged -= OnGameStateChanged;		
	}

	void OnGameStateChanged(GameState oldState, GameState newState)
	{
		if (newState == GameState.BulletHell) 
		{
			StartBulletHellMode();

			// These are set only here, and the exit branch tweens the joint back to them.
			TaxiStopStartPosition = TaxiStopJoint.position;
			TaxiStopStartScale = TaxiStopJoint.localScale;
			TaxiStopJoint.DOScale(0.01f, 1f).SetEase(Ease.InBack);
			// Sinks the joint to local Y -100 over one second and deactivates it when the tween
			// completes. The exit branch reactivates it before tweening it back.
			TaxiStopJoint.DOLocalMoveY(-100, 1f).SetEase(Ease.InBack).OnComplete(delegate
			{
				TaxiStopJoint.gameObject.SetActive(false);
			});

			GameStatusManager statusManager = SingletonMonoBehaviourOnDemand<GameStatusManager>.Instance;
			statusManager.money = 0;

			LeaderboardManager lbmanager = GameObject.FindObjectOfType<LeaderboardManager>();
			if (lbmanager != null)
			{
				// Because the name includes the settings hash, runs under different settings go to
				// separate boards.
				lbmanager.LeaderBoardApiName = "bullethell_" + SingletonMonoBehaviourOnDemand<GameSettings>.Instance.SettingsHash;
			}

			if (SkyboxManager.Instance != null)
			{
				SkyboxManager.Instance.ConfigureSceneWithSetting(SkyboxSettingNames.Night, true);
			}
        }

		if (oldState == GameState.BulletHell)
		{
			Debug.Log("ending bullet hell mode");
			TaxiStopJoint.gameObject.SetActive(true);
			TaxiStopJoint.DOScale(TaxiStopStartScale, 1f).SetEase(Ease.OutBack);
			TaxiStopJoint.DOMove(TaxiStopStartPosition, 1f).SetEase(Ease.OutBack);

			if (MoneyRoutine != null)
			{
				StopCoroutine(MoneyRoutine);
			}

			GameStatusManager statusManager = SingletonMonoBehaviourOnDemand<GameStatusManager>.Instance;
			statusManager.RoundEnds = Time.time;
		}
	}

	void StartBulletHellMode()
	{
		// The boss spawns at a fixed world position and yaw. If the spawn returns null, the method
		// logs and returns before RoundStarted and money are set.
		GameObject bosstank =
			PrefabManager.Instantiate(PrefabNames.BanditBulletHellBoss,
									  new Vector3(19.05f, 26.32f, 71.54f),
									  Quaternion.Euler(0, 196.46f, 0), null);

		if (bosstank == null)
		{
			Debug.LogError("Couldn't find bullet hell boss prefab :(");
			return;
		}

		// The boss starts at quarter scale and pops to full size in 0.25 seconds with an
		// overshoot.
		bosstank.transform.localScale = Vector3.one * 0.25f;
		bosstank.transform.DOScale(1f, 0.25f).SetEase(Ease.OutBack);

		GameStatusManager statusManager = SingletonMonoBehaviourOnDemand<GameStatusManager>.Instance;
		statusManager.RoundStarted = Time.time;
		statusManager.money = 0;
	}
}

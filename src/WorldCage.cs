/*
 * Shows at most one of three cage objects to match the game state. The title cage covers
 * Title/FirstTimeStartup, the game cage Game/GameHard and the bullet-hell cage BulletHell. All
 * cages are hidden on enable and disable, and each state change hides them all before activating
 * the one for the new state. Any cage may be left unassigned, in which case its null checks skip
 * it.
 */
using UnityEngine;

public class WorldCage : MonoBehaviour
{
    public GameObject cageTitle;
    public GameObject cageGame;
    public GameObject cageBulletHell;

    public void OnEnable()
    {
        // Until the first state-change event after enabling, no cage is shown, even if a state is
        // already active.
        EventManager.Instance.EventGameStateChanged += OnGameStateChange;
        
        if (cageTitle != null)
        {
            cageTitle.SetActive(false);
        }
        if (cageGame != null)
        {
            cageGame.SetActive(false);
        }
        if (cageBulletHell != null)
        {
            cageBulletHell.SetActive(false);
        }
    }

    public void OnDisable()
    {
        EventManager.Instance.EventGameStateChanged -= OnGameStateChange;
        
        if (cageTitle != null)
        {
            cageTitle.SetActive(false);
        }
        if (cageGame != null)
        {
            cageGame.SetActive(false);
        }
        if (cageBulletHell != null)
        {
            cageBulletHell.SetActive(false);
        }
    }

    void OnGameStateChange(GameState oldState, GameState newState)
    {
        // Hiding everything first means states with no matching cage show none.
        if (cageTitle != null)
        {
            cageTitle.SetActive(false);
        }
        if (cageGame != null)
        {
            cageGame.SetActive(false);
        }
        if (cageBulletHell != null)
        {
            cageBulletHell.SetActive(false);
        }

        // Might be excessively brute force, since we only need to do this first iteration
        if (cageGame != null)
        {
            if (oldState == GameState.Game || oldState == GameState.GameHard)
            {
                cageGame.SetActive(false);
            }
        }
        if (cageTitle != null)
        {
            if (oldState == GameState.Title || oldState == GameState.FirstTimeStartup)
            {
                cageTitle.SetActive(false);
            }
        }
        if (cageBulletHell != null)
        {
            if (oldState == GameState.BulletHell)
            {
                cageBulletHell.SetActive(false);
            }
        }

        if (cageGame != null)
        {
            // From Title to Game, all three cages are hidden and then only the game cage is
            // activated; from GameHard to BulletHell, only the bullet-hell cage ends up active.
            if (newState == GameState.Game || newState == GameState.GameHard)
            {
                cageGame.SetActive(true);
            }
        }
        if (cageTitle != null)
        {
            if (newState == GameState.Title || newState == GameState.FirstTimeStartup)
            {
                cageTitle.SetActive(true);
            }
        }
        if (cageBulletHell != null)
        {
            if (newState == GameState.BulletHell)
            {
                cageBulletHell.SetActive(true);
            }
        }
    }
}

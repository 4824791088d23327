/*
 * Plays a wind loop with a drifting volume, and, when the music option is on, a track chosen by
 * game state. The music coroutine learns about state and frenzy changes only through event
 * handlers that write its captured locals. Each pass of its outer loop snapshots the state and
 * plays that state's music. It then waits until the state differs from the snapshot, and stops and
 * destroys the source before choosing again.
 */
using System.Collections;
using UnityEngine;

public class AmbientSounds : MonoBehaviour
{
    public void OnEnable()
    {
        StartCoroutine(DoHandleWind());

        if (SingletonMonoBehaviourOnDemand<GameSettings>.Instance.GameOptionEnableMusic)
        {
            StartCoroutine(DoHandleMusic());
        }
    }

    IEnumerator DoHandleWind()
    {
        AudioSource audioWind = AudioManager.PlayEvent("amb_wind", Vector3.zero);

        while(true)
        {
            // The product of two slow waves is clamped at zero, so the wind is silent for
            // stretches and never exceeds 0.03 volume.
            audioWind.volume = Mathf.Clamp01(Mathf.Sin(Time.time * 0.1f) * Mathf.Cos(Time.time * 0.6f)) * 0.03f;

            yield return null;
        }
    }

    IEnumerator DoHandleMusic()
    {
        GameState newGameState = GameState.None;
        bool isFrenzy = false;

        // These handlers run when the events fire. The loop below sees the new values the next
        // time it resumes.
        SingletonMonoBehaviourOnDemand<EventManager>.Instance.EventGameStateChanged += delegate (GameState oldState, GameState newState)
        {
            newGameState = newState;
        };

        SingletonMonoBehaviourOnDemand<EventManager>.Instance.EventLanderFrenzyStart += delegate (Lander lander)
        {
            isFrenzy = true;
        };

        SingletonMonoBehaviourOnDemand<EventManager>.Instance.EventLanderFrenzyEnd += delegate (Lander lander)
        {
            isFrenzy = false;
        };

        GameState currState = GameState.None;

        while (true)
        {
            // This is the state this pass plays for, and every inner wait ends when newGameState
            // moves away from it. States with no branch fall through and are checked again next
            // frame.
            currState = newGameState;

            if (newGameState == GameState.FirstTimeStartup || newGameState == GameState.Title)
            {
                AudioSource bgm = AudioManager.PlayEvent("music_lobby");
                bgm.priority = AudioManager.MusicPriorityOverride;

                while(newGameState == currState)
                {
                    yield return null;
                }

                bgm.Stop();
                Destroy(bgm.gameObject);
            }
            else if (newGameState == GameState.Game || newGameState == GameState.GameHard)
            {
                AudioSource bgm = null;

                // Pick a random song: either a single loop, or intro -> loop
                if(Random.Range(0, 2) == 0)
                {
                    bgm = AudioManager.PlayEvent("music_uke");
                    bgm.priority = AudioManager.MusicPriorityOverride;
                }
                // Play intro, then switch to loop
                else
                { 
                    AudioSource bgmIntro = AudioManager.PlayEvent("music_main_intro");

                    // Only the intro's end is checked here, not the state. If the state changes
                    // during the intro, the loop track still starts and is stopped at once by the
                    // check below.
                    while (bgmIntro != null && bgmIntro.isPlaying)
                    {
                        yield return null;
                    }

                    bgm = AudioManager.PlayEvent("music_main_loop");
                    bgm.priority = AudioManager.MusicPriorityOverride;
                }

                while (newGameState == currState)
                {
                    // While Frenzying, be silent
                    if (isFrenzy)
                    {
                        bgm.Pause();

                        while (isFrenzy)
                        {
                            yield return null;
                        }

                        bgm.Play();
                    }

                    yield return null;
                }

                bgm.Stop();
                Destroy(bgm.gameObject);
            }
            else if (newGameState == GameState.BulletHell)
            {
                AudioSource bgm = null;
                AudioSource bgmIntro = AudioManager.PlayEvent("boss_music_loop");

                // This wait also ends on a state change. The follow-up track is then skipped,
                // which is why bgm is null-checked from here on.
                while (bgmIntro != null && bgmIntro.isPlaying && newGameState == currState)
                {
                    yield return null;
                }

                if (bgmIntro != null)
                {
                    bgmIntro.Stop();
                }

                if(newGameState == currState)
                {
                    bgm = AudioManager.PlayEvent("starbear_revenge");
                    bgm.priority = AudioManager.MusicPriorityOverride;
                }

                while(newGameState == currState)
                {         
                    if(isFrenzy)
                    {
                        if(bgm != null)
                        {
                            bgm.Pause();    
                        }

                        while(isFrenzy)
                        {
                            yield return null;
                        }

                        if(bgm != null)
                        {
                            bgm.Play();
                        }
                    }

                    yield return null;
                }

                if(bgm != null)
                {
                    bgm.Stop();
                }

                if(bgm != null)
                {
                    Destroy(bgm.gameObject);
                }
            }
            else if(newGameState == GameState.Finish)
            {
                // A state change during this second is not seen until the track has started, and
                // the track is then stopped immediately.
                yield return new WaitForSeconds(1.0f);

                AudioSource bgm = AudioManager.PlayEvent("music_leaderboard");
                if (bgm != null)
                {
                    bgm.priority = AudioManager.MusicPriorityOverride;
                }

                while (newGameState == currState)
                {
                    yield return null;
                }

                if (bgm != null)
                {
                    bgm.Stop();
                    Destroy(bgm.gameObject);
                }
                else
                {
                    Debug.LogWarning("No music_leaderboard?");
                }
            }

            // Without this yield, a state with no branch would loop forever inside a single frame.
            yield return null;
        }
    }
}

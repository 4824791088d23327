/*
 * A carrier that spins its children about its local Y axis and, once asked, destroys itself when
 * it has no children left. The dropper starts both loops as coroutines. The watch loop ends
 * without destroying anything as soon as the state is neither Game nor GameHard.
 */
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;

[SelectionBase]
public class BanditMineRotator : MonoBehaviour
{
    public BanditMineRotator()
    {
    }

    public void StartListenDeath()
    {
        StartCoroutine(DoListenDeath());
    }

    IEnumerator DoListenDeath()
    {
        while (true)
        {
            if (GameStateManager.Instance.gameState != GameState.Game &&
                GameStateManager.Instance.gameState != GameState.GameHard)
            {
                break;
            }

            // Mines destroy themselves, so an empty carrier means all of its mines are gone.
            if (transform.childCount <= 0)
            {
                GameObject.Destroy(gameObject);
                break;
            }

            yield return null;
        }
    }

    public void StartRotation()
    {
        StartCoroutine(DoRotation());
    }

    IEnumerator DoRotation()
    {
        yield return null;

        while (true)
        {
            // 0.2 turns per second is 72 degrees per second, one full turn every 5 s, whatever the
            // frame rate.
            transform.Rotate(0, 0.2f * Time.deltaTime * 360, 0, Space.Self);
            yield return null;
        }
    }
}

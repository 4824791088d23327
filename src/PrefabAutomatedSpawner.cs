/*
 * On enable, waits five seconds and then instantiates each prefab in array order as a child of
 * this object, one per second. A second coroutine checks touches every frame and, while exactly
 * three are held, logs and reads GameSettings' round time.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class PrefabAutomatedSpawner : MonoBehaviour
{
    public GameObject[] prefabs;

    public void OnEnable()
    {
        StartCoroutine(DoSpawning());
        StartCoroutine(DoGameSettingsTest());
    }

    IEnumerator DoGameSettingsTest()
    {
        while (true)
        {
            yield return null;
            // The count must be exactly three. Because this is checked every frame, holding the
            // touches logs once per frame.
            if (Input.touchCount != 3)
            {
                continue;
            }

            Debug.LogFormat("GAME SETTINGS TOUCH");
            int sec = GameSettings.Instance.RoundTimeSeconds;
        }
    }

    IEnumerator DoSpawning()
    {
        float delay = 5.0f;
        float interval = 1.0f;

        yield return new WaitForSeconds(delay);

        Debug.LogFormat("PrefabAutomatedSpawner: starting {0} prefabs...", prefabs.Length );

        for (int i = 0; i < prefabs.Length;  i++)
        {
            Debug.LogFormat("PrefabAutomatedSpawner: > spawning '{0}'", prefabs[i].name);
            GameObject prefab = prefabs[i];
            // Instances are parented to this transform.
            GameObject instance = GameObject.Instantiate(prefab, this.transform);
            yield return new WaitForSeconds(interval);
        }
    }
}

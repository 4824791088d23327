/*
 * Each frame adds ExplosionSpeed times the frame time to the material's _Position, starting from
 * 0; once it reaches 1 the object is destroyed, so a speed of 2 takes half a second.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class LightBender : MonoBehaviour
{
    public float ExplosionSpeed = 1.0f;

    IEnumerator Start()
    {
        var renderer = GetComponent<Renderer>();
        var material = renderer.material;

        float position = 0.0f;

        while (position < 1.0f)
        {
            yield return null;

            position += Time.deltaTime * ExplosionSpeed;
            material.SetFloat("_Position", position);
        }

        Destroy(gameObject);
    }
}

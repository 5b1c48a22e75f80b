/*
 * Jitters the object by up to 0.1 units on each axis every frame for the given seconds, then puts
 * it back where it stood before the first of any overlapping shakes.
 */
using System.Collections;
using UnityEngine;

public class CameraShake : MonoBehaviour
{
    private const float Strength = 0.1f;

    private Vector3 restPosition;
    private bool shaking;

    public void StartShake(float duration)
    {
        // A shake started during another one replaces it and keeps its rest position.
        StopAllCoroutines();
        if (!shaking)
        {
            restPosition = transform.position;
        }
        shaking = true;
        StartCoroutine(Shake(duration));
    }

    private IEnumerator Shake(float duration)
    {
        // With a duration of 0 the loop is skipped and the position is restored at once.
        for (float time = 0f; time < duration; time += Time.deltaTime)
        {
            transform.position = restPosition + new Vector3(Random.Range(-Strength, Strength), Random.Range(-Strength, Strength), Random.Range(-Strength, Strength));
            yield return null;
        }
        transform.position = restPosition;
        shaking = false;
    }
}

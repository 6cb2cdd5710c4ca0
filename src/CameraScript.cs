/*
 * Shakes the camera by moving it each frame to a random point near the position it held at Start,
 * for shakeDuration seconds, then puts it back there.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class CameraScript : MonoBehaviour
{
    private Vector3 originalPosition;
    public float shakeDuration = 0.125f;

    void Start()
    {
        originalPosition = transform.position;
    }

    public void Shake(float shakeMagnitude)
    {
        StartCoroutine(ShakeCoroutine(shakeMagnitude));
    }

    private IEnumerator ShakeCoroutine(float shakeMagnitude)
    {
        float elapsed = 0.0f;

        // At 60 frames per second the default 0.125 s gives about eight random positions, each
        // within shakeMagnitude units of the start point.
        while (elapsed < shakeDuration)
        {
            // Unity random thing
            Vector3 shakenPosition = originalPosition + Random.insideUnitSphere * shakeMagnitude;

            // positional offset of camera
            transform.position = shakenPosition;

            // increment elapsed value based on time
            elapsed += Time.deltaTime;

            yield return null;
        }

        transform.position = originalPosition;
    }
}

/*
 * A static Instance is set in Awake, so the object that woke last is the one reached. Shake does
 * nothing while PauseMenuManager.isScreenShake is off. The coroutine jitters localPosition within
 * ±magnitude on unscaled time, so it also runs with a zero timeScale, then snaps back to zero.
 */
using System.Collections;
using UnityEngine;
public class CameraShake : MonoBehaviour
{
    public static CameraShake Instance;
    void Awake()
    {
        Instance = this;
    }
    public void Shake(float duration = 0.1f, float magnitude = 0.1f)
    {
        if (!PauseMenuManager.isScreenShake) return;

        StartCoroutine(ShakeCoroutine(duration, magnitude));
    }
    IEnumerator ShakeCoroutine(float duration, float magnitude)
    {
        float elapsed = 0f;

        while (elapsed < duration)
        {
            float x = Random.Range(-1f, 1f) * magnitude;
            float y = Random.Range(-1f, 1f) * magnitude;

            transform.localPosition = new Vector3(x, y, 0f);

            elapsed += Time.unscaledDeltaTime;
            yield return null;
        }
        // Resets to zero, not to the starting position, so the object is expected to rest at local
        // origin.
        transform.localPosition = Vector3.zero;
    }
}

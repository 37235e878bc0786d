/*
 * Destroys its GameObject time seconds after Start; e.g. with time 2 it disappears two seconds
 * after spawning.
 */
using UnityEngine;

public class Destroyer : MonoBehaviour
{
    public float time;
    void Start()
    {
        Destroy(gameObject, time);
    }
}

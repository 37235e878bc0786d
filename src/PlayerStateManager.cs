/*
 * Holds the player's current mode, which movement and death handling read.
 */
using UnityEngine;

public class PlayerStateManager : MonoBehaviour
{
    public enum State
    {
        playable,
        bot,
        Menu,
        Dead,
        Stiking
    }

    public State state = State.playable;
}

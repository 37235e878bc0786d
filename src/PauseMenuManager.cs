using UnityEngine;

public class PauseMenuManager : MonoBehaviour
{
    public static bool isScreenShake = true; // Тряска экрана включена в настройках
}

/*
 * Decides win or loss from two counters that the health systems raise in Start and lower on death.
 */
using UnityEngine;

public class GameManager : MonoBehaviour
{
    public int enemyCount = 0;
    public int unitsCount = 0;

    bool gameStarted = false;
    bool isSetted = false;

    void Start()
    {
        // A zero-delay Invoke still runs after Start returns, so Update skips all checks until
        // then and does not read the counters before they are registered.
        Invoke("EnableChecks", 0);
    }

    void EnableChecks()
    {
        gameStarted = true;
    }

    void Update()
    {
        if (!gameStarted)
        {
            return;
        }

        // isSetted lets only the first outcome fire; if both counters reach zero on the same
        // frame, Lose runs first and Win is skipped.
        if (unitsCount <= 0 && !isSetted)
        {
            Lose();
        }
        if (enemyCount <= 0 && !isSetted)
        {
            Win();
        }
    }

    public void Win()
    {
        isSetted = true;
        Debug.Log("Вин");
        FindAnyObjectByType<LevelManager>().LevelUp();
    }

    public void Lose()
    {
        isSetted = true;
        Debug.Log("Луз");
        FindAnyObjectByType<LevelManager>().ReloadLevel();
    }


}

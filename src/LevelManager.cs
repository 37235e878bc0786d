/*
 * Loads scenes named "Level" plus an index. The index is static, so it survives scene loads.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

public class LevelManager : MonoBehaviour
{
    public static int levelNum = 0;
    public static bool isEnd = false;

    public GameObject video;

    private void Awake()
    {
    }

    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        
    }

    /// <summary>
    /// Resets progress, so the next load is "Level0".
    /// </summary>
    public static void ObNull()
    {
        levelNum = 0;
        SceneManager.LoadScene("Level" + levelNum);
    }

    public static void StaticLevelUp()
    {
        levelNum++;
        SceneManager.LoadScene("Level" + levelNum);
    }

    public void LevelUp()
    {
        StartCoroutine(End1());
    }
    public void ReloadLevel()
    {
        StartCoroutine(End());
    }

    /// <summary>
    /// Shows the video object and raises isEnd for two seconds, then reloads the scene for the
    /// current levelNum.
    /// </summary>
    IEnumerator End()
    {
        video.SetActive(true);
        isEnd = true;
        yield return new WaitForSeconds(2); //ждем 2 секунды и потом выполняем запрошенный код
        isEnd = false;
        SceneManager.LoadScene("Level" + levelNum);
    }

    /// <summary>
    /// Like End, but it increments levelNum before loading; for example, a win on Level2 loads
    /// Level3.
    /// </summary>
    IEnumerator End1()
    {
        video.SetActive(true);
        isEnd = true;
        yield return new WaitForSeconds(2); //ждем 2 секунды и потом выполняем запрошенный код
        isEnd = false;
        levelNum++;
        SceneManager.LoadScene("Level" + levelNum);
    }
}

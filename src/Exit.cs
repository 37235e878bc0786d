/*
 * Level exit: while the player stands in its trigger, triggerMark is shown, and pressing E hides
 * it and starts a screen fade through FadeScreen.Instance.
 */
using UnityEngine;

public class Exit: MonoBehaviour
{
    bool playerIsNear;
    public GameObject triggerMark;
    public bool isEnd;

    private void Start()
    {

    }

    // Update is called once per frame
    void Update()
    {
        if (Input.GetKeyDown(KeyCode.E) && playerIsNear)
        {
            triggerMark.SetActive(false);
            // The level action is handed to FadeOut as a callback rather than run at once:
            // LevelManager.ObNull when isEnd is set, otherwise LevelManager.StaticLevelUp.
            if (isEnd)
            {
                FadeScreen.Instance.FadeOut(() =>
                {
                    LevelManager.ObNull();
                });
            }
            else
            {
                FadeScreen.Instance.FadeOut(() =>
                {
                    LevelManager.StaticLevelUp();
                });
            }
        }
    }
    /// <summary>
    /// Only Player-tagged colliders arm the exit; other objects entering or leaving are ignored.
    /// </summary>
    private void OnTriggerEnter2D(Collider2D other)
    {
        if (other.CompareTag("Player"))
        {
            playerIsNear = true;
            triggerMark.SetActive(true);            
        }
    }
    private void OnTriggerExit2D(Collider2D other)
    {
        if (other.CompareTag("Player"))
        {
            playerIsNear = false;
            triggerMark.SetActive(false);
        }
    }
}

/*
 * While a Player-tagged collider is inside this trigger, shows triggerMark and lets E start the
 * assigned dialog through DialogueSystem.Instance.
 */
using UnityEngine;

public class DialogueTrigger : MonoBehaviour
{
    public DialogueData dialogData;
    bool _playerInside;
    public GameObject triggerMark;
    // Update is called once per frame
    void Update()
    {
        // The isDialogue check keeps E from restarting a dialog while one is running.
        if (_playerInside && Input.GetKeyDown(KeyCode.E) && !DialogueSystem.isDialogue)
        {
            DialogueSystem.Instance.StartDialog(dialogData);
        }
    }

    private void OnTriggerEnter2D(Collider2D other)
    {
        if (other.CompareTag("Player"))
        {
            _playerInside = true;
            triggerMark.SetActive(true);
        }
    }

    private void OnTriggerExit2D(Collider2D other)
    {
        if (other.CompareTag("Player"))
        {
            _playerInside = false;
            triggerMark.SetActive(false);
        }
    }
}

/*
 * Shows a DialogueData's phrases letter by letter in a panel, through a single static Instance.
 * Space finishes the phrase being typed, or else advances to the next one. After the last phrase
 * the panel closes and the static isDialogue flag clears, which DialogueTrigger checks before
 * starting another dialog.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class DialogueSystem : MonoBehaviour
{
    public static DialogueSystem Instance;

    [Header("UI")]
    public GameObject dialogPanel;
    public TextMeshProUGUI phraseText;

    [Header("Настройки")]
    public float letterDelay = 0.05f;

    [Header("Звуки")]
    public AudioSource audioSource;
    public AudioClip[] letterSounds;

    private DialogueData _currentData;
    private int _currentPhraseIndex;
    private bool _isTyping;
    private bool _dialogActive;
    Coroutine _typingCoroutine;
    public static bool isDialogue = false;

    void Awake()
    {
        Instance = this;
        // The panel starts hidden until StartDialog opens it.
        dialogPanel.SetActive(false);
    }

    void Update()
    {
        if (!_dialogActive)
            return;

        if (Input.GetKeyDown(KeyCode.Space))
        {
            if (_isTyping)
            {
                // Stopping the typing coroutine and writing the whole phrase makes the first press
                // complete the text; only a second press advances.
                StopCoroutine(_typingCoroutine);
                phraseText.text = _currentData.phrases[_currentPhraseIndex];
                _isTyping = false;
            }
            else
            {
                NextPhrase();
            }
        }
    }

    public void StartDialog(DialogueData data)
    {
        _currentData = data;
        _currentPhraseIndex = 0;
        _dialogActive = true;
        dialogPanel.SetActive(true);
        // Expects at least one phrase, since phrases[0] is read directly.
        _typingCoroutine = StartCoroutine(TypePhrase(data.phrases[0]));
        isDialogue = true;
    }

    void NextPhrase()
    {
        _currentPhraseIndex++;
        // Moving past the last phrase closes the dialog; e.g. with three phrases, the press after
        // the third ends it.
        if (_currentPhraseIndex >= _currentData.phrases.Length)
        {
            EndDialog();
        }
        else
        {
            _typingCoroutine =StartCoroutine(TypePhrase(_currentData.phrases[_currentPhraseIndex]));
        }
    }

    IEnumerator TypePhrase(string phrase)
    {
        _isTyping = true;
        phraseText.text = "";

        foreach (char letter in phrase)
        {
            phraseText.text += letter;

            // Spaces are typed silently; every other character plays a random letter sound.
            if (letter != ' ' && letterSounds.Length > 0)
            {
                AudioClip clip = letterSounds[Random.Range(0, letterSounds.Length)];
                audioSource.PlayOneShot(clip);
            }

            // Each character costs letterDelay seconds, so 20 characters at 0.05 take about one
            // second.
            yield return new WaitForSeconds(letterDelay);
        }

        _isTyping = false;
    }

    void EndDialog()
    {
        isDialogue = false;
        _dialogActive = false;
        dialogPanel.SetActive(false);
        phraseText.text = "";
    }
}

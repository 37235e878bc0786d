/*
 * Asset holding the ordered phrases that DialogueSystem shows one at a time.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "DialogueData", menuName = "Dialogue/DialogueData")]
public class DialogueData : ScriptableObject
{
    [TextArea(2, 5)]
    public string[] phrases;
}

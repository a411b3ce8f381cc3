/*
 * Starts a stored Yarn node through the DialogueManager singleton; SetNode changes which node
 * later calls start.
 */
using UnityEngine;
using UnityEngine.UI;

namespace PellaNix.Dialogue
{
    public class DialogueObject : MonoBehaviour
    {
        [SerializeField] public string node = null;

        public void StartDialogue()
        {
            DialogueManager._Instance.StartDialogue(node);
        }

        public void SetNode (string newNode)
        {
            node = newNode;
        }
    }
}

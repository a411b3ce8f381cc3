/*
 * Writes the application's version string into the attached TMP_Text component once, at start.
 */
using TMPro;
using UnityEngine;

namespace PellaNix.Utilities
{
    [RequireComponent(typeof(TMP_Text))]
    public class ShowVersionString : MonoBehaviour
    {
        private void Start()
        {
            GetComponent<TMP_Text>().SetText(Application.version);
        }
    }
}

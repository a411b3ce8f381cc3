using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

/// Holds references to a button and its label
[RequireComponent(typeof(Button))]
public class TransitionDebugButton : MonoBehaviour
{
    /// <summary>
    /// Nothing here assigns these, so both must be set in the inspector.
    /// </summary>
    public Button button;
    public TMP_Text label;
}

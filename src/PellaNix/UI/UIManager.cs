/*
 * Singleton that holds inspector-filled dictionaries of panels, labels and buttons keyed by
 * string. Other code uses it to show, hide or toggle panels and to set label or button text by id.
 * In Awake, each valid panel is set straight to its start visibility without raising events.
 * Unknown ids are ignored, except for a log in ShowPanel and a null return from GetPanel.
 * PauseGame is empty and QuitGame only calls Application.Quit; both are virtual for subclasses.
 */
using DG.Tweening;
using PellaNix.Utilities;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using AYellowpaper.SerializedCollections;
using UnityEngine.SceneManagement;

namespace PellaNix.UI
{
    public class UIManager : MonoBehaviour
    {
        public static UIManager _Instance;
        
        public SerializedDictionary<string, PanelRef> panels = new SerializedDictionary<string, PanelRef>();
        public SerializedDictionary<string, LabelRef> labels = new SerializedDictionary<string, LabelRef>();
        public SerializedDictionary<string, ButtonRef> buttons = new SerializedDictionary<string, ButtonRef>();

        [System.Serializable]
        public class PanelRef
        {
            public UIPanel panel;
            public bool visibleOnStart;
        }
        
        [System.Serializable]
        public class LabelRef
        {
            public string id;
            public string prefix;
            public TMP_Text label;

            public void SetText(string text)
            {
                // The prefix and text are trimmed and joined with one space, then trimmed again,
                // so an empty prefix leaves no leading space. For example, "Score:" and " 10 "
                // give "Score: 10", and "" with "Hi" gives "Hi".
                text = prefix.Trim() + " " + text.Trim(); 
                label.SetText(text.Trim());
            }
        }
        
        [System.Serializable]
        public class ButtonRef
        {
            public string id;
            public Button button;
            public string prefix;
            public TMP_Text label;

            public void SetInteractable(bool interactable)
            {
                button.interactable = interactable;
            }

            public void SetText(string text)
            {
                text = prefix.Trim() + " " + text.Trim();
                // The label is optional; a button without one only gets its interactable state
                // set.
                label?.SetText(text.Trim());
            }

            public void SetParams(bool interactable, string text = null)
            {
                SetInteractable(interactable);
                
                // A null text keeps the current label; an empty string still rewrites it to the
                // prefix alone.
                if(text != null)
                    SetText(text);
            }
        }

        public virtual void Awake()
        {
            // A second manager destroys its whole GameObject and keeps the existing instance.
            if (_Instance)
            {
                Destroy(gameObject);
                return;
            }

            _Instance = this;
            PanelSetup();
        }

        private void PanelSetup()
        {
            foreach (var panel in panels.Values)
            {
                // CheckComponents also fills each panel's cached references; panels that fail are
                // logged and left untouched.
                if(panel.panel != null && panel.panel.CheckComponents()) panel.panel.EventlessShowInstant(panel.visibleOnStart);
                else Debug.LogError("Invalid panel; skipping.");
            }
        }

        public void ShowPanel(string _id, bool _show = true, bool instant = false)
        {
            if (panels.ContainsKey(_id))
            {
                panels[_id].panel.Show(_show, instant);
            }
            else
            {
                Debug.Log("Panel not found.");
            }
        }

        public void TogglePanel(string _id)
        {
            if (panels.ContainsKey(_id))
            {
                // Flips the panel's current IsVisible flag; unknown ids do nothing and log
                // nothing.
                ShowPanel(_id, !panels[_id].panel.IsVisible);
            }
        }

        public void ShowPanel(string _id)
        {
            ShowPanel(_id, true);
        }

        public void HidePanel(string _id)
        {
            ShowPanel(_id, false);
        }

        public UIPanel GetPanel(string _id)
        {
            if (panels.ContainsKey(_id))
                return panels[_id].panel;

            return null;
        }

        public void SetLabelText(string id, string text)
        {
            if (labels.TryGetValue(id, out var label))
            {
                label.SetText(text);
            }
        }
        
        public void SetLabelText(string id, float textFloat)
        {
            if (labels.TryGetValue(id, out var label))
            {
                // float.ToString() formats with the current culture, so the decimal separator can
                // vary by system.
                label.SetText(textFloat.ToString());
            }
        }
        
        public void SetLabelText(string id, int textInt)
        {
            if (labels.TryGetValue(id, out var label))
            {
                label.SetText(textInt.ToString());
            }
        }

        public void SetButtonParams(string id, bool interactable, string text = null)
        {
            if (buttons.TryGetValue(id, out var button))
            {
                button.SetParams(interactable, text);
            }
        }

        public virtual void PauseGame(bool _pause)
        {
        }

        public virtual void QuitGame()
        {
            Application.Quit();
        }
    }
}

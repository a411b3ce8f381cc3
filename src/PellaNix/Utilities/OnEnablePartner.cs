/*
 * Mirrors this object's active state onto a list of partner objects. Enabling activates every
 * partner and disabling deactivates them, each direction switched on or off by its own flag.
 * onEnabled then reports the new state.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

namespace PellaNix.Utilities
{
    public class OnEnablePartner : MonoBehaviour
    {
        public List<GameObject> partners = new List<GameObject>();
        public bool onEnable = true;
        public bool onDisable = true;
        public UnityEvent<bool> onEnabled;

        private void OnEnable()
        {
            if (onEnable)
            {
                foreach (var item in partners)
                {
                    item.SetActive(true);
                }

                // Raised only when the matching flag is set, and only after the partners have been
                // switched.
                onEnabled?.Invoke(true);
            }
        }

        private void OnDisable()
        {
            if (onDisable)
            {
                foreach (var item in partners)
                {
                    // A partner destroyed first, as a scene unloads, is skipped.
                    if (item != null) item.SetActive(false);
                }

                onEnabled?.Invoke(false);
            }
        }
    }
}

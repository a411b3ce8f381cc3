/*
 * Raises UnityEvents when a collider with a chosen tag enters or leaves this object's trigger,
 * optionally capped to a number of firings. Each direction is only checked when Utilities.IsEmpty
 * reports its tag as not empty.
 */
using UnityEngine;
using UnityEngine.Events;

namespace PellaNix.Utilities
{
    public class TriggerAction : MonoBehaviour
    {
        public UnityEvent onEnter;
        public UnityEvent onExit;

        public string enterTag;
        public string exitTag;

        /// <summary>
        /// Zero or below means unlimited. A positive limit caps the firings, e.g. enterLimit 2
        /// fires on the first two matching entries and ignores all later ones.
        /// </summary>
        public int enterLimit, exitLimit;
        int enterCount, exitCount;

        private void OnTriggerEnter(Collider other)
        {
            if (!Utilities.IsEmpty(enterTag))
            {
                if (other.CompareTag(enterTag))
                {
                    if(enterLimit <= 0 || 
                        (enterLimit > 0 && enterCount < enterLimit))
                    {
                        // Counting happens only when the event fires, so colliders with other tags
                        // never use up the limit, and the counts are never reset.
                        enterCount++;

                        onEnter?.Invoke();
                    }
                }
            }
        }

        private void OnTriggerExit(Collider other)
        {
            if (!Utilities.IsEmpty(exitTag))
            {
                if (other.CompareTag(exitTag))
                {
                    if (exitLimit <= 0 ||
                        (exitLimit > 0 && exitCount < exitLimit))
                    {
                        exitCount++;

                        onExit?.Invoke();
                    }
                }
            }
        }
    }
}

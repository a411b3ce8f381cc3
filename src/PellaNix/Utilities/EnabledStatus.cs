/*
 * Combines named boolean flags into one status that is true only while no key holds false, and
 * raises onStatusChanged only when that combined value flips.
 */
using System.Collections.Generic;
using UnityEngine;

namespace PellaNix.Utilities
{
    public class EnabledStatus : MonoBehaviour
    {
        public bool statusEnabled = true;
        public event System.Action<bool> onStatusChanged;
        Dictionary<string, bool> statusValues = new Dictionary<string, bool>();

        public void SetEnabled(string key)
        {
            SetStatus(key, true);
        }

        public void SetDisabled(string key)
        {
            SetStatus(key, false);
        }

        /// <summary>
        /// The first use of a key adds it and later uses overwrite it; either way the combined
        /// status is recomputed.
        /// </summary>
        public void SetStatus(string key, bool value)
        {
            if (!statusValues.ContainsKey(key))
            {
                statusValues.Add(key, value);
            }
            else
            {
                statusValues[key] = value;
            }
            CalculateStatus();
        }

        /// <summary>
        /// Example: A=true and B=false give false; setting B to true leaves every value true, so
        /// the event fires with true. With no keys the result is true.
        /// </summary>
        void CalculateStatus()
        {
            bool isEnabled = true;

            foreach (var value in statusValues.Values)
            {
                if (!value)
                {
                    isEnabled = false;
                    break;
                }
            }

            if(isEnabled != statusEnabled)
            {
                // Listeners run before statusEnabled is updated, so reading the field inside a
                // handler still gives the old value.
                onStatusChanged?.Invoke(isEnabled);
                statusEnabled = isEnabled;
            }
        }
    }
}

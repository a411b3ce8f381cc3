/*
 * Deactivates its own GameObject at start when the running platform appears in the configured list
 * of RuntimePlatform values.
 */
using System.Collections.Generic;
using UnityEngine;

namespace PellaNix.Utilities
{
    public class DisableOnAppTarget : MonoBehaviour
    {
        public List<RuntimePlatform> targetPlatform;

        private void Start()
        {
            if (targetPlatform.Contains(Application.platform))
            {
                gameObject.SetActive(false);
            }
        }
    }
}

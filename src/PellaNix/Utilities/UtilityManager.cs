/*
 * A singleton that persists across scene loads and registers itself as Utilities.mono, giving
 * shared utility code a MonoBehaviour to work with. Any later copy destroys its own GameObject.
 */
using PellaNix.Save;
using PellaNix.UI;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Localization.Settings;
using UnityEngine.SceneManagement;
using Cinemachine;
using AYellowpaper.SerializedCollections;
using UnityEngine.Localization;

namespace PellaNix.Utilities
{
    public class UtilityManager : MonoBehaviour
    {
        private static UtilityManager instance;
        
        void Awake()
        {
            if (instance)
            {
                Destroy(gameObject);
                return;
            }
            instance = this;
            Utilities.mono = this;
            // DontDestroyOnLoad applies to this component's GameObject and works only when that
            // object is at the root of the hierarchy.
            DontDestroyOnLoad(this);
        }

    }
}

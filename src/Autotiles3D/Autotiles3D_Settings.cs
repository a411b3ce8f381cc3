/*
 * Holds settings in a ScriptableObject asset stored at SettingsPath. The undo flag is serialized
 * privately, read through UseUndoAPI and changed only by SetUndoAPI; IsLocked is static, so it is
 * shared by every instance.
 */
using UnityEngine;
using UnityEngine.Serialization;

namespace Autotiles3D
{
    public class Autotiles3D_Settings : ScriptableObject
    {
        static Autotiles3D_Settings _settings;

        public const string SettingsPath = "Assets/Autotiles3D/Content/Autotiles3D_Settings.asset";

        /// <summary>
        /// Lets assets that stored this value under the name UseUndoAPI still load it into this
        /// field.
        /// </summary>
        [FormerlySerializedAs("UseUndoAPI")]
        [SerializeField] bool _useUndoAPI;

        public bool UseUndoAPI => _useUndoAPI;
        public bool SuppressTileAmountWarning;

        public static bool IsLocked;

        public void SetUndoAPI(bool value) => _useUndoAPI = value;
    }
}

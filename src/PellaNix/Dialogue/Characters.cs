/*
 * Holds the dialogue cast as a serialized alias-to-Character dictionary, plus a fallback character
 * returned for any alias that isn't found. Awake copies each dictionary key into its character's
 * alias field, so a Character knows the key it was stored under. Lookups, portrait texture swaps
 * and random voice clip picks all go through the same dictionary.
 */
using System.Collections.Generic;
using UnityEngine;
using PellaNix.Utilities;
using PellaNix.Localization;
using UnityEngine.Localization;
using AYellowpaper.SerializedCollections;

namespace PellaNix.Dialogue
{
    /// <summary>
    /// The negative execution order runs this Awake, and so fills the aliases, before scripts with
    /// a higher order such as DialogueManager at -20.
    /// </summary>
    [DefaultExecutionOrder(-50)]
    public class Characters : MonoBehaviour
    {
        public SerializedDictionary<string, Character> characters = new SerializedDictionary<string, Character>();
        public Character defaultCharacter = new Character();

        private void Awake()
        {
            // Set alias to each character
            foreach(KeyValuePair<string, Character> kvp in characters)
            {
                kvp.Value.alias = kvp.Key;
            }
            defaultCharacter.alias = "default";
        }

        public bool TryGetCharacter(string alias, out Character character)
        {
            if (Utilities.Utilities.IsEmpty(alias))
            {
                character = defaultCharacter;
                return false;
            }
            else
            {
                character = GetCharacter(alias);
                // An unknown alias also yields the default character and false, because
                // GetCharacter falls back to it. The comparison is by reference.
                return (character != defaultCharacter);
            }
        }

        public Character GetCharacter(string alias)
        {
            if (characters.TryGetValue(alias, out Character c)) return c;
            else return defaultCharacter;
        }

        public void SetCharacterRawPortrait(string characterAlias, Texture2D texture)
        {
            if (characters.ContainsKey(characterAlias))
            {
                characters[characterAlias].portrait.texture = texture;
            }
        }

        public string GetVoiceClip(string alias)
        {
            if (characters.TryGetValue(alias, out Character c))
            {
                if(c.voice.clips.Count > 0)
                    return c.voice.clips[Random.Range(0, c.voice.clips.Count)];
            }
            return null;
        }
    }

    [System.Serializable]
    public class Character
    {
        [HideInInspector] public string alias;
        public string name;
        public LocalizedString localizedName;
        public Color color = Color.white;

        public Portrait portrait;
        public Voice voice;

        [System.Serializable]
        public class Portrait
        {
            public Sprite sprite;
            public Texture texture;
        }

        [System.Serializable]
        public class Voice
        {
            public float volume = 1f;
            public float staticPitch = 1f;
            public DynamicPitch dynamicPitch;

            public List<string> clips;
        }

        [System.Serializable]
        public class DynamicPitch
        {
            public float min = 0.8f;
            public float max = 1.2f;
            public float Get => Random.Range(min, max);
        }

        public string GetName()
        {
            // Falls back to the plain name when no LocalizationManager instance is present or no
            // localized entry is set.
            return !LocalizationManager._Instance || localizedName.IsEmpty
                ? name
                : localizedName.GetLocalizedString();
        }
    }
}

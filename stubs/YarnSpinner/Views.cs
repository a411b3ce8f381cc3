// Stand-in for Yarn Spinner (Yarn.Unity): dialogue views, lines, options, storage and attributes.
using System;
using UnityEngine;
using UnityEngine.UI;

namespace Yarn.Unity
{
    public class MarkupParseResult
    {
        public string Text;
    }

    public class LocalizedLine
    {
        /// <summary>The text before the first ':', or null when the line has none.</summary>
        public string CharacterName;
        public MarkupParseResult Text = new MarkupParseResult();
        public MarkupParseResult TextWithoutCharacterName = new MarkupParseResult();
        /// <summary>The line's tags without '#'.</summary>
        public string[] Metadata = new string[0];
    }

    public class DialogueOption
    {
        public int DialogueOptionID;
        public LocalizedLine Line;
        public bool IsAvailable = true;
    }

    public class DialogueViewBase : MonoBehaviour
    {
        /// <summary>Set by the runner: asks it to interrupt the current line on every view.</summary>
        [NonSerialized] public Action requestInterrupt;

        public virtual void DialogueStarted() { }

        public virtual void DialogueComplete() { }

        public virtual void RunLine(LocalizedLine dialogueLine, Action onDialogueLineFinished)
        {
            onDialogueLineFinished();
        }

        public virtual void InterruptLine(LocalizedLine dialogueLine, Action onDialogueLineFinished)
        {
            onDialogueLineFinished();
        }

        public virtual void DismissLine(Action onDismissalComplete)
        {
            onDismissalComplete();
        }

        public virtual void RunOptions(DialogueOption[] dialogueOptions, Action<int> onOptionSelected) { }

        public virtual void UserRequestedViewAdvancement() { }
    }

    /// <summary>A clicked or submitted option calls OnOptionSelected(Option).</summary>
    public class OptionView : Selectable
    {
        [NonSerialized] public DialogueOption Option;
        [NonSerialized] public Action<DialogueOption> OnOptionSelected;
    }

    public class InMemoryVariableStorage : MonoBehaviour
    {
    }

    [AttributeUsage(AttributeTargets.Method)]
    public class YarnCommandAttribute : Attribute
    {
        public string Name;
        public YarnCommandAttribute(string name) { Name = name; }
    }

    [AttributeUsage(AttributeTargets.Method)]
    public class YarnFunctionAttribute : Attribute
    {
        public string Name;
        public YarnFunctionAttribute(string name) { Name = name; }
    }
}

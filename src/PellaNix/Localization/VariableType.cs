/*
 * Serializable enum of three kinds; Game is zero and so the default.
 */
using System;

namespace PellaNix.Localization
{
    [Serializable]
    public enum VariableType
    {
        Game,
        UI,
        Char
    }
}

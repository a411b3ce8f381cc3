/*
 * Enum of four values; None is zero, so an unset field defaults to None.
 */
using PellaNix.Dialogue;
using UnityEngine;

namespace PellaNix.Dialogue
{
    public enum AnimType
    {
        None,
        Bool,
        Trigger,
        Float,
    }

}

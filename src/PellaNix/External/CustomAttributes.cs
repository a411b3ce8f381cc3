/*
 * Declares three empty PropertyAttribute subclasses that serve only as markers on serialized
 * fields.
 */
using UnityEngine;

namespace PellaNix.External
{
    public class ReadOnlyAttribute : PropertyAttribute { }
    public class BeginReadOnlyGroupAttribute : PropertyAttribute { }
    public class EndReadOnlyGroupAttribute : PropertyAttribute { }
}

/*
 * Enum of four values on one line; Horizontal is zero, the default.
 */
using UnityEngine;

namespace Torleno.ProjectileToolkit
{
    public enum FlightTestMode
    {
        Horizontal, VerticalB, VerticalA, Both
    }
}

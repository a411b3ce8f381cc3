/*
 * Only holds a maximum health, which is 100 unless it is changed.
 */
using UnityEngine;

namespace Torleno.ProjectileToolkit.Demo
{
    public class SimpleHealth : MonoBehaviour
    {
        public int MaxHealth = 100;
    }
}

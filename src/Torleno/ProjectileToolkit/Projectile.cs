using UnityEngine;

namespace Torleno.ProjectileToolkit
{
    public static class Projectile
    {
        /// <summary>
        /// The launch velocity that brings a body under Physics.gravity from one point to another in
        /// the given time: from + v t + g t² / 2 = to.
        /// </summary>
        public static Vector3 VelocityByTime(Vector3 from, Vector3 to, float time)
        {
            return (to - from) / time - Physics.gravity * time / 2f;
        }
    }
}

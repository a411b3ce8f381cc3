using UnityEngine;

namespace PellaNix.Animation
{
    /// <summary>
    /// Base for components whose methods the animation clips call by name.
    /// </summary>
    public class AnimatorFunctions : MonoBehaviour
    {
        public virtual void Awake()
        {
        }
    }
}

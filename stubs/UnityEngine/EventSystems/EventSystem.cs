// Stand-in for Unity UI's EventSystem: the host says whether the pointer is over UI.
namespace UnityEngine.EventSystems
{
    public class EventSystem : MonoBehaviour
    {
        public static EventSystem current { get; set; }

        /// <summary>Host side: true while the pointer is over a UI element.</summary>
        public bool pointerOverUI;

        public bool IsPointerOverGameObject()
        {
            return pointerOverUI;
        }

        void OnEnable()
        {
            if (current == null) current = this;
        }

        void OnDisable()
        {
            if (current == this) current = null;
        }
    }
}

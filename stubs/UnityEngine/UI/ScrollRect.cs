// Stand-in for Unity UI's ScrollRect: it keeps its scroll position (1 is the top).
namespace UnityEngine.UI
{
    public class ScrollRect : MonoBehaviour
    {
        public float verticalNormalizedPosition = 1f;
    }
}

// Stand-in for Unity UI's CanvasGroup and Canvas: they keep their values; nothing is drawn.
namespace UnityEngine
{
    public class CanvasGroup : Behaviour
    {
        public float alpha = 1f;
        public bool blocksRaycasts = true;
    }

    public class Canvas : Behaviour
    {
        public bool overrideSorting;
        public int sortingOrder;

        public static void ForceUpdateCanvases()
        {
        }
    }
}

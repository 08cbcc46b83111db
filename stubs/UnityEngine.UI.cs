// Stand-in for Unity's UI: only the members that the game's scripts call.
namespace UnityEngine.UI
{
    public class Image : MonoBehaviour
    {
        public bool enabled = true;
    }

    public class Text : MonoBehaviour
    {
        public string text;
    }
}

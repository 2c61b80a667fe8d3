// Stand-in for the engine's UI (UnityEngine.UI Graphic, Text, ScrollRect) and the EventSystems namespace: state
// only; nothing is laid out or drawn.
namespace UnityEngine.UI
{
    public abstract class Graphic : MonoBehaviour
    {
        public virtual Color color { get; set; } = Color.white;
    }

    public class Text : Graphic
    {
        string value = "";
        public virtual string text { get { return value; } set { this.value = value ?? ""; } }
    }

    public class ScrollRect : MonoBehaviour
    {
        public Vector2 velocity { get; set; }
    }
}

namespace UnityEngine.EventSystems
{
    // The game names the namespace in a using but calls nothing in it.
    public class EventSystem : MonoBehaviour { }
}

// Stand-in for the Unity engine's UI components: they keep what the game's scripts set. Not the
// engine; nothing is drawn.
namespace UnityEngine.UI
{
    [RequireComponent(typeof(RectTransform))]
    public class Text : Behaviour
    {
        public string text = "";
        public Font font;
        public TextAnchor alignment;
    }

    public class Image : Behaviour { }
    public class RawImage : Behaviour { }
    public class Mask : Behaviour { }
}

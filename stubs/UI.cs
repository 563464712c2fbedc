// Stand-in for the engine's UI (UnityEngine.UI) and for TextMeshPro's text (TMPro): the values the
// screen would show, nothing drawn.
using UnityEngine;

namespace UnityEngine.UI
{
    public class Graphic : Behaviour
    {
        public Color color = new Color(1f, 1f, 1f);
    }

    public class Image : Graphic
    {
        public Sprite sprite;
        float fill = 1f;

        public float fillAmount
        {
            get { return fill; }
            set { fill = Mathf.Clamp01(value); }
        }
    }

    public struct SpriteState
    {
        public Sprite highlightedSprite;
    }

    public class Selectable : Behaviour
    {
        public enum Transition { None, ColorTint, SpriteSwap }

        public Image image;
        public Transition transition = Transition.ColorTint;
        public SpriteState spriteState;
        public bool interactable = true;
    }

    public class Button : Selectable { }
}

namespace TMPro
{
    public class TMP_Text : UnityEngine.UI.Graphic
    {
        public string text;
    }
}

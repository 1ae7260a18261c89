// Stand-in for Unity's UnityEngine.UI graphics (Graphic, MaskableGraphic, Text, Image, RawImage): plain,
// they keep what is set on them (nothing is drawn) so the console driver can show the texts. UI components
// require a RectTransform, as on a UI object.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    [RequireComponent(typeof(RectTransform))]
    public abstract class Graphic : UIBehaviour
    {
        private Color m_Color = Color.white;
        private Material m_Material;
        private bool m_RaycastTarget = true;

        public virtual Color color { get { return m_Color; } set { m_Color = value; } }

        private static Material s_DefaultUI;

        // As in Unity, a graphic without its own material answers the shared default UI material.
        public virtual Material material
        {
            get { return m_Material ?? (s_DefaultUI ??= new Material(Shader.Find("UI/Default"))); }
            set { m_Material = value; }
        }

        public virtual bool raycastTarget { get { return m_RaycastTarget; } set { m_RaycastTarget = value; } }

        public RectTransform rectTransform
        {
            get { return transform as RectTransform; }
        }
    }

    public abstract class MaskableGraphic : Graphic
    {
    }

    public class Text : MaskableGraphic
    {
        private string m_Text = "";
        private Font m_Font;
        private int m_FontSize = 14;

        public virtual string text
        {
            get { return m_Text; }
            set { m_Text = value ?? ""; }
        }

        public Font font { get { return m_Font; } set { m_Font = value; } }

        public int fontSize { get { return m_FontSize; } set { m_FontSize = value; } }

        public TextAnchor alignment { get; set; } = TextAnchor.UpperLeft;

        public HorizontalWrapMode horizontalOverflow { get; set; } = HorizontalWrapMode.Wrap;

        public VerticalWrapMode verticalOverflow { get; set; } = VerticalWrapMode.Truncate;

        public bool resizeTextForBestFit { get; set; }
        public int resizeTextMinSize { get; set; } = 10;
        public int resizeTextMaxSize { get; set; } = 40;

        // No glyphs are laid out: an estimate from the longest line, about 0.55 em per character
        // (a full em for wide characters), and a line height of 1.15 em.
        public virtual float preferredWidth
        {
            get
            {
                float widest = 0f;
                foreach (string line in m_Text.Split('\n'))
                {
                    float w = 0f;
                    foreach (char c in line) w += c > 0x2E80 ? 1f : 0.55f;
                    if (w > widest) widest = w;
                }
                return widest * m_FontSize;
            }
        }

        public virtual float preferredHeight
        {
            get { return m_Text.Split('\n').Length * m_FontSize * 1.15f; }
        }
    }

    public class Image : MaskableGraphic
    {
        public enum Type { Simple }

        private Sprite m_Sprite;
        private float m_FillAmount = 1f;

        public Sprite sprite { get { return m_Sprite; } set { m_Sprite = value; } }

        public Type type { get; set; } = Type.Simple;

        public float fillAmount
        {
            get { return m_FillAmount; }
            set { m_FillAmount = Mathf.Clamp01(value); }
        }
    }

    public class RawImage : MaskableGraphic
    {
    }
}

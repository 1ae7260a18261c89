// Stand-in for Unity's text settings types in UnityEngine (TextAnchor, HorizontalWrapMode, VerticalWrapMode,
// RectOffset): plain values.
namespace UnityEngine
{
    public enum TextAnchor { UpperLeft = 0, UpperCenter = 1, MiddleLeft = 3, MiddleCenter = 4, LowerLeft = 6 }

    public enum HorizontalWrapMode { Wrap, Overflow }

    public enum VerticalWrapMode { Truncate, Overflow }

    public class RectOffset
    {
        internal RectOffset() { }

        public int top { get; set; }
    }
}

// Stands in for UnityEngine.AnimationCurve (Unity engine): plain stand-in; the game only keeps curves
// in fields and hands them to DOTween's SetEase.
using System;

namespace UnityEngine
{
    [Serializable]
    public class AnimationCurve
    {
    }
}

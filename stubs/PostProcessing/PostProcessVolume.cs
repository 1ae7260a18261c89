// Stand-in for Unity's Post Processing Stack v2 (namespace UnityEngine.Rendering.PostProcessing): the
// volume component QualityCameraSetting.cs switches on and off. Plain stand-in: no effect is rendered.
namespace UnityEngine.Rendering.PostProcessing
{
    public sealed class PostProcessVolume : MonoBehaviour
    {
    }
}

// Stand-in for UnityEngine.ScriptableObject (Unity engine runtime): a script asset outside the scenes.
namespace UnityEngine
{
    public class ScriptableObject : Object
    {
    }
}

// Stand-in for Unity's UnityEngine.Sprites and UnityEngine.Assertions namespaces: the code imports them and uses
// nothing from them; one Unity class each makes the import resolve from this assembly.
namespace UnityEngine.Sprites
{
    public static class DataUtility { }
}

namespace UnityEngine.Assertions
{
    public static class Assert { }
}

using Xunit;

namespace Tests.Game
{
    /// <summary>Tests that use the Unity stand-in's runtime (objects, PlayerPrefs, Application paths, Time, Debug)
    /// share its static state: one collection, run alone. Each such test calls UnityStandIn.Player.Reset() first.</summary>
    [CollectionDefinition("Unity", DisableParallelization = true)]
    public class UnityCollection
    {
    }
}

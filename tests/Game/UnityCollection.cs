using Xunit;

// the game's link to the bridge and the bridge tests' game side both hold 127.0.0.1:13000: collections run one after another
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests.Game
{
    /// <summary>Tests that use the Unity stand-in's runtime (objects, PlayerPrefs, Application paths, Time, Debug)
    /// share its static state: one collection, run alone. Each such test calls UnityStandIn.Player.Reset() first.</summary>
    [CollectionDefinition("Unity", DisableParallelization = true)]
    public class UnityCollection
    {
    }
}

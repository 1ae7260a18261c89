using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityStandIn;
using Xunit;

namespace Tests.Game.Menus
{
    /// <summary>J33: MapDataManager's choice of map scene (match type, leg symbol, graphics quality) and the route links
    /// it builds for the scene that is open.</summary>
    [Collection("Unity")]
    public class MapDataTests
    {
        [Fact]
        public void MapScene_FromTheLegSymbol_LowQualitySwapsToTheLightMap()
        {
            MenuScreen.Load<WarningAlert>();
            GameController gc = GameController.manager;
            MapDataManager maps = new MapDataManager();
            gc.settingInfo.graphQuality = 2;
            gc.CurMatchType = MatchType.FreeRiding;
            gc.compLegInfo = new BasicLegInfo { symbol = "QCTL" };
            // In free riding the leg symbol is set, yet the expected scene is 4, the same index an
            // unrecognised competition symbol gets further down.
            Assert.Equal(4, maps.GetTargetSceneId());

            gc.CurMatchType = MatchType.Competition;
            Assert.Equal(6, maps.GetTargetSceneId());
            gc.compLegInfo.symbol = "SHRQS";
            Assert.Equal(7, maps.GetTargetSceneId());
            gc.compLegInfo.symbol = "UNKNOWN";
            Assert.Equal(4, maps.GetTargetSceneId());

            // Low quality: the greenway and QCTL go to scene 5; Shanghai has no light version.
            gc.settingInfo.graphQuality = 0;
            // The symbol is still UNKNOWN here, so this checks that the fallback map also moves
            // from 4 to 5 once quality drops to 0.
            Assert.Equal(5, maps.GetTargetSceneId());
            gc.compLegInfo.symbol = "QCTL";
            Assert.Equal(5, maps.GetTargetSceneId());
            gc.compLegInfo.symbol = "SHRQS";
            Assert.Equal(7, maps.GetTargetSceneId());
        }

        [Fact]
        public void RouteLinks_ForTheOpenScene_BuiltAfreshEachTime()
        {
            MenuScreen.Load<WarningAlert>();
            MapDataManager maps = new MapDataManager();
            maps.InitRouteMatrix();
            // It is called twice on purpose: if the second call appended instead of rebuilding,
            // the count would be 62, not 31.
            maps.InitRouteMatrix();
            Assert.Equal(31, maps.routeDataList.Count);
            // Links are checked in both directions: 1 forward leads to 15 backward, and 15 forward
            // leads to 1 backward.
            Assert.Contains(maps.routeDataList, r => r.id == 1 && r.dir && r.id_next == 15 && !r.dir_next);
            Assert.Contains(maps.routeDataList, r => r.id == 15 && r.dir && r.id_next == 1 && !r.dir_next);
            Assert.Equal(new[] { 14, 13, 8 }, maps.forbidenDataList.Select(f => f.id));
            Assert.All(maps.forbidenDataList, f => Assert.False(f.dir));

            // Shanghai (build index 7): a ring of ten links, nothing forbidden.
            Player.RegisterScene(7, "SHRQS", () => { });
            // The scene change only takes effect on the next frame, so RunFrame must come before
            // InitRouteMatrix reads the open scene.
            SceneManager.LoadScene(7);
            Player.RunFrame();
            maps.InitRouteMatrix();
            Assert.Equal(10, maps.routeDataList.Count);
            Assert.Empty(maps.forbidenDataList);
            // Both sorted lists must equal 1 to 10, so every link appears exactly once as a start
            // and exactly once as a successor.
            Assert.Equal(Enumerable.Range(1, 10).OrderBy(i => i), maps.routeDataList.Select(r => r.id).OrderBy(i => i));
            Assert.Equal(Enumerable.Range(1, 10).OrderBy(i => i), maps.routeDataList.Select(r => r.id_next).OrderBy(i => i));
        }
    }
}

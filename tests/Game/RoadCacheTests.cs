using System;
using System.IO;
using System.Text;
using UnityStandIn;
using Utils.Cache;
using Xunit;

namespace Tests.Game
{
    /// <summary>J6: the road cache under Application.persistentDataPath, as Util.GetCompLegData and
    /// SelectRoadDetailPanel use it (a validator that parses the bytes decides the hit).</summary>
    [Collection("Unity")]
    public class RoadCacheTests : IDisposable
    {
        /// <summary>
        /// A new GUID per test instance gives each test an empty folder, so no test sees another
        /// test's entries.
        /// </summary>
        readonly string m_Dir = Path.Combine(Path.GetTempPath(), "roadcache-" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// Kept for Dispose; it can be null, and setting a variable to null removes it.
        /// </summary>
        readonly string m_OldDir = Environment.GetEnvironmentVariable("UNITY_PLAYER_DIR");

        public RoadCacheTests()
        {
            Environment.SetEnvironmentVariable("UNITY_PLAYER_DIR", m_Dir);
            Player.Reset();
        }

        public void Dispose()
        {
            Environment.SetEnvironmentVariable("UNITY_PLAYER_DIR", m_OldDir);
            Player.Reset();
            // If nothing was written, the folder may not exist, and DirectoryNotFoundException is
            // an IOException, so cleanup never fails the test.
            try { Directory.Delete(m_Dir, true); } catch (IOException) { }
        }

        static byte[] Bytes(string s) { return Encoding.UTF8.GetBytes(s); }

        /// <summary>
        /// The validator always accepts and captures the bytes it is given, so a null result means
        /// only that GetRoadFromCache reported a miss.
        /// </summary>
        static byte[] Read(string id, string hash)
        {
            byte[] got = null;
            bool hit = Cache.GetRoadFromCache(id, hash, c => { got = c; return true; });
            return hit ? got : null;
        }

        [Fact]
        public void SavedRoad_IsServedForItsIdAndHash()
        {
            Cache.SaveRoadCache("17", "9f2c", Bytes("route points"));

            Assert.Equal(Bytes("route points"), Read("17", "9f2c"));
        }

        [Fact]
        public void Miss_OnOtherHash_OtherId_RejectedOrFailingParse()
        {
            Cache.SaveRoadCache("17", "9f2c", Bytes("route points"));
            bool called = false;

            Assert.False(Cache.GetRoadFromCache("17", "aaaa", c => { called = true; return true; }));
            Assert.False(called);
            Assert.Null(Read("18", "9f2c"));
            // A validator that returns false and a validator that throws both count as a miss; the
            // exception does not reach the test.
            Assert.False(Cache.GetRoadFromCache("17", "9f2c", c => false));
            Assert.False(Cache.GetRoadFromCache("17", "9f2c", c => { throw new FormatException("bad route"); }));
        }

        [Fact]
        public void Resave_ReplacesTheEntry_WithoutTheOldLongerTail()
        {
            Cache.SaveRoadCache("17", "9f2c", Bytes("a much longer old route"));
            // The shorter payload written over the longer one must come back without the old
            // file's remaining bytes.
            Cache.SaveRoadCache("17", "9f2c", Bytes("new"));
            Assert.Equal(Bytes("new"), Read("17", "9f2c"));

            // A save under a new hash for the same id replaces the entry, so the old hash then
            // misses.
            Cache.SaveRoadCache("17", "b001", Bytes("updated route"));
            Assert.Null(Read("17", "9f2c"));
            Assert.Equal(Bytes("updated route"), Read("17", "b001"));
        }
    }
}

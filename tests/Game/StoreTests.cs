/*
 * Runs the process-wide status store and the login reducer through the calls screens make.
 * StoreTests takes reducers from GameStatusManager.Inst(), attaches UIComponents as watchers of a
 * reducer's status or of the root status, and reads isDirty after each setter to see which
 * watchers were reached and that a read uses up the change it reports. LoginTests points
 * PlayerPrefs at a fresh temp folder, feeds JSON built by Endpoints and Node to LoginReducer to
 * check which servers are kept and which is selected, and then drives the remembered-accounts file
 * through add, select, remove, reload and a damaged file.
 */
using System.Collections.Generic;
using System.IO;
using LitJson;
using ReduxStyleStatus;
using UnityEngine;
using UnityStandIn;
using Utils;
using Xunit;

namespace Tests.Game.Store
{
    /// <summary>The store (GameStatusManager, reducers, statuses) as screens use it: Start watches a reducer's status,
    /// Update redraws only when isDirty, button handlers call reducer setters. The store is one process-wide tree.</summary>
    [Collection("Unity")]
    public class StoreTests
    {
        /// <summary>
        /// xUnit builds a new instance for each fact, so this reset runs before every test in the
        /// class.
        /// </summary>
        public StoreTests()
        {
            Player.Reset();
        }

        [Fact]
        public void Setter_BumpsItsStatusAndRoot_AndEachWatcherSeesOneChange()
        {
            GameStatusManager store = GameStatusManager.Inst();
            IndexReducer index = store.GetReducer<IndexReducer>();
            // A second GetReducer call for the same type must give back the reducer already in the
            // tree, not a new one.
            Assert.Same(index, store.GetReducer<IndexReducer>());
            LoginReducer login = store.GetReducer<LoginReducer>();

            UIComponent page = new GameObject("IndexPage").AddComponent<UIComponent>();
            UIComponent root = new GameObject("RootWatcher").AddComponent<UIComponent>();
            // The page watches one reducer's status; the root watcher watches the store's top
            // status, which every reducer status sits under.
            page.WatchForStatus(index.GetCurrentStatus());
            root.WatchForStatus(store.status);
            // The first read after watching always redraws, the next one does not.
            Assert.True(page.isDirty);
            Assert.False(page.isDirty);
            // Each watcher keeps its own record: the page's read did not clear the root watcher's
            // pending change.
            Assert.True(root.isDirty);

            // Kept so the test can show that a setter on the index reducer leaves its sibling's
            // version untouched.
            ulong loginVersion = login.GetCurrentStatus().GetVersion();
            index.SetShowPage(PageType.Equip);
            Assert.Equal(PageType.Equip, index.GetCurrentStatus().pageType);
            Assert.True(page.isDirty);
            Assert.False(page.isDirty);
            Assert.True(root.isDirty);
            Assert.Equal(loginVersion, login.GetCurrentStatus().GetVersion());

            // A change to a sibling status reaches the root watcher only.
            login.ShowLoginPage();
            // The page watches only the index status, so a login change leaves it clean.
            Assert.False(page.isDirty);
            Assert.True(root.isDirty);
            Assert.False(root.isDirty);

            // Refresh marks every status changed once, the root included, without bumping twice through parents.
            ulong rootVersion = store.status.GetVersion();
            GameStatusBase.Refresh();
            // If the root stood at version n before Refresh, it must stand at exactly n + 1
            // afterwards.
            Assert.Equal(rootVersion + 1, store.status.GetVersion());
            Assert.True(page.isDirty);
            Assert.True(root.isDirty);
        }

        [Fact]
        public void OneRead_TakesEveryWatchedStatus_SoAChangeIsNotSeenTwice()
        {
            GameStatusManager store = GameStatusManager.Inst();
            IndexReducer index = store.GetReducer<IndexReducer>();
            LoginReducer login = store.GetReducer<LoginReducer>();
            UIComponent ui = new GameObject("TwoWatched").AddComponent<UIComponent>();
            // One watcher over two statuses: its dirty flag covers both.
            ui.WatchForStatus(login.GetCurrentStatus(), index.GetCurrentStatus());
            Assert.True(ui.isDirty);

            login.ToggleShowPassword();
            index.SetDotStatus(DotType.Shop, true);
            // Two changes, one in each watched status, are reported by a single read, and the next
            // read is clean.
            Assert.True(ui.isDirty);
            Assert.False(ui.isDirty);

            index.SetDotStatus(DotType.Shop, false);
            // Setting the dot back to false is a change too, so the watcher is dirty again and the
            // getter reports false.
            Assert.True(ui.isDirty);
            Assert.False(index.GetDotStatus(DotType.Shop));
        }
    }

    /// <summary>J3: the server list from GET /api/v1/endpoints and the remembered-accounts file, through
    /// LoginReducer as LoginWindowComponent and AccountItem call it.</summary>
    [Collection("Unity")]
    public class LoginTests : System.IDisposable
    {
        /// <summary>
        /// Reducer and status are taken after Player.Reset in the constructor, and every fact works
        /// on them.
        /// </summary>
        readonly LoginReducer m_Reducer;
        readonly LoginStatus m_Status;
        /// <summary>
        /// A Guid in "N" format gives 32 hex digits, so each instance gets a folder of its own.
        /// </summary>
        readonly string m_Dir = Path.Combine(Path.GetTempPath(), "login-" + System.Guid.NewGuid().ToString("N"));
        /// <summary>
        /// The value from before the test, put back in Dispose.
        /// </summary>
        readonly string m_OldDir = System.Environment.GetEnvironmentVariable("UNITY_PLAYER_DIR");

        public LoginTests()
        {
            // PlayerPrefs in a folder of this test's own.
            System.Environment.SetEnvironmentVariable("UNITY_PLAYER_DIR", m_Dir);
            Player.Reset();
            m_Reducer = GameStatusManager.Inst().GetReducer<LoginReducer>();
            m_Status = m_Reducer.GetCurrentStatus();
        }

        public void Dispose()
        {
            System.Environment.SetEnvironmentVariable("UNITY_PLAYER_DIR", m_OldDir);
            Player.Reset();
            // Directory.Delete throws DirectoryNotFoundException, an IOException, when the folder
            // was never made, so the catch keeps cleanup from failing a test.
            try { Directory.Delete(m_Dir, true); } catch (IOException) { }
        }

        /// <summary>
        /// Builds the endpoints reply: the recommended node key, the nodes object and a threshold
        /// of [80,200], which the reducer hands on to Util.DelayList.
        /// </summary>
        static JsonData Endpoints(string nodes, string recommend)
        {
            return JsonMapper.ToObject("{\"recommend\":\"" + recommend + "\",\"contest\":\"sh1\",\"nodes\":{" + nodes
                + "},\"threshold\":[80,200]}");
        }

        /// <summary>
        /// Builds one member of the nodes object; type defaults to access, and nums against
        /// capacity decides whether a server has room, so Node("gz1", 3, 1000, 1000) gives a full
        /// server.
        /// </summary>
        static string Node(string key, int nid, int nums, int capacity, string type = "access")
        {
            return "\"" + key + "\":{\"type\":\"" + type + "\",\"nid\":" + nid + ",\"name\":\"Server " + key
                + "\",\"domain\":\"" + key + ".example\",\"port\":7777,\"enable\":true,\"nums\":" + nums
                + ",\"capacity\":" + capacity + "}";
        }

        [Fact]
        public void ServerList_KeepsAccessNodes_AndPicksLastUsedThenRecommendedThenFirstFree()
        {
            // gz1 is full, relay has a non-access type and is dropped, sh1 and bj1 have room; the
            // kept list stays in reply order: gz1, sh1, bj1.
            string nodes = Node("gz1", 3, 1000, 1000) + "," + Node("relay", 9, 0, 10, "relay") + ","
                + Node("sh1", 5, 10, 1000) + "," + Node("bj1", 7, 20, 1000);

            // Last used server still has room: it stays selected, over the recommended one.
            m_Status.lastLogServerNode = "bj1";
            // The request is sent before its reply is fed in, as the login window does.
            m_Reducer.SendServerListRequest();
            m_Reducer.UpdateServerListRequest(Endpoints(nodes, "sh1"));
            Assert.True(m_Status.serverListDataOk);
            Assert.Equal(new[] { "gz1", "sh1", "bj1" }, m_Status.serverList.ConvertAll(s => s.node));
            Assert.Equal("bj1", m_Status.selectedServer.node);
            Assert.Equal("bj1.example", m_Status.selectedServer.domain);
            Assert.Equal(7, m_Status.selectedServer.nid);
            // Index 1 is sh1 once relay is gone, and sh1 is the recommended key.
            Assert.True(m_Status.serverList[1].isRecommend);
            Assert.Equal(new List<uint> { 80, 200 }, Util.DelayList);

            // No last server: the recommended one.
            m_Status.lastLogServerNode = "--";
            m_Reducer.UpdateServerListRequest(Endpoints(nodes, "sh1"));
            Assert.Equal("sh1", m_Status.selectedServer.node);

            // Last used and recommended both full: the first one with room.
            m_Status.lastLogServerNode = "gz1";
            // gz1 is both the last used and the recommended server but full, so the choice falls
            // to sh1, the first with room; gz1 itself stays listed.
            m_Reducer.UpdateServerListRequest(Endpoints(nodes, "gz1"));
            Assert.Equal("sh1", m_Status.selectedServer.node);
            Assert.Equal(3, m_Status.serverList.Count);

            // A ping over 10 s takes the server out; a normal one records the delay.
            m_Reducer.UpdateServerDelayStatus("sh1", 42f);
            // This delay is above the limit, so bj1 at index 2 is disabled; sh1 at index 1 keeps
            // its 42.
            m_Reducer.UpdateServerDelayStatus("bj1", 99999f);
            Assert.Equal(42f, m_Status.serverList[1].delay);
            Assert.False(m_Status.serverList[2].enable);
        }

        [Fact]
        public void ServerList_InAnOtherShape_LeavesAnEmptyList()
        {
            m_Status.lastLogServerNode = "--";
            m_Reducer.SendServerListRequest();
            // Nodes given as an array instead of an object: nothing is kept and the data is not
            // marked ok.
            m_Reducer.UpdateServerListRequest(JsonMapper.ToObject("{\"nodes\":[{\"domain\":\"a.example\"}]}"));
            Assert.Empty(m_Status.serverList);
            Assert.False(m_Status.serverListDataOk);
        }

        [Fact]
        public void LoginSuccess_RemembersThePasswordHash_OrOnlyTheName()
        {
            // LoginSuccessful reaches the game and network managers and shows the warning alert,
            // which is later checked to be active, so all three are set up first.
            GameController gc = new GameObject("GameController").AddComponent<GameController>();
            GameController.manager = gc;
            gc.warningAlert = new GameObject("WarningAlert").AddComponent<WarningAlert>();
            gc.warningAlert.warningText = new GameObject("Text").AddComponent<UnityEngine.UI.Text>();
            NetworkController.manager = new GameObject("NetworkController").AddComponent<NetworkController>();
            string path = GameStatusManager.Inst().status.accountStorePath;
            // Starts from no accounts file so the new account is the first entry.
            if (File.Exists(path)) File.Delete(path);
            m_Status.selectedAccount = null;
            m_Reducer.LoadAccountFromStoredFile();
            m_Status.selectedServer = new ServerStatus { node = "sh1", name = "Shanghai", nid = 5 };

            // LoginWindowComponent: typed name and password, "remember" ticked, login pressed, server said yes.
            m_Reducer.UpdateUserNameAndPassword("Carol", "secret1");
            m_Reducer.UpdateRememberPassword(true);
            m_Reducer.LoginRequest();
            // LoginRequest marks the request sent; LoginSuccessful stands in for the server's yes
            // and clears it.
            m_Reducer.LoginSuccessful();
            Assert.True(m_Status.isLogin);
            Assert.False(m_Status.requestPending);
            AccountInfo carol = m_Status.accountList[0];
            // The name is stored in lower case, and passwordBit keeps the typed length, 7 for
            // "secret1", which is why the field then shows seven stars.
            Assert.Equal("carol", carol.username);
            Assert.Equal("e5e86212b9af265ceaa0d65f329d0f32", carol.md5Password);
            Assert.Equal(7, carol.passwordBit);
            Assert.Equal("*******", m_Status.password);
            // The node and nid of the selected server go to PlayerPrefs for the next start.
            Assert.Equal("sh1", PlayerPrefs.GetString("lastLogServerNode"));
            Assert.Equal(5, PlayerPrefs.GetInt("lastLogNid"));
            Assert.False(PlayerPrefs.HasKey("NotToRemeberPassword"));
            Assert.True(gc.warningAlert.gameObject.activeSelf);

            // Next time without "remember": the name stays listed, the hash is dropped from the file.
            m_Reducer.UpdateUserNameAndPassword("carol", "secret1");
            m_Reducer.UpdateRememberPassword(false);
            // Unticking stores "NotToRemeberPassword", which makes the reload read
            // rememberPassword as false; the key is deleted afterwards so later tests start
            // ticked.
            m_Reducer.LoginSuccessful();
            m_Status.accountList = null;
            m_Reducer.LoadAccountFromStoredFile();
            Assert.Equal("carol", m_Status.accountList[0].username);
            Assert.Equal("", m_Status.accountList[0].md5Password);
            Assert.Equal("", m_Status.password);
            Assert.False(m_Status.rememberPassword);
            PlayerPrefs.DeleteKey("NotToRemeberPassword");
            File.Delete(path);
        }

        [Fact]
        public void RememberedAccounts_RoundTripThroughTheFile()
        {
            string path = GameStatusManager.Inst().status.accountStorePath;
            if (File.Exists(path)) File.Delete(path);
            // Both keys are cleared so the load starts from the defaults.
            PlayerPrefs.DeleteKey("NotToRemeberPassword");
            PlayerPrefs.DeleteKey("LastLoggedUserName");
            m_Status.selectedAccount = null;

            // LoginWindowComponent.Start: no file yet.
            m_Reducer.LoadAccountFromStoredFile();
            Assert.Empty(m_Status.accountList);
            // With no file the list is empty and "remember" starts ticked.
            Assert.True(m_Status.rememberPassword);

            m_Reducer.AddOneAccount("Alice", "0cc175b9c0f1b6a831c399e269772661", 6);
            m_Reducer.AddOneAccount("bob", "92eb5ffee6ae2fec3ad71c777531578f", 8);
            // Logging in again as alice updates her entry and moves it to the front.
            m_Reducer.AddOneAccount("ALICE", "4a02f322253da9260b5e254daf8e5057", 7);
            Assert.Equal(new[] { "alice", "bob" }, m_Status.accountList.ConvertAll(a => a.username));
            Assert.True(File.Exists(path));
            // The name is not written to the file as plain text.
            Assert.DoesNotContain("alice", File.ReadAllText(path));

            // Next start: the file gives the same list, the most recent account is selected with a masked password.
            m_Status.accountList = null;
            m_Status.selectedAccount = null;
            m_Reducer.LoadAccountFromStoredFile();
            Assert.Equal(new[] { "alice", "bob" }, m_Status.accountList.ConvertAll(a => a.username));
            Assert.Equal("4a02f322253da9260b5e254daf8e5057", m_Status.accountList[0].md5Password);
            Assert.Equal(8, m_Status.accountList[1].passwordBit);
            Assert.Equal("alice", m_Status.username);
            // Seven stars, from alice's stored passwordBit of 7.
            Assert.Equal("*******", m_Status.password);

            // AccountItem: choosing bob, then removing him, clears the fields and the file entry.
            m_Reducer.SelectAccount("Bob");
            // "Bob" matches bob without regard to case; his passwordBit of 8 gives eight stars.
            Assert.Equal("********", m_Status.password);
            m_Reducer.RemoveAccout("BOB");
            Assert.Null(m_Status.selectedAccount);
            Assert.Equal("", m_Status.username);
            m_Status.accountList = null;
            m_Reducer.LoadAccountFromStoredFile();
            Assert.Equal(new[] { "alice" }, m_Status.accountList.ConvertAll(a => a.username));

            // A damaged file is dropped: no accounts, and the file is gone.
            File.WriteAllText(path, "not base64 at all\n");
            m_Status.selectedAccount = null;
            m_Reducer.LoadAccountFromStoredFile();
            Assert.Empty(m_Status.accountList);
            Assert.False(File.Exists(path));
        }
    }
}

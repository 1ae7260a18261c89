/*
 * A POST goes out through SmartHTTP on the controller that RideSetup.Game builds, and the
 * LocalServer answers it with HTML that cannot be parsed as JSON. MenuScreen.RunUntil then runs
 * frames until a fail callback has fired and the error report has reached the server. The test
 * then checks the report's JSON fields.
 */
using System.Text;
using LitJson;
using Tests.Game.Menus;
using Xunit;

namespace Tests.Game.Ride
{
    /// <summary>J30: a request whose reply cannot be read is reported to /api/v2/stuffs/error/log by SmartHTTP
    /// (ErrorReporter with CrashJsonBuilder.Helper's basic fields), and the caller's fail callback gets -1.</summary>
    [Collection("Unity")]
    public class ErrorReportTests
    {
        [Fact]
        public void UnreadableReplyIsReportedWithTheRequest()
        {
            using (LocalServer server = new LocalServer())
            {
                GameController gc = RideSetup.Game();
                server.Reply("/api/v2/match/gpoint", 200, "<html>gateway error</html>");
                // The body is 1110 characters: 1100 'g' plus the ten characters around them. That
                // is longer than 1024 on its own, so "POST|" plus stack plus body must be cut,
                // whatever the stack holds.
                string sentBody = "{\"gid\":\"" + new string('g', 1100) + "\"}";
                // Zero means neither callback has fired yet. The success callback would set 1, and
                // the fail callback stores its code.
                long failed = 0;
                gc.StartCoroutine(SmartHTTP.SmartHTTP.POST(NetworkController.manager.HttpReqUrl + "/api/v2/match/gpoint", "token-1",
                    Encoding.UTF8.GetBytes(sentBody), data => failed = 1, code => failed = code, null));

                // The report has to name the failing address, so that any other error report the
                // server sees is not counted.
                System.Predicate<string> ours = s => s.StartsWith("POST /api/v2/stuffs/error/log") && s.Contains("/api/v2/match/gpoint");
                Assert.True(MenuScreen.RunUntil(() => failed != 0 && server.Seen.Exists(ours)));
                Assert.Equal(-1, failed);
                string posted = Assert.Single(server.Seen.FindAll(ours));
                // The report's JSON begins at the first brace of the recorded request.
                JsonData report = JsonMapper.ToObject(posted.Substring(posted.IndexOf('{')));
                Assert.Equal(4242, (int)report["uid"]);
                Assert.Equal(UnityEngine.SystemInfo.operatingSystem, (string)report["os"]);
                Assert.Equal(1, (int)report["type"]);
                Assert.Equal(NetworkController.manager.HttpReqUrl + "/api/v2/match/gpoint", (string)report["addr"]);
                // method | stack | the request body, cut to 1024 characters
                string content = (string)report["content"];
                Assert.Equal(1024, content.Length);
                Assert.StartsWith("POST|", content);
                Assert.Contains("|{\"gid\":\"ggg", content);
            }
        }
    }
}

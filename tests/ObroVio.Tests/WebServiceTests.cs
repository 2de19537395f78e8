/*
 * Runs the plug-in's web calls against a VrpApi.Server started for each test and compares what the
 * server recorded or returned with ClientState and ServerState. Server reads run as coroutines on
 * ZNet.instance. Moderation logs go out through ClientState and are counted as the server records
 * them, under a lock on its list.
 */
using System.Text.Json.Nodes;
using ObroVio.Constants;

namespace ObroVio.Tests;

/// <summary>The web service jobs, against the stand-in service started here.</summary>
public class WebServiceTests : IDisposable
{
    /// <summary>
    /// xUnit creates a new instance for each test, so each test gets its own server, and Dispose
    /// stops it.
    /// </summary>
    private VrpApi.Server _server = VrpApi.Server.Start();

    public void Dispose() => _server.Stop();

    private static void Run(System.Collections.IEnumerator call)
    {
        _ = World.Plugin;
        // The assertions follow Run without stepping any frames, so they rely on the coroutine
        // having finished by then.
        ZNet.instance.StartCoroutine(call);
    }

    private int LogCount()
    {
        // The server's log list is read under its own lock because entries are added outside the
        // test's flow.
        lock (_server.Logs) return _server.Logs.Count;
    }

    [Fact]
    public void AModerationLogSentOnAClientReachesTheServiceWithoutInvisibleCharacters()
    {
        _ = World.Plugin;
        // The zero-width characters U+200B and U+2060 must be stripped from the player name, while
        // the quotes in the last argument arrive intact.
        ClientState.SendModerationLog("Astr\u200Bid\u2060", "7656", "Sword", "craft", "Bjorn", "said \"hi\"");

        World.FramesUntil(() => LogCount() == 1);

        JsonObject log = _server.Logs[0];
        Assert.Equal(("Astrid", "7656", "Sword", "craft", "Bjorn", "said \"hi\""),
            ((string)log["p"], (string)log["s"], (string)log["i"], (string)log["a"], (string)log["c"], (string)log["r"]));
    }

    [Fact]
    public void AtMostEightModerationLogsLeaveInOneBurst()
    {
        _ = World.Plugin;
        GameHost.Frame(1f);
        // Twenty logs queued in one frame: eight leave on the next frame and four more after half
        // a second. The rest follow on later frames in queue order, since Log19 lands last.
        for (int i = 0; i < 20; i++) ClientState.SendModerationLog("Astrid", "7656", "Log" + i, "craft", "Astrid", "");

        GameHost.Frame(0f);
        Assert.Equal(8, LogCount());
        GameHost.Frame(0.5f);
        Assert.Equal(12, LogCount());
        World.FramesUntil(() => LogCount() == 20);
        Assert.Equal("Log19", (string)_server.Logs[19]["i"]);
    }

    [Fact]
    public void EachServerReadFillsServerState()
    {
        Run(Api.ServerGetWhitelist());
        Run(Api.ServerGetGroups());
        Run(Api.ServerGetSkillcaps());
        Run(Api.ServerGetRecipes());
        Run(Api.ServerGetPieces());

        Assert.Equal(_server.Whitelist.Select(w => (string)w["charactername"]), ServerState.whitelist.Select(w => w.charactername));
        Assert.Equal(_server.Groups.Select(g => (string)g["craftgroup"]), ServerState.groups.Select(g => g.craftgroup));
        Assert.Equal(_server.Skills.Select(s => (int)s["cap"]), ServerState.skills.Select(s => s.cap));
        Assert.Equal((string)_server.Recipes[0]["itemName"], (string)JsonNode.Parse(ServerState.recipesraw)[0]["itemName"]);
        Assert.Equal((string)_server.Pieces[0]["itemName"], (string)JsonNode.Parse(ServerState.piecesraw)[0]["itemName"]);
        Assert.Equal(_server.Skills.Count, JsonNode.Parse(ServerState.skillsraw).AsArray().Count);
    }

    [Fact]
    public void AFailedRequestOrAnArrayThatDoesNotParseKeepsWhatWasThere()
    {
        Run(Api.ServerGetWhitelist());
        Run(Api.ServerGetGroups());
        // Copies are taken because later reads may replace the state lists.
        var whitelist = ServerState.whitelist.ToList();
        var groups = ServerState.groups.ToList();

        _server.Stop();
        string data = Path.Combine(World.ConfigDir, "baddata.json");
        // A numeric charactername inside the groups array makes the reply fail to parse.
        File.WriteAllText(data, "{\"groups\":[{\"charactername\":5}]}");
        _server = VrpApi.Server.Start(data);
        Run(Api.ServerGetGroups());
        _server.Stop();
        // With the server stopped, this request fails outright.
        Run(Api.ServerGetWhitelist());

        Assert.Equal(whitelist, ServerState.whitelist);
        Assert.Equal(groups, ServerState.groups);
    }

    [Fact]
    public void WhitelistAuthAddsTheCharacterAndPermadeathMarksItDead()
    {
        // isAuthenticating starts true and must be cleared once the call completes.
        var pending = new DbWhitelist { isAuthenticating = true };
        Run(Api.WhitelistAuth("7656", "Ragnhild", 7, 9, pending));

        Assert.False(pending.isAuthenticating);
        JsonObject added = Assert.Single(_server.Whitelist, w => (string)w["charactername"] == "Ragnhild");
        Assert.Equal((7, 9, "7656", false), ((int)added["pid"], (int)added["cid"], (string)added["steamid"], (bool)added["permadeath"]));

        var record = new DbWhitelist { steamid = "7656", charactername = "Ragnhild", pid = 7, cid = 9 };
        // Permadeath must set the flag both on the record passed in and on the server's stored
        // entry.
        Run(Api.WhitelistPermadeath(record));

        Assert.True(record.permadeath);
        Assert.True((bool)added["permadeath"]);
    }
}

/*
 * Covers smaller parts of the plug-in: the name other players see, the admin check, routed RPC
 * packet reading, position formatting, case-insensitive string helpers, keyboard shortcuts, the
 * moderation log's JSON and the reference-counted bundle cache. It also covers the
 * dedicated-server check. Tests that change shared state (profile name, admin grant, pressed keys,
 * graphics device type) restore it in finally blocks, because every test runs in one world.
 */
using BepInEx.Configuration;
using ObroVio.Constants;
using ObroVio.Handlers;
using UnityEngine;
using UnityEngine.Rendering;

namespace ObroVio.Tests;

public class PlayerNameTests
{
    [Fact]
    public void AnAnonymousPlayerShowsTheSecretNameOthersTheirOwn()
    {
        // Only a player whose ZDO has isAnonymous set shows its secretName. The other player's
        // secretName is ignored, and a name with no matching player comes back unchanged.
        Player masked = World.SpawnPlayer(0f);
        masked.m_name = "Sigrun";
        masked.m_nview.GetZDO().Set("isAnonymous", true);
        masked.m_nview.GetZDO().Set("secretName", "The Hooded One");
        Player open = World.SpawnPlayer(0f);
        open.m_name = "Bjorn";
        open.m_nview.GetZDO().Set("secretName", "Unused");

        Assert.Equal("The Hooded One", ClientState.GetDisplayName("Sigrun"));
        Assert.Equal("Bjorn", ClientState.GetDisplayName("Bjorn"));
        Assert.Equal("Nobody", ClientState.GetDisplayName("Nobody"));
    }

    [Fact]
    public void AdminNeedsTheServersGrantAndAListedNameIgnoringCaseAndSpaces()
    {
        _ = World.Plugin;
        PlayerProfile profile = Game.instance.m_playerProfile;
        string name = profile.m_playerName;
        try
        {
            // The padded, lowercase name fails until GrantAdmin(true) and passes afterwards. A
            // different name still fails with the grant, so both conditions are required.
            profile.m_playerName = " admin ";
            Assert.False(ClientState.isAdmin());
            GameHost.GrantAdmin(true);
            Assert.True(ClientState.isAdmin());
            profile.m_playerName = "Astrid";
            Assert.False(ClientState.isAdmin());
        }
        finally
        {
            profile.m_playerName = name;
            GameHost.GrantAdmin(false);
        }
    }
}

public class RoutedRpcDataTests
{
    /// <summary>
    /// Builds a package holding exactly the given bytes. It serves as an expected payload and as a
    /// target pre-filled with old data.
    /// </summary>
    private static ZPackage Parameters(params byte[] bytes) => new(bytes);

    [Fact]
    public void DeserializeFromReadsTheFieldsInOrderAndClearEmptiesThem()
    {
        // Written in the order DeserializeFrom reads: message id, sender peer, target peer, target
        // ZDO, method hash, then the parameter package.
        var source = new ZPackage();
        source.Write(11L);
        source.Write(22L);
        source.Write(33L);
        source.Write(new ZDOID(44L, 55u));
        source.Write(66);
        source.Write(Parameters(1, 2, 3));
        // Rewinds so reading starts at the first field.
        source.SetPos(0);
        var data = new ZRoutedRpc.RoutedRPCData();

        data.DeserializeFrom(ref source);

        Assert.Equal((11L, 22L, 33L, 44L, 55u, 66), (data.m_msgID, data.m_senderPeerID, data.m_targetPeerID, data.m_targetZDO.UserID, data.m_targetZDO.ID, data.m_methodHash));
        Assert.Equal(new byte[] { 1, 2, 3 }, data.m_parameters.GetArray());
        // The parameter package's reader starts at position 0, so its first byte is 1.
        Assert.Equal(1, data.m_parameters.m_reader.ReadByte());

        // Clear must zero every field and leave the parameter package empty.
        data.Clear();

        Assert.Equal((0L, 0L, 0L, 0L, 0u, 0), (data.m_msgID, data.m_senderPeerID, data.m_targetPeerID, data.m_targetZDO.UserID, data.m_targetZDO.ID, data.m_methodHash));
        Assert.Empty(data.m_parameters.GetArray());
    }

    [Theory]
    [InlineData(0, new byte[] { 9, 9 }, new byte[0])]             // no length: the target is emptied
    [InlineData(1000, new byte[] { 7, 8, 9 }, new byte[] { 7, 8, 9 })] // a length past the end reads what is there
    [InlineData(2, new byte[] { 7, 8, 9 }, new byte[] { 7, 8 })]   // the old contents are replaced
    public void ReadPackageToReplacesTheTargetWithTheLengthPrefixedBytes(int length, byte[] bytes, byte[] expected)
    {
        var source = new ZPackage();
        // An int length prefix followed by raw bytes through the underlying BinaryWriter, so the
        // bytes carry no prefix of their own.
        source.Write(length);
        source.m_writer.Write(bytes);
        source.SetPos(0);
        // Six bytes of old contents that must be gone in every case.
        ZPackage target = Parameters(1, 2, 3, 4, 5, 6);

        source.ReadPackageTo(ref target);

        Assert.Equal(expected, target.GetArray());
    }
}

public class SmallHelperTests
{
    [Fact]
    public void FormatPosRoundsAndGivesXThenZThenY()
    {
        // Each component is rounded and the order is x, z, y: 1.4 gives 1, -6.8 gives -7, 2.6
        // gives 3, hence "1 -7 3".
        Assert.Equal("1 -7 3", MessageFormat.FormatPos(new Vector3(1.4f, 2.6f, -6.8f)));
    }

    [Fact]
    public void StringExtensionsIgnoreCaseAndHandleNull()
    {
        Assert.True("Flower Wine".ContainsIgnoreCase("WINE"));
        // Extension methods can be called on a null string. A null receiver contains nothing, and
        // two nulls count as equal.
        Assert.False(((string)null).ContainsIgnoreCase("wine"));
        Assert.True("BEER".EqualsIgnoreCase("beer"));
        Assert.True(((string)null).EqualsIgnoreCase(null));
        Assert.False("beer".EqualsIgnoreCase(null));
    }

    [Fact]
    public void AShortcutFiresOnItsFrameWithEveryModifierHeld()
    {
        var shortcut = new KeyboardShortcut(KeyCode.K, KeyCode.LeftShift);
        try
        {
            Input.SetKey(KeyCode.K, true);
            // K alone does not fire while the LeftShift modifier is up.
            Assert.False(shortcut.IsKeyDown());
            Input.SetKey(KeyCode.LeftShift, true);
            Assert.True(shortcut.IsKeyDown());
            // After a frame passes the press is no longer on its first frame, so IsKeyDown turns
            // false while IsKeyHeld stays true.
            GameHost.Frame(0f);
            Assert.False(shortcut.IsKeyDown());
            Assert.True(shortcut.IsKeyHeld());
            // A shortcut of KeyCode.None is never held.
            Assert.False(new KeyboardShortcut(KeyCode.None).IsKeyHeld());
        }
        finally
        {
            Input.SetKey(KeyCode.K, false);
            Input.SetKey(KeyCode.LeftShift, false);
        }
    }

    [Fact]
    public void DbLogToJsonWritesMAsANumberAndEscapesQuotesInR()
    {
        var log = new DbLog { m = 1, p = "Astrid", a = "say", r = "say \"hi\"" };
        // Fields come out in the order p, s, m, i, a, b, c, r. Unset strings are written as "", m
        // as a bare number, and quotes in r are backslash-escaped.
        Assert.Equal("{\"p\":\"Astrid\",\"s\":\"\",\"m\":1,\"i\":\"\",\"a\":\"say\",\"b\":\"\",\"c\":\"\",\"r\":\"say \\\"hi\\\"\"}", log.ToJson());
        // A null r is written as an empty string.
        Assert.EndsWith("\"r\":\"\"}", new DbLog { r = null }.ToJson());
    }

    [Fact]
    public void BundleCacheLoadsOncePerPathAndUnloadsOnTheLastRelease()
    {
        _ = World.Plugin;
        // A short key and a path resolve to the same cached bundle. The lowercase key used in
        // Release also matches it.
        AssetBundle first = BundleCache.Acquire("GoldBundle");
        AssetBundle second = BundleCache.Acquire("Meldevia-ObroVio/Assets/gold");
        Assert.Same(first, second);
        GameObject tankard = first.LoadAsset<GameObject>("TankardGold");

        // Two acquires need two releases: the bundle stays loaded after the first and is unloaded
        // after the second, yet the asset loaded from it survives.
        BundleCache.Release("goldbundle");
        Assert.True(first);
        BundleCache.Release("goldbundle");
        Assert.False(first);
        Assert.True(tankard);
        // An unknown key yields null, and releasing it does not throw.
        Assert.Null(BundleCache.Acquire("nosuchbundle"));
        BundleCache.Release("nosuchbundle");
        string late = Path.Combine(World.ConfigDir, "latebundle");
        // A failed lookup is not remembered: once the file exists, the same path loads.
        Assert.Null(BundleCache.Acquire(late));
        File.WriteAllText(late, "LateMead ItemDrop\n");
        Assert.NotNull(BundleCache.Acquire(late));
        BundleCache.Release(late);
    }

    [Fact]
    public void IsDedicatedFollowsTheGraphicsDevice()
    {
        _ = World.Plugin;
        try
        {
            // A Null graphics device counts as dedicated and Vulkan does not. Env.IsDedicated is
            // re-read each time, since the switch is seen at once.
            SystemInfo.graphicsDeviceType = GraphicsDeviceType.Null;
            Assert.True(Env.IsDedicated);
            SystemInfo.graphicsDeviceType = GraphicsDeviceType.Vulkan;
            Assert.False(Env.IsDedicated);
        }
        finally
        {
            SystemInfo.graphicsDeviceType = GraphicsDeviceType.Null;
        }
    }
}

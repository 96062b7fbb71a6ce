/*
 * Each test constructor points the engine at a new temporary folder and sets a ConfigParser at
 * language index 0, and Dispose restores every static value a test changes. Each test writes the
 * text, JSON or comma-separated files DataMgr reads, runs one of its loaders (reloadLanguage,
 * loadStaticData, preConfig), then checks the look-ups. The shared writeTables and Props give the
 * static-data tests a complete, small set of tables whose records link to one another.
 */
using System;
using System.Collections;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityStandIn;
using Xunit;

// DataMgr's localisation, saved files and static-data look-ups, on small files written into fresh
// StreamingAssets and persistent folders. DataMgr is static: each test sets what it reads.
public class DataMgrTests : IDisposable
{
    readonly string mRoot, mData, mSaved;
    /// <summary>
    /// Field initializers run before the constructor body, so these hold the engine's values from
    /// before the reset and the path changes, for Dispose to put back.
    /// </summary>
    readonly string[] mPaths = { Engine.AssetsPath, Engine.StreamingAssetsPath, Engine.PersistentDataPath };
    readonly string mHost = DataMgr.mainHostIP;
    /// <summary>
    /// preConfig overwrites mainHostIP from dns.txt and one test sets both load times, so all three
    /// are saved here and restored in Dispose.
    /// </summary>
    readonly long mPly = HttpHandler.plyTop10LoadTime, mClan = HttpHandler.clanTop10LoadTime;

    public DataMgrTests()
    {
        Engine.Reset();
        // A new GUID in "N" form (32 hex digits) gives each test its own folder, so files left by
        // one test never reach another.
        mRoot = Path.Combine(Path.GetTempPath(), "datamgr-" + Guid.NewGuid().ToString("N"));
        mData = Path.Combine(mRoot, "StreamingAssets");
        mSaved = Path.Combine(mRoot, "persistent");
        Directory.CreateDirectory(mData);
        Directory.CreateDirectory(mSaved);
        Engine.AssetsPath = Path.Combine(mRoot, "Resources");
        Engine.StreamingAssetsPath = mData;
        Engine.PersistentDataPath = mSaved;
        DataMgr.cfg = new GameObject("cfg").AddComponent<ConfigParser>();
        // Index 0 selects lang/en.txt, as the first test shows.
        DataMgr.cfg.lanIndex = 0;
    }

    public void Dispose()
    {
        Engine.Reset();
        Engine.AssetsPath = mPaths[0];
        Engine.StreamingAssetsPath = mPaths[1];
        Engine.PersistentDataPath = mPaths[2];
        DataMgr.mainHostIP = mHost;
        HttpHandler.plyTop10LoadTime = mPly;
        HttpHandler.clanTop10LoadTime = mClan;
        // Recursive, so the lang subfolder and all written files go too.
        Directory.Delete(mRoot, true);
    }

    static void write(string dir, string name, string text)
    {
        string path = Path.Combine(dir, name);
        // Creates any subfolder in the name, so "lang/en.txt" can be written straight away.
        Directory.CreateDirectory(Path.GetDirectoryName(path));
        File.WriteAllText(path, text);
    }

    // Every table, empty but for props, weapons, maps, combines, auras and VIP props.
    void writeTables(string props)
    {
        // These tables hold no records but must exist: a later test deletes gems.txt and
        // loadStaticData then fails.
        foreach (string name in new[] { "gems.txt", "cards.txt", "bullets.txt", "saleables.txt", "flagshapes.txt", "flagstyles.txt", "flagsigils.txt" })
            write(mData, name, "{}");
        write(mData, "props.txt", props);
        write(mData, "weapons.txt", "{\"800\": {\"damage\": 40}}");
        // Keys are out of order, and map(0) still gives "valley", so maps are looked up by key,
        // not by file order; "nameLoacted" names a language key that resolves to "Valley".
        write(mData, "maps.txt", "{\"1\": {\"name\": \"hills\"}, \"0\": {\"name\": \"valley\", \"nameLoacted\": \"map_valley\"}}");
        // Combine 701 has no target, so isCombineable rejects it; 700 repeats 500 to show items
        // keep order and duplicates.
        write(mData, "combines.txt", "{\"700\": {\"target\": 800, \"items\": [500, 600, 500], \"nums\": [1, 2, 3]}, \"701\": {\"items\": [500, 500, 500]}}");
        write(mData, "auras.txt", "{\"5\": {\"name\": \"aura_shield\", \"color\": \"0,1,0,1\", \"positive\": true}}");
        write(mData, "vipprops.txt", "{\"100\": 2}");
        write(mData, "lang/en.txt", "TankName=Tiger\nmap_valley=Valley\naura_shield=Shield\n");
    }

    /// <summary>
    /// Prop 100 names the language key TankName, which en.txt turns into "Tiger"; 500 and 600 exist
    /// only as combine items, and 800's type must match the weapon slot.
    /// </summary>
    const string Props = "{\"100\": {\"type\": \"mesh\", \"level\": 2, \"localName\": \"TankName\", \"default\": true},"
        + " \"300\": {\"type\": \"lacquer\", \"color\": \"1,0,0,1\"}, \"500\": {\"type\": \"material\"}, \"600\": {\"type\": \"material\"},"
        + " \"700\": {\"type\": \"combine\"}, \"800\": {\"type\": \"weapon_awp\"}}";

    [Fact]
    public void LocalString_GivesTheTextOfTheChosenLanguage_OrTheKeyItself()
    {
        // In order: a "#" line is a comment, so its key stays unknown; only the first '=' splits,
        // so Title keeps "Tank=War"; the written backslash-n becomes a newline; CRLF endings and
        // the blank line are dropped; the two LoadingText lines give loadingTextNum 2.
        write(mData, "lang/en.txt", "# Hidden=no\r\nRoom=Room\r\nTitle=Tank=War\r\nTwoLines=a\\nb\r\n\r\nLoadingText0=x\r\nLoadingText1=y\r\n");
        write(mData, "lang/cn.txt", "Room=房间\n");

        DataMgr.reloadLanguage();
        Assert.Equal("Tank=War", DataMgr.localString("Title"));
        Assert.Equal("a\nb", DataMgr.localString("TwoLines"));
        Assert.Equal("# Hidden", DataMgr.localString("# Hidden"));
        Assert.Equal("NoSuchKey", DataMgr.localString("NoSuchKey"));
        Assert.Null(DataMgr.localString(null));
        Assert.Equal(2, DataMgr.loadingTextNum);

        // Index 2 selects cn.txt; Title, missing there, gives the key back, so no English fallback
        // is used.
        DataMgr.cfg.lanIndex = 2;
        DataMgr.reloadLanguage();
        Assert.Equal("cn", DataMgr.lanName);
        Assert.Equal("房间", DataMgr.localString("Room"));
        Assert.Equal("Title", DataMgr.localString("Title"));

        // An index past the known languages falls back to English.
        DataMgr.cfg.lanIndex = 9;
        DataMgr.reloadLanguage();
        Assert.Equal("Tank=War", DataMgr.localString("Title"));
    }

    // The shipped files hold a line for each key the screens ask for (kill streaks 3-10, ranks up to maxRankLevel), in each language.
    [Fact]
    public void ShippedLanguageFiles_HoldTheKeysTheScreensShow()
    {
        Scenes.Setup(mSaved);	// the shipped files
        // Range(3, 8) yields serialkill3 to serialkill10, and Range(2, maxRankLevel - 1) yields
        // level2name up to the maxRankLevel one.
        var keys = new[] { "newpass", "clanname", "Emailempty", "Passwordempty", "Passwordsarenotsame", "Youget{0}countitem{1}",
            "equip:{0}%chancecriticaldamage{1}", "equip:{0}%chancevempirehp{1}", "equip:{0}%chancepenetration{1}", "equip:{0}%chanceaura{1}",
            "capturedtheflag", "caughttheflag", "droppedtheflag", "returnedtheflag", "CongratulationsLevelup", "ReleaseToShoot",
            "gamewillrestartin{0}seconds", "havenewversionupdate", "laterupdate", "shareupdate", "storeUpdate", "gamecenterloginfailed",
            "You have try too many times." }.Concat(Enumerable.Range(3, 8).Select(n => "serialkill" + n))
            .Concat(Enumerable.Range(2, DataMgr.maxRankLevel - 1).Select(n => "level" + n + "name"));
        // The four language indices, 0 to 3.
        for (int lan = 0; lan < 4; lan++)
        {
            DataMgr.cfg.lanIndex = lan;
            DataMgr.reloadLanguage();
            foreach (string key in keys)
                Assert.True(DataMgr.localString(key) != key && string.Format(DataMgr.localString(key), 1, 2, 3, 4).Length > 0, DataMgr.lanName + ": " + key);
        }
    }

    [Fact]
    public void SavedTextFiles_WriteReadDelete_AndPatchKnowsOnlyRecordedFiles()
    {
        // A file that was never written reads as null.
        Assert.Null(DataMgr.readTextFileOnMobile("top10.txt"));
        DataMgr.writeTextFileOnMobile("lang/en.txt", "a");
        // A second write replaces the text, not appends to it.
        DataMgr.writeTextFileOnMobile("lang/en.txt", "b=1");
        Assert.Equal("b=1", DataMgr.readTextFileOnMobile("lang/en.txt"));
        DataMgr.deleteTextFileOnMobile("lang/en.txt");
        Assert.Null(DataMgr.readTextFileOnMobile("lang/en.txt"));
        // Deleting a file that is already gone must not throw.
        DataMgr.deleteTextFileOnMobile("lang/en.txt");

        // Before patch.txt exists no file counts as patched.
        Assert.Null(DataMgr.patch("props.txt"));
        // As HttpHandler records a downloaded file.
        DataMgr.writeTextFileOnMobile("patch.txt", new Hashtable { { "props.txt", "0123abcd" } }.toJson());
        Patch p = DataMgr.patch("props.txt");
        Assert.Equal(("props.txt", "0123abcd"), (p.key, p.md5));
        // Only keys recorded in patch.txt give a Patch.
        Assert.Null(DataMgr.patch("maps.txt"));
    }

    [Fact]
    public void StaticData_LooksUpRecordsByTemplate_WithLinkedPropsAndLocalisedNames()
    {
        writeTables(Props);
        // Language is loaded before the tables so localName resolves to "Tiger".
        DataMgr.reloadLanguage();
        Assert.True(DataMgr.loadStaticData());

        PropData tank = DataMgr.prop(100);
        Assert.Equal((100, 2, "mesh", "Tiger"), (tank.tmpl, tank.level, tank.type, tank.localName));
        Assert.Null(DataMgr.prop(999));
        Assert.True(DataMgr.isDefaultProp(100));
        Assert.False(DataMgr.isDefaultProp(300));
        Assert.Equal(Color.red, DataMgr.lacquerColor(300));
        // A prop that is not a lacquer gives white.
        Assert.Equal(Color.white, DataMgr.lacquerColor(100));
        Assert.Equal(40f, DataMgr.weapon(800).damage);
        // Prop 100 has no weapons.txt record, so no weapon.
        Assert.Null(DataMgr.weapon(100));
        Assert.Equal(2, DataMgr.VIPProps[100]);

        Assert.Equal(2, DataMgr.mapCount);
        Assert.Equal(("valley", "Valley"), (DataMgr.map(0).name, DataMgr.map(0).nameLoacted));
        Assert.Equal("hills", DataMgr.map(1).name);

        Combine c;
        Assert.True(DataMgr.isCombineable(700, out c));
        // The combine points at the same PropData instances the prop table holds.
        Assert.Same(DataMgr.prop(800), c.target);
        Assert.Equal(new[] { DataMgr.prop(500), DataMgr.prop(600), DataMgr.prop(500) }, c.items);
        Assert.Equal(new[] { 1, 2, 3 }, c.nums);
        Assert.False(DataMgr.isCombineable(701, out c));
        Assert.False(DataMgr.isCombineable(100, out c));

        Assert.Equal(("Shield", true), (DataMgr.aura(5).name, DataMgr.aura(5).positive));
        // "0,1,0,1" is read as r, g, b, a, giving Color.green; an unknown aura gives white.
        Assert.Equal(Color.green, DataMgr.energyColor(5));
        Assert.Equal(Color.white, DataMgr.energyColor(6));

        // The equipped props fill the slot of their type; types without a slot are left out.
        DataMgr.gameServer = new GameObject("GameServer").AddComponent<GameServer>();
        DataMgr.gameServer.usedProps.AddRange(new[] { 800, 500, 100, 300 });
        // Of 800, 500, 100, 300: mesh 100 fills slot 0, weapon 800 slot 2, lacquer 300 slot 3;
        // material 500 has no slot and is dropped, and the other seven of the ten slots stay 0.
        Assert.Equal(new[] { 100, 0, 800, 300, 0, 0, 0, 0, 0, 0 }, DataMgr.props());
    }

    [Fact]
    public void StaticData_PatchedCopiesWin_AndABadFileKeepsThePreviousTables()
    {
        writeTables(Props);
        // A copy in the persistent folder replaces the whole table, not single records: prop 300,
        // only in StreamingAssets, is gone.
        write(mSaved, "props.txt", "{\"100\": {\"type\": \"mesh\", \"level\": 7}}");
        Assert.True(DataMgr.loadStaticData());
        Assert.Equal(7, DataMgr.prop(100).level);
        Assert.Null(DataMgr.prop(300));

        // Malformed JSON in a patched copy fails the whole load.
        write(mSaved, "cards.txt", "{oops");
        Assert.False(DataMgr.loadStaticData());
        File.Delete(Path.Combine(mSaved, "cards.txt"));
        // With the bad copy removed, a missing shipped table fails the load as well.
        File.Delete(Path.Combine(mData, "gems.txt"));
        Assert.False(DataMgr.loadStaticData());
        // After both failures the tables of the last good load remain.
        Assert.Equal(7, DataMgr.prop(100).level);
        Assert.Equal(2, DataMgr.mapCount);
    }

    [Fact]
    public void PreConfig_LoadsTheSavedFiles_Top10LoadTimesComparableAsLong()
    {
        DataMgr.gameServer = null;
        DataMgr.preConfig();
        // With no saved files the lists are empty and the md5 is "", not null.
        Assert.Empty(DataMgr.top10);
        Assert.Empty(DataMgr.serverConfig);
        Assert.Equal("", DataMgr.serverConfigMd5);
        Assert.False(DataMgr.isChatBlock(5));

        string config = "{\"patchUrl\": \"http://127.0.0.1/patch/\"}";
        write(mSaved, "config.txt", config);
        // As HttpHandler saves the lists.
        write(mSaved, "top10.txt", new Hashtable { { "plyTop10LoadTime", 1700000000123L }, { "clanTop10LoadTime", 1700000000456L },
            { "plyTop10", new ArrayList() } }.toJson());
        write(mSaved, "chatblocks.txt", "5,7");
        write(mSaved, "dns.txt", "10.0.0.9");
        DataMgr.gameServer = null;
        DataMgr.preConfig();

        // SubMenu only fetches the list again when the server's load time differs from the saved one.
        HttpHandler.plyTop10LoadTime = 1700000000123L;
        HttpHandler.clanTop10LoadTime = 1700000000456L;
        // long.Equals is true only for a boxed long, so this fails if top10 kept the value as int
        // or double.
        Assert.True(HttpHandler.plyTop10LoadTime.Equals(DataMgr.top10["plyTop10LoadTime"]));
        Assert.True(HttpHandler.clanTop10LoadTime.Equals(DataMgr.top10["clanTop10LoadTime"]));
        Assert.Equal("http://127.0.0.1/patch/", DataMgr.serverConfig.stringValue("patchUrl"));
        // The md5 is of the exact text of config.txt.
        Assert.Equal(Utility.md5Encode(config), DataMgr.serverConfigMd5);
        Assert.Equal("10.0.0.9", DataMgr.mainHostIP);
        Assert.True(DataMgr.isChatBlock(7));
        DataMgr.addChatBlock(9);
        DataMgr.removeChatBlock(5);
        DataMgr.saveChatBlocks();
        // After adding 9 and removing 5 the saved list is "7,9", keeping order.
        Assert.Equal("7,9", DataMgr.readTextFileOnMobile("chatblocks.txt"));
    }
}

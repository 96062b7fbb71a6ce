/*
 * Round-trips Hashtables through toJson and hashtableFromJson and checks the typed readers
 * intValue, longValue, floatValue, boolValue and stringValue. The constructor switches to a
 * comma-decimal culture before each test, and Dispose restores the saved one. Any number written
 * or parsed with the current culture would therefore show up as a wrong value here.
 */
using System;
using System.Collections;
using System.Globalization;
using Xunit;

// The JSON round trip and value readers the HTTP replies and saved files go through, under a
// comma-decimal culture so that culture-bound parsing shows.
public class MiniJsonTests : IDisposable
{
    /// <summary>
    /// Captured when the field is initialised, before the constructor changes the culture, so
    /// Dispose can restore it.
    /// </summary>
    readonly CultureInfo mCulture = CultureInfo.CurrentCulture;

    public MiniJsonTests() { CultureInfo.CurrentCulture = new CultureInfo("de-DE"); }

    public void Dispose() { CultureInfo.CurrentCulture = mCulture; }

    [Fact]
    public void HashtableFromJson_IsNullForAnythingButAJsonObject()
    {
        // HttpHandler ignores replies that do not parse.
        foreach (string bad in new[] { null, "", "not json", "{\"a\":", "{} x", "[1, 2]", "42", "\"s\"" })
            Assert.Null(bad.hashtableFromJson());
        // An empty object parses to an empty table, not null.
        Assert.Empty("{}".hashtableFromJson());
    }

    [Fact]
    public void RoundTrip_KeepsTextAndShapes_WholeNumbersComeBackExact()
    {
        string name = "坦克 \"ace\" \\ a/b\nline";
        Hashtable t = new Hashtable {
            { "name", name }, { "uin", 12345 }, { "flag", 0x0FEDCBA987654321L }, { "rank", 0.6f }, { "ok", true },
            { "list", new ArrayList { 1, "a" } }, { "patch", new Hashtable { { "props.txt", "md5" }, { "n", 2 } } } };

        Hashtable back = t.toJson().hashtableFromJson();

        Assert.Equal(name, back["name"]);
        // Whole numbers come back as long, whatever type went in.
        Assert.Equal(12345L, back["uin"]);
        Assert.Equal(0x0FEDCBA987654321L, back.longValue("flag"));	// a clan flag: 60 bits, past a double's 53
        Assert.Equal(0.6f, back.floatValue("rank"));
        Assert.Equal(true, back["ok"]);
        // Array items follow the same rule: 1 comes back as 1L.
        Assert.Equal(new ArrayList { 1L, "a" }, (ArrayList)back["list"]);
        // HttpHandler reads a nested object as text and parses it again.
        Hashtable patch = back.stringValue("patch").hashtableFromJson();
        Assert.Equal("md5", patch.stringValue("props.txt"));
        Assert.Equal(2, patch.intValue("n"));
    }

    [Fact]
    public void ValueReaders_ConvertDoublesAndNumericStrings_AndAnswerEmptyForAMissingKey()
    {
        Hashtable t = "{\"d\": 3, \"big\": 1700000000123, \"s\": \"42\", \"f\": \"1.5\", \"x\": 1.5, \"b\": true, \"bs\": \"true\", \"b1\": \"1\", \"b0\": 0}".hashtableFromJson();

        Assert.Equal(3, t.intValue("d"));
        // Numeric strings are parsed, so "42" reads as 42.
        Assert.Equal(42, t.intValue("s"));
        Assert.Equal(1700000000123L, t.longValue("big"));
        Assert.Equal(42L, t.longValue("s"));
        Assert.Equal(1.5f, t.floatValue("f"));
        Assert.Equal(3f, t.floatValue("d"));
        Assert.True(t.boolValue("b") && t.boolValue("bs") && t.boolValue("b1"));
        Assert.False(t.boolValue("b0"));
        Assert.Equal("42", t.stringValue("s"));
        // A number read as a string keeps the dot whatever the culture.
        Assert.Equal("1.5", t.stringValue("x"));
        // HttpHandler: stringValue("needupdate").ToLower().Equals("true").
        Assert.Equal("true", t.stringValue("b").ToLower());

        // A missing key gives 0, false or null rather than throwing.
        Assert.Equal(0, t.intValue("none"));
        Assert.Equal(0L, t.longValue("none"));
        Assert.Equal(0f, t.floatValue("none"));
        Assert.False(t.boolValue("none"));
        Assert.Null(t.stringValue("none"));
    }
}

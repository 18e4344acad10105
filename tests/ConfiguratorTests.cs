/*
 * Drives the configurator as the game does, through the game's stand-in, each test in a new game
 * folder, and reads the results where a user finds them: the printed window, the .cfg files,
 * LogOutput.log and the mods' fields.
 */
using System;
using System.IO;
using BepInEx.Bootstrap;
using Game;
using UnityEngine;
using Xunit;

// The stand-ins keep their state in statics.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Each test builds a new Host in its own folder; calling Start twice in one test stands for
/// restarting the game over the same files.
/// </summary>
public class ConfiguratorTests : IDisposable
{
    private const string ColorGuid = "modauthor.pikuniku.pikucolor";
    /// <summary>
    /// xUnit makes a new instance for each test, so each test gets its own empty folder, 32 hex
    /// digits after "piku-".
    /// </summary>
    private readonly string dir = Path.Combine(Path.GetTempPath(), "piku-" + Guid.NewGuid().ToString("N"));
    private Host game;
    /// <summary>
    /// The output of the last command, which Control and the asserts search.
    /// </summary>
    private string shown;

    /// <summary>
    /// Every test creates this folder, either through Host or by writing a .cfg before Start, so
    /// the recursive delete always finds it.
    /// </summary>
    public void Dispose()
    {
        Directory.Delete(dir, true);
    }

    private void Start()
    {
        // The Host constructor clears Chainloader.PluginInfos and LogOutput.log and then runs
        // Awake and the Start coroutines, so a second call starts afresh from the files on disk.
        game = new Host(dir);
    }

    private string Do(string command)
    {
        shown = game.Run(command);
        return shown;
    }

    // Number of the first control at or below the first line holding 'after' whose line holds 'what'.
    private int Control(string after, string what)
    {
        // Only control lines start with "[" once trimmed, as "[n] text"; window titles start with
        // "==" and labels with their own text.
        string[] lines = shown.Split('\n');
        int i = Array.FindIndex(lines, delegate(string l) { return l.Contains(after); });
        Assert.True(i >= 0, after + " is not shown in:\n" + shown);
        for (; i < lines.Length; i++)
        {
            string l = lines[i].Trim();
            if (l.StartsWith("[") && l.Contains(what))
                return int.Parse(l.Substring(1, l.IndexOf(']') - 1));
        }
        throw new Exception(what + " is not shown below " + after + " in:\n" + shown);
    }

    private int Control(string what)
    {
        // Finds the first control whose line also holds the anchor text, such as a page button
        // named by its title.
        return Control(what, what);
    }

    private string Cfg(string guid)
    {
        return File.ReadAllText(Path.Combine(dir, "BepInEx", "config", guid + ".cfg"));
    }

    private PikuColor ColorMod()
    {
        // PluginInfos is refilled by each Host, so this gives the instance of the latest start.
        return (PikuColor)Chainloader.PluginInfos[ColorGuid].Instance;
    }

    private void OpenPage(string title)
    {
        Do("key F8");
        Do("click " + Control(title));
        // A page's header shows its title followed by three spaces and its GUID in brackets.
        Assert.Contains(title + "   [", shown);
    }

    [Fact]
    public void StartBindsTheGeneralSettingsAndBuildsThePages()
    {
        Start();
        string cfg = Cfg("local.pikuniku.configurator");
        Assert.Contains("OpenKey = F8", cfg);
        Assert.Contains("ShowCursorWhileOpen = True", cfg);
        Assert.Contains("ModsWithoutConfig = " + ColorGuid, cfg);
        // The mod with no config gets a Saved section in the configurator's own file.
        Assert.Contains("[Saved." + ColorGuid + "]", cfg);
    }

    [Fact]
    public void OpenKeyOpensAndClosesTheWindowWhichStaysOnScreen()
    {
        Start();
        // Opening puts the window at 40, 40, shows the cursor and unlocks it.
        Assert.Contains("== Piku Configurator  (F8 to close) ==  at 40, 40", Do("key F8"));
        Assert.Contains("cursor: visible, None", shown);
        Assert.Contains("at 1160, 660", Do("drag 5000 5000"));
        Assert.DoesNotContain("==", Do("key F8"));
        Assert.Contains("cursor: hidden, Locked", shown);
    }

    [Fact]
    public void CursorIsLeftAloneWhileShowCursorWhileOpenIsOff()
    {
        // Written before Start so that Bind reads "false"; Convert.ChangeType parses bool text
        // without regard to case.
        Directory.CreateDirectory(Path.Combine(dir, "BepInEx", "config"));
        File.WriteAllText(Path.Combine(dir, "BepInEx", "config", "local.pikuniku.configurator.cfg"),
            "[General]\nShowCursorWhileOpen = false\n");
        Start();
        Assert.Contains("cursor: hidden, Locked", Do("key F8"));
        // Set by hand, so the check after closing shows that the plugin leaves the cursor as it
        // finds it in this mode.
        Cursor.visible = true;
        Assert.Contains("cursor: visible, Locked", Do("key F8"));
    }

    [Fact]
    public void PagesAreSortedAClickShowsOneAndRefreshFollowsModsWithoutConfig()
    {
        Start();
        Do("key F8");
        // Page buttons are expected in name order: Hat Shop, Piku Color, Piku Configurator.
        Assert.True(shown.IndexOf("] Hat Shop") < shown.IndexOf("] Piku Color"));
        Assert.True(shown.IndexOf("] Piku Color") < shown.IndexOf("] Piku Configurator"));
        Do("click " + Control("Piku Configurator"));
        Assert.Contains("Piku Configurator   [local.pikuniku.configurator]", shown);
        Assert.DoesNotContain("Saved.", shown);

        // "text n " splits into three words, the last empty, so the field is cleared.
        Do("text " + Control("ModsWithoutConfig", "text:") + " ");
        Do("click " + Control("Refresh list"));
        Assert.DoesNotContain("Piku Color", shown);
        Do("click " + Control("Piku Configurator"));
        // The third split part keeps its leading space, so the list is given with odd case, spaces
        // and empty items, which the refresh is expected to ignore.
        Do("text " + Control("ModsWithoutConfig", "text:") + "  MODAUTHOR.PikuNiku.PikuColor , ,");
        Do("click " + Control("Refresh list"));
        Assert.Contains("] Piku Color", shown);
    }

    [Fact]
    public void EditedEntriesReachTheirCfgAndResetPutsTheDefaultBack()
    {
        Start();
        OpenPage("Hat Shop");
        // The slider clamps 3.6 into 1 to 10 and gives 3.6, which the int entry is expected to
        // round to 4.
        Do("slide " + Control("General / Hats", "slider") + " 3.6");
        Assert.Contains("Hats = 4", Cfg("modauthor.pikuniku.hatshop"));
        Do("click " + Control("General / Enabled", "On"));
        Do("text " + Control("General / Greeting", "text:") + " Hi");
        string cfg = Cfg("modauthor.pikuniku.hatshop");
        Assert.Contains("Enabled = False", cfg);
        Assert.Contains("Greeting = Hi", cfg);
        Do("click " + Control("General / Hats", "Reset to default"));
        Assert.Contains("Hats = 3", Cfg("modauthor.pikuniku.hatshop"));
    }

    [Fact]
    public void NumberTextSetsTheValueOnlyWhenItParses()
    {
        Start();
        OpenPage("Hat Shop");
        // "abc" does not parse as a float, so Discount keeps 0.25.
        Do("text " + Control("General / Discount", "text:") + " abc");
        Do("text " + Control("General / Gold", "text:") + " 7.25");
        // Text that does not parse yet stays in the box while a number is typed.
        Assert.Contains("text: -", Do("text " + Control("General / Gold", "text:") + " -"));
        // "-" alone does not parse, so Gold keeps 7.25 until "-2" does.
        Do("text " + Control("General / Gold", "text:") + " -2");
        string cfg = Cfg("modauthor.pikuniku.hatshop");
        Assert.Contains("Discount = 0.25", cfg);
        Assert.Contains("Gold = -2", cfg);
    }

    [Fact]
    public void KeyCaptureTakesAKeyEscCancelsAndTheOpenKeyCanBeCaptured()
    {
        Start();
        OpenPage("Hat Shop");
        // The key entry's button shows its current key, H, and a click starts capture.
        Assert.Contains("Press a key", Do("click " + Control("Keys / ShopKey", "H")));
        Do("key F9");
        Assert.Contains("ShopKey = F9", Cfg("modauthor.pikuniku.hatshop"));
        Do("click " + Control("Keys / ShopKey", "F9"));
        // Escape cancels the capture and leaves ShopKey at F9.
        Assert.DoesNotContain("Press a key", Do("key Escape"));
        Do("click " + Control("Keys / ShopKey", "F9"));
        // While capturing, F8 is taken as the new key instead of closing the window, so the window
        // stays open.
        Assert.Contains("(F8 to close)", Do("key F8"));
        Assert.Contains("ShopKey = F8", Cfg("modauthor.pikuniku.hatshop"));
    }

    [Fact]
    public void EnumArrowsWrapRound()
    {
        Start();
        OpenPage("Hat Shop");
        // Mood starts at Sleepy, and two steps right go through Grumpy and wrap round to Happy.
        Do("click " + Control("General / Mood", ">"));
        Do("click " + Control("General / Mood", ">"));
        Assert.Contains("Mood = Happy", Cfg("modauthor.pikuniku.hatshop"));
        // One step left from Happy wraps round to Grumpy, the last member.
        Do("click " + Control("General / Mood", "<"));
        Assert.Contains("Mood = Grumpy", Cfg("modauthor.pikuniku.hatshop"));
    }

    [Fact]
    public void EditedFieldsAreSavedAppliedOnTheNextStartAndForgotten()
    {
        Start();
        OpenPage("Piku Color");
        // A static field is listed and marked as static, while const, readonly, property and
        // Vector2 members are left out.
        Assert.Contains("lives   (Int32, static)", shown);
        Assert.DoesNotContain("Build", shown);
        Assert.DoesNotContain("seed", shown);
        Assert.DoesNotContain("Score", shown);
        Assert.DoesNotContain("home", shown);
        // The first slider under tint sets its red part, so the mod's tint.r becomes 0.3333333.
        Do("slide " + Control("tint", "slider") + " 0.3333333");
        Do("text " + Control("speed", "text:") + " 2.7182817");
        Assert.Equal(0.3333333f, ColorMod().tint.r);
        string cfg = Cfg("local.pikuniku.configurator");
        // Edited fields are saved as text in the configurator's own file, a colour as its four
        // parts joined by commas.
        Assert.Contains("tint = 0.3333333,0.5,0,1", cfg);
        Assert.Contains("speed = 2.7182817", cfg);

        // A new start makes a new PikuColor with its initial values, and the saved text is
        // expected to be applied over them.
        Start();
        Assert.Equal(new Color(0.3333333f, 0.5f, 0f, 1f), ColorMod().tint);
        Assert.Equal(2.7182817f, ColorMod().speed);
        OpenPage("Piku Color");
        Do("click " + Control("tint", "Forget saved value"));
        // Forgetting leaves the key with an empty value; the Replace makes the check hold where
        // AppendLine writes "\r\n".
        Assert.Contains("tint = \n", Cfg("local.pikuniku.configurator").Replace("\r", ""));
    }

    [Fact]
    public void SavedTextThatDoesNotParseLeavesTheFieldAtStart()
    {
        Directory.CreateDirectory(Path.Combine(dir, "BepInEx", "config"));
        File.WriteAllText(Path.Combine(dir, "BepInEx", "config", "local.pikuniku.configurator.cfg"),
            "[Saved." + ColorGuid + "]\ntint = 1,0,0\nspeed = fast\nmood = Angry\nnickname = Pika\n");
        Start();
        Assert.Equal(new Color(1f, 0.5f, 0f, 1f), ColorMod().tint);
        Assert.Equal(1.5f, ColorMod().speed);
        Assert.Equal(Mood.Happy, ColorMod().mood);
        Assert.Equal("Pika", ColorMod().nickname);
    }

    [Fact]
    public void LogButtonWritesTheModsFieldsAndMethods()
    {
        Start();
        OpenPage("Piku Color");
        Do("click " + Control("Write this mod's fields to the log"));
        // The plugin's Logger appends to BepInEx/LogOutput.log in the game folder.
        string log = File.ReadAllText(Path.Combine(dir, "BepInEx", "LogOutput.log"));
        Assert.Contains("---- fields of Game.PikuColor ----", log);
        Assert.Contains("System.Single speed = 1.5", log);
        Assert.Contains("static System.Int32 lives = 3", log);
        Assert.Contains("method Dance (0 parameters)", log);
    }
}

/*
 * These tests load QuickMachineFillPlugin through the stub chainloader and give each test a player
 * with 30 ore and 30 fuel and a smelter that holds 10 of each. A test presses the keys in a frame
 * of its own, uses a switch, then checks the smelter's queue and fuel, the player's stock, the
 * hover text or the log. xUnit builds a new instance for every test, so the constructor sets the
 * local player and Dispose unloads the plugin. Settings are bound before Awake, and
 * ConfigFile.Bind returns the entry already bound under a key, so these values override the
 * plugin's defaults.
 */
using BepInEx;
using BepInEx.Configuration;
using System;
using System.IO;
using UnityEngine;
using Xunit;

// Harmony's patches and the plugin's settings are process-wide: one test at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

public sealed class QuickMachineFillTests : IDisposable
{
    /// <summary>
    /// G is the main key and LeftShift the modifier, so IsDown needs G to go down in this frame
    /// with Shift held.
    /// </summary>
    private static readonly KeyboardShortcut ShiftG = new KeyboardShortcut(KeyCode.G, KeyCode.LeftShift);

    private readonly Player player = new Player { m_ore = 30, m_fuel = 30 };
    private readonly Smelter smelter = new Smelter { m_maxOre = 10, m_maxFuel = 10 };
    private QuickMachineFillPlugin plugin;

    public QuickMachineFillTests()
    {
        Player.m_localPlayer = player;
    }

    public void Dispose()
    {
        // Unloading sends OnDestroy, and the first test shows that switches then add one again, so
        // the next test starts without the plugin's effect.
        if (plugin != null)
            Chainloader.Unload(plugin);

        // Also releases keys that a test pressed itself without Use, so the next test does not
        // start with them held or down.
        Input.ReleaseAll();
    }

    /// <summary>
    /// Enabled is not bound here, so it keeps the plugin's default, which the first test expects to
    /// be True.
    /// </summary>
    private void Load(bool debugLog = false, string language = "English")
    {
        plugin = Chainloader.Load<QuickMachineFillPlugin>(config =>
        {
            config.Bind("General", "Debug Log", debugLog, "");
            config.Bind("Keyboard", "Keyboard Shortcut", ShiftG, "");
            config.Bind("Language", "Language", language, "");
        });
    }

    // One use in a frame of its own, with Shift + G pressed or not.
    private static bool Use(Switch sw, Humanoid user, bool shortcut)
    {
        // Starting a new frame clears the keys that were down in the last one, so each use counts
        // as a new press in a frame of its own.
        Time.NextFrame();

        if (shortcut)
            Input.Press(KeyCode.LeftShift, KeyCode.G);

        bool result = sw.Interact(user);
        Input.ReleaseAll();
        return result;
    }

    private static string Logged(Action action)
    {
        TextWriter stdout = Console.Out;
        StringWriter log = new StringWriter();
        // The stub logger and Debug.Log write to Console.Out, so this captures both, while
        // Debug.LogError goes to Console.Error and is not captured.
        Console.SetOut(log);

        try
        {
            action();
        }
        finally
        {
            // Restored in finally, so a failing action does not leave standard output redirected
            // for the other tests.
            Console.SetOut(stdout);
        }

        return log.ToString();
    }

    [Fact]
    public void LoadingBindsTheDefaultsAndPatchesTheSmelterAndUnloadingRemovesThePatches()
    {
        string log = Logged(() => plugin = Chainloader.Load<QuickMachineFillPlugin>(config => { }));

        Assert.Equal(
            "[Info   :Quick Machine Fill] Quick Machine Fill loaded.\n" +
            "[Info   :Quick Machine Fill] Mod enabled: True\n" +
            "[Info   :Quick Machine Fill] Keyboard shortcut: \n" +
            "[Info   :Quick Machine Fill] Language: English\n",
            log);
        Assert.False(QuickMachineFillPlugin.DebugLog.Value);

        // The log shows an empty default shortcut, so the test sets Shift + G itself before using
        // it.
        QuickMachineFillPlugin.FillShortcut.Value = ShiftG;
        Assert.True(Use(smelter.m_addOreSwitch, player, true));
        Assert.Equal(10, smelter.m_queued);

        Chainloader.Unload(plugin);
        Smelter other = new Smelter();
        // After unloading, a new smelter gets one ore from Shift + G, as the game gives it alone.
        Assert.True(Use(other.m_addOreSwitch, player, true));
        Assert.Equal(1, other.m_queued);
    }

    [Fact]
    public void TheOreSwitchFillsAHalfFullSmelterFromTheOreThatThePlayerCarries()
    {
        Load();
        // 10 - 5 = 5 slots are free, so the player's 30 ore drops to 25.
        smelter.m_queued = 5;

        Assert.True(Use(smelter.m_addOreSwitch, player, true));
        Assert.Equal(10, smelter.m_queued);
        Assert.Equal(25, player.m_ore);
    }

    [Fact]
    public void WithoutTheShortcutForAnotherCharacterOrWhenDisabledTheGameAddsOne()
    {
        Load();
        Humanoid other = new Humanoid { m_ore = 30 };

        // Three uses each add only one ore: without the shortcut, by a character that is not the
        // local player, and with the plugin disabled.
        Assert.True(Use(smelter.m_addOreSwitch, player, false));
        Assert.True(Use(smelter.m_addOreSwitch, other, true));
        QuickMachineFillPlugin.Enabled.Value = false;
        Assert.True(Use(smelter.m_addOreSwitch, player, true));
        Assert.Equal(3, smelter.m_queued);
    }

    [Fact]
    public void TheFillStopsWhereTheGameRefusesAndActsOnceAFrame()
    {
        Load();
        player.m_ore = 4;
        // The frame does not advance between the two Interact calls below, so G stays down for
        // both.
        Time.NextFrame();
        Input.Press(KeyCode.LeftShift, KeyCode.G);

        // Only 4 ore are carried, so the fill stops at 4 of 10 and still reports true.
        Assert.True(smelter.m_addOreSwitch.Interact(player));
        Assert.Equal(4, smelter.m_queued);

        player.m_ore = 4;
        // The second use in the same frame adds nothing and returns false, even with ore refilled.
        Assert.False(smelter.m_addOreSwitch.Interact(player));
        Assert.Equal(4, smelter.m_queued);
    }

    [Fact]
    public void WithinFiveSecondsALaggingMachineIsTakenAsFullAndTheGameIsCalledOnce()
    {
        Load();
        Assert.True(Use(smelter.m_addOreSwitch, player, true));
        // The first use filled the smelter to 10. Setting 7 makes the machine report less than the
        // fill expects, so the next use within five seconds adds a single ore: 8 queued, and the
        // player has 30 - 10 - 1 = 19.
        smelter.m_queued = 7;

        Assert.True(Use(smelter.m_addOreSwitch, player, true));
        Assert.Equal(8, smelter.m_queued);
        Assert.Equal(19, player.m_ore);
    }

    [Fact]
    public void TheFuelSwitchFillsAFractionalFuelLevelUpToTheWholeUnitsThatFit()
    {
        Load();
        // 10 - 2.5 leaves 7.5, so 7 whole units fit: fuel goes to 9.5 and the player's 30 to 23.
        smelter.m_fuel = 2.5f;

        Assert.True(Use(smelter.m_addWoodSwitch, player, true));
        Assert.Equal(9.5f, smelter.m_fuel);
        Assert.Equal(23, player.m_fuel);
    }

    [Fact]
    public void TheHoverTextShowsTheShortcutInTheConfiguredLanguage()
    {
        // Read before Load, so these are the game's own texts, which the hints below are appended
        // to.
        string oreText = smelter.m_addOreSwitch.GetHoverText();
        string fuelText = smelter.m_addWoodSwitch.GetHoverText();
        Load(language: "Deutsch");
        QuickMachineFillPlugin.FillShortcut.Value =
            new KeyboardShortcut(KeyCode.G, KeyCode.LeftControl, KeyCode.RightShift);

        // Modifiers show as Ctrl and Shift, in the order bound and ahead of the main key.
        string hint = "\n[<color=yellow>Ctrl + Shift + G</color>] Alles auffüllen";
        Assert.Equal(oreText + hint, smelter.m_addOreSwitch.GetHoverText());
        Assert.Equal(fuelText + hint, smelter.m_addWoodSwitch.GetHoverText());

        // A shortcut on KeyCode.None with no modifiers shows the text for no key assigned.
        QuickMachineFillPlugin.FillShortcut.Value = new KeyboardShortcut(KeyCode.None);
        Assert.Equal(oreText + "\nKeine Taste zugewiesen", smelter.m_addOreSwitch.GetHoverText());

        QuickMachineFillPlugin.Enabled.Value = false;
        Assert.Equal(oreText, smelter.m_addOreSwitch.GetHoverText());
    }

    [Fact]
    public void WithDebugLogOnAFillWritesItsFiguresAndWithItOffNothing()
    {
        Load(debugLog: true);
        smelter.m_queued = 5;

        // With no lag, actual and effective are both 5, leaving 5 slots; these lines lack the
        // logger's Info prefix.
        Assert.Equal(
            "[Quick Machine Fill] Ore: actual=5, effective=5, max=10, slots=5\n" +
            "[Quick Machine Fill] Ore: added 5, expected now 10\n",
            Logged(() => Use(smelter.m_addOreSwitch, player, true)));

        QuickMachineFillPlugin.DebugLog.Value = false;
        // The queue is emptied so that the fill has room again, which checks that a fill with the
        // log off still writes nothing.
        smelter.m_queued = 0;
        Assert.Equal("", Logged(() => Use(smelter.m_addOreSwitch, player, true)));
    }
}

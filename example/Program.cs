// Plays the host's part: BepInEx loads the plugin with the given settings, and the local player uses a
// smelter. Arguments: SHORTCUT LANGUAGE ORE FUEL [debug] [off], as LeftShift+G Deutsch 12 30 debug.
using BepInEx;
using BepInEx.Configuration;
using System;
using System.Linq;
using UnityEngine;

internal static class Program
{
    private static void Main(string[] args)
    {
        // The last key of the shortcut is the main key and the rest are modifiers, so LeftShift+G
        // gives G held with LeftShift. Enum.Parse throws on a name that KeyCode lacks.
        KeyCode[] keys = args[0].Split('+').Select(Enum.Parse<KeyCode>).ToArray();
        KeyboardShortcut shortcut =
            new KeyboardShortcut(keys[keys.Length - 1], keys.Take(keys.Length - 1).ToArray());

        // The settings are bound before Awake, so the plugin's own Bind calls get these values,
        // not its defaults.
        QuickMachineFillPlugin plugin = Chainloader.Load<QuickMachineFillPlugin>(config =>
        {
            config.Bind("General", "Enabled", !args.Contains("off"), "");
            config.Bind("General", "Debug Log", args.Contains("debug"), "");
            config.Bind("Keyboard", "Keyboard Shortcut", shortcut, "");
            config.Bind("Language", "Language", args[1], "");
        });

        Player.m_localPlayer = new Player { m_ore = int.Parse(args[2]), m_fuel = int.Parse(args[3]) };
        Smelter smelter = new Smelter();
        Console.WriteLine(smelter.m_addOreSwitch.GetHoverText());
        Console.WriteLine(smelter.m_addWoodSwitch.GetHoverText());

        Use(smelter, smelter.m_addOreSwitch, "ore switch", new KeyCode[0]);
        Use(smelter, smelter.m_addOreSwitch, "ore switch with the shortcut", keys);
        Use(smelter, smelter.m_addWoodSwitch, "fuel switch with the shortcut", keys);
        Use(smelter, smelter.m_addOreSwitch, "ore switch with the shortcut", keys);

        Chainloader.Unload(plugin);
    }

    // One use in a frame of its own, the keys pressed in it.
    private static void Use(Smelter smelter, Switch sw, string name, KeyCode[] keys)
    {
        // Each use gets a frame of its own, because a second shortcut use in the same frame fills
        // nothing.
        Time.NextFrame();
        Input.Press(keys);
        bool result = sw.Interact(Player.m_localPlayer);
        Input.ReleaseAll();

        Console.WriteLine(
            "Used the " + name + ": " + result +
            "; smelter ore " + smelter.m_queued + "/" + smelter.m_maxOre +
            ", fuel " + smelter.m_fuel + "/" + smelter.m_maxFuel +
            "; player ore " + Player.m_localPlayer.m_ore +
            ", fuel " + Player.m_localPlayer.m_fuel);
    }
}

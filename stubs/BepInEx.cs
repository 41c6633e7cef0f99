// Stand-in for BepInEx, the plugin loader that the game runs: its chainloader loads a plugin, settings
// stay in memory (no .cfg file) and the log goes to standard output.
using BepInEx.Configuration;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;

namespace BepInEx
{
    [AttributeUsage(AttributeTargets.Class)]
    public class BepInPlugin : Attribute
    {
        public BepInPlugin(string GUID, string Name, string Version)
        {
            this.Name = Name;
        }

        public string Name { get; }
    }

    public class BaseUnityPlugin : MonoBehaviour
    {
        public ConfigFile Config { get; } = new ConfigFile();

        protected ManualLogSource Logger { get; }

        protected BaseUnityPlugin()
        {
            Logger = new ManualLogSource(GetType().GetCustomAttribute<BepInPlugin>().Name);
        }
    }

    public class ManualLogSource
    {
        private readonly string sourceName;

        public ManualLogSource(string sourceName)
        {
            this.sourceName = sourceName;
        }

        public void LogInfo(object data)
        {
            Console.WriteLine("[Info   :" + sourceName + "] " + data);
        }
    }

    public static class Chainloader
    {
        // Creates the plugin, lets the host set the values of its config file, then sends Awake.
        public static T Load<T>(Action<ConfigFile> settings) where T : BaseUnityPlugin, new()
        {
            T plugin = new T();
            settings(plugin.Config);
            SendMessage(plugin, "Awake");
            return plugin;
        }

        public static void Unload(BaseUnityPlugin plugin)
        {
            SendMessage(plugin, "OnDestroy");
        }

        private static void SendMessage(BaseUnityPlugin plugin, string message)
        {
            MethodInfo method = plugin.GetType().GetMethod(
                message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);

            if (method != null)
                method.Invoke(plugin, null);
        }
    }
}

namespace BepInEx.Configuration
{
    public class ConfigFile
    {
        private readonly Dictionary<string, object> entries = new Dictionary<string, object>();

        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description)
        {
            return Bind(section, key, defaultValue, new ConfigDescription(description));
        }

        // The entry already bound under this section and key is returned as it stands.
        public ConfigEntry<T> Bind<T>(
            string section, string key, T defaultValue, ConfigDescription configDescription)
        {
            object entry;

            if (!entries.TryGetValue(section + "." + key, out entry))
            {
                entry = new ConfigEntry<T> { Value = defaultValue };
                entries[section + "." + key] = entry;
            }

            return (ConfigEntry<T>)entry;
        }
    }

    public class ConfigEntry<T>
    {
        public T Value { get; set; }
    }

    public class ConfigDescription
    {
        // Stands for the text and the allowed values that BepInEx writes into the .cfg file.
        public ConfigDescription(string description, AcceptableValueBase acceptableValues = null)
        {
        }
    }

    public abstract class AcceptableValueBase
    {
    }

    public class AcceptableValueList<T> : AcceptableValueBase
    {
        /// <summary>
        /// The list is ignored here, so an entry takes any value; BepInEx replaces a value outside
        /// the list with an allowed one.
        /// </summary>
        public AcceptableValueList(params T[] acceptableValues)
        {
        }
    }

    public struct KeyboardShortcut
    {
        public KeyboardShortcut(KeyCode mainKey, params KeyCode[] modifiers)
        {
            MainKey = mainKey;
            Modifiers = modifiers;
        }

        public KeyCode MainKey { get; }

        public IEnumerable<KeyCode> Modifiers { get; }

        // The main key went down in this frame and every modifier is held.
        public bool IsDown()
        {
            // Unlike BepInEx, other modifier keys held as well do not stop this.
            return Input.GetKeyDown(MainKey) && Modifiers.All(Input.GetKey);
        }
    }
}

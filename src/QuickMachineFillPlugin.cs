/*
 * Plugin entry point: binds the settings, applies every Harmony patch in this assembly and removes
 * them again when destroyed. It also builds the shortcut label and the translated hover hint that
 * the patches read, and gates the fill logic's debug output behind a setting.
 */
using BepInEx;
using BepInEx.Configuration;
using HarmonyLib;
using System;
using System.Reflection;
using UnityEngine;

[BepInPlugin("com.velveren.quickmachinefill", "Quick Machine Fill", "1.4.0")]
public class QuickMachineFillPlugin : BaseUnityPlugin
{
    /// <summary>
    /// Static so the patches and the fill logic can read settings. They stay null until Awake runs,
    /// which is why their readers check for null.
    /// </summary>
    internal static ConfigEntry<bool> Enabled;
    internal static ConfigEntry<KeyboardShortcut> FillShortcut;
    internal static ConfigEntry<string> Language;
    internal static ConfigEntry<bool> DebugLog;

    private Harmony harmony;

    private void Awake()
    {
        Enabled = Config.Bind(
            "General",
            "Enabled",
            true,
            "Enable or disable Quick Machine Fill.");

        DebugLog = Config.Bind(
            "General",
            "Debug Log",
            false,
            "Write detailed fill information to the BepInEx log.");

        // Defaults to no key, which disables the fill shortcut and makes the hint show the no-key
        // text until one is set.
        FillShortcut = Config.Bind(
            "Keyboard",
            "Keyboard Shortcut",
            new KeyboardShortcut(KeyCode.None),
            "Keyboard shortcut for filling a machine completely.");

        // Only the listed names are accepted; GetTranslation matches them without regard to case.
        Language = Config.Bind(
            "Language",
            "Language",
            "English",
            new ConfigDescription(
                "Language used for the in-game tooltip.",
                new AcceptableValueList<string>(new string[]
                {
                    "English","Deutsch","Français",
                    "Español","Italiano","Português",
                    "Русский","Polski","Türkçe",
                    "简体中文","日本語","한국어"
                })));

        harmony = new Harmony("com.velveren.quickmachinefill");
        // Patches every HarmonyPatch class in this assembly under the plugin's ID, which
        // UnpatchSelf later uses to remove exactly these patches.
        harmony.PatchAll(Assembly.GetExecutingAssembly());
        Logger.LogInfo("Quick Machine Fill loaded.");
        Logger.LogInfo("Mod enabled: " + Enabled.Value);
        Logger.LogInfo("Keyboard shortcut: " + GetShortcutText());
        Logger.LogInfo("Language: " + Language.Value);
    }

    private void OnDestroy()
    {
        if (harmony != null)
            harmony.UnpatchSelf();
    }

    internal static void Log(string message)
    {
        if (DebugLog != null && DebugLog.Value)
            Debug.Log("[Quick Machine Fill] " + message);
    }

    internal static string GetShortcutText()
    {
        if (FillShortcut == null || FillShortcut.Value.MainKey == KeyCode.None)
            return "";

        KeyboardShortcut shortcut = FillShortcut.Value;
        string text = "";

        // Left and right variants collapse into one label, and other modifiers are skipped. For
        // example, LeftShift plus RightShift with F gives "Shift + F".
        foreach (KeyCode modifier in shortcut.Modifiers)
        {
            switch (modifier)
            {
                case KeyCode.LeftShift:
                case KeyCode.RightShift:
                    if (!text.Contains("Shift")) text += "Shift + ";
                    break;
                case KeyCode.LeftControl:
                case KeyCode.RightControl:
                    if (!text.Contains("Ctrl")) text += "Ctrl + ";
                    break;
                case KeyCode.LeftAlt:
                case KeyCode.RightAlt:
                    if (!text.Contains("Alt")) text += "Alt + ";
                    break;
            }
        }

        // The main key's enum name is appended after any modifiers.
        text += shortcut.MainKey;
        return text;
    }

    internal static string GetHintText()
    {
        // When disabled, the hint is empty, which the hover patches treat as nothing to add.
        if (Enabled == null || !Enabled.Value) return "";
        string shortcut = GetShortcutText();

        if (string.IsNullOrEmpty(shortcut))
        {
            return GetTranslation(
                "Keine Taste zugewiesen",
                "No key assigned",
                "Aucune touche assignée",
                "Ninguna tecla asignada",
                "Nessun tasto assegnato",
                "Nenhuma tecla atribuída",
                "Клавиша не назначена",
                "Nie przypisano klawisza",
                "Tuş atanmamış",
                "未分配按键",
                "キーが割り当てられていません",
                "키가 지정되지 않았습니다");
        }

        // The shortcut is shown in yellow rich-text brackets, followed by the translated label.
        return "[<color=yellow>" + shortcut + "</color>] " +
            GetTranslation(
                "Alles auffüllen",
                "Fill completely",
                "Tout remplir",
                "Llenar todo",
                "Riempi tutto",
                "Encher tudo",
                "Заполнить полностью",
                "Wypełnij do pełna",
                "Tümünü doldur",
                "全部填满",
                "すべて補充",
                "모두 채우기");
    }

    /// <summary>
    /// The parameters run German first and English second; the English one is also the fallback.
    /// </summary>
    private static string GetTranslation(
        string de,
        string en,
        string fr,
        string es,
        string it,
        string pt,
        string ru,
        string pl,
        string tr,
        string zh,
        string ja,
        string ko)
    {
        // Lowercased with the invariant culture so that case differences still match. Anything
        // unmatched, English included, falls through to the English text.
        string value = Language != null ? Language.Value : "English";

        switch (value.ToLowerInvariant())
        {
            case "deutsch":
                return de;
            case "français":
                return fr;
            case "español":
                return es;
            case "italiano":
                return it;
            case "português":
                return pt;
            case "русский":
                return ru;
            case "polski":
                return pl;
            case "türkçe":
                return tr;
            case "简体中文":
                return zh;
            case "日本語":
                return ja;
            case "한국어":
                return ko;
            default:
                return en;
        }
    }
}

/*
 * Harmony hooks on the smelter's ore and fuel inputs and on their hover texts. The input prefixes
 * hand a shortcut-held use to the fill logic and skip the game's method, while calls made by that
 * logic itself go through untouched. The hover postfixes append the shortcut hint.
 */
using HarmonyLib;

[HarmonyPatch(typeof(Smelter), "OnAddOre")]
internal static class QuickMachineFillOreInputPatch
{
    [HarmonyPrefix]
    private static bool Prefix(
        Smelter __instance, Switch sw, Humanoid user, ItemDrop.ItemData item, ref bool __result)
    {
        if (QuickMachineFillLogic.IsInternalFill ||
            !QuickMachineFillLogic.ShouldHandleShortcut(user))
        {
            // Returning true runs the game's own OnAddOre, both for ordinary uses and for the fill
            // logic's nested calls.
            return true;
        }

        // FillOre's return value becomes the game's result, and returning false skips the original
        // method.
        __result = QuickMachineFillLogic.FillOre(__instance, sw, user);
        return false;
    }
}

[HarmonyPatch(typeof(Smelter), "OnAddFuel")]
internal static class QuickMachineFillFuelInputPatch
{
    [HarmonyPrefix]
    private static bool Prefix(
        Smelter __instance, Switch sw, Humanoid user, ItemDrop.ItemData item, ref bool __result)
    {
        if (QuickMachineFillLogic.IsInternalFill ||
            !QuickMachineFillLogic.ShouldHandleShortcut(user))
        {
            return true;
        }

        // Same routing as the ore input, using FillFuel.
        __result = QuickMachineFillLogic.FillFuel(__instance, sw, user);
        return false;
    }
}

[HarmonyPatch(typeof(Smelter), "OnHoverAddOre")]
internal static class QuickMachineFillOreHintPatch
{
    /// <summary>
    /// Adds the hint on a new line. An empty hint, returned when the mod is disabled, leaves the
    /// hover text unchanged.
    /// </summary>
    private static void Postfix(ref string __result)
    {
        string hint = QuickMachineFillPlugin.GetHintText();

        if (!string.IsNullOrEmpty(hint))
            __result = __result + "\n" + hint;
    }
}

[HarmonyPatch(typeof(Smelter), "OnHoverAddFuel")]
internal static class QuickMachineFillFuelHintPatch
{
    private static void Postfix(ref string __result)
    {
        string hint = QuickMachineFillPlugin.GetHintText();

        if (!string.IsNullOrEmpty(hint))
            __result = __result + "\n" + hint;
    }
}

/*
 * Turns one shortcut-held use of a smelter's ore or fuel input into repeated calls of the game's
 * own add method until the machine is full, the game refuses, or 100 items have gone in. FillOre
 * and FillFuel read the current level by reflection, correct it with a per-smelter expected level
 * kept for five seconds after a fill, and then loop the add call. CallVanillaOnce handles the
 * already-full case. The isInternalFill flag is raised around every such call so the input patches
 * pass those nested calls to the game instead of starting another fill. Per-smelter state lives in
 * a dictionary keyed by instance ID and is trimmed when it grows.
 */
using HarmonyLib;
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

internal static class QuickMachineFillLogic
{
    /// <summary>
    /// Per-smelter memory: the level the last fill should have reached, the real-time moment until
    /// which that figure is trusted, and the frame of the last fill so that a second call in the
    /// same frame is ignored.
    /// </summary>
    private sealed class MachineState
    {
        public int OreExpected;
        public float OreUntil;
        public float FuelExpected;
        public float FuelUntil;
        /// <summary>
        /// Starts at -1 so the first call, whatever the frame number, is never taken for a repeat.
        /// </summary>
        public int OreLastFrame = -1;
        public int FuelLastFrame = -1;
    }

    /// <summary>
    /// Keyed by Unity instance ID. Entries are created on first use by GetState and removed only by
    /// CleanupStates.
    /// </summary>
    private static readonly Dictionary<int, MachineState> states =
        new Dictionary<int, MachineState>();

    /// <summary>
    /// Looked up once by name. If a lookup comes back null, the matching fill method returns false
    /// before touching the smelter.
    /// </summary>
    private static readonly MethodInfo queueMethod =
        AccessTools.Method(typeof(Smelter), "GetQueueSize");
    private static readonly MethodInfo fuelMethod =
        AccessTools.Method(typeof(Smelter), "GetFuel");
    private static readonly MethodInfo addOreMethod =
        AccessTools.Method(typeof(Smelter), "OnAddOre");
    private static readonly MethodInfo addFuelMethod =
        AccessTools.Method(typeof(Smelter), "OnAddFuel");

    /// <summary>
    /// Upper bound on add calls per press, applied after the free-slot count is worked out.
    /// </summary>
    private const int MaxIterations = 100;
    /// <summary>
    /// How long, in real seconds, the expected level from the last fill overrides a lower reading.
    /// </summary>
    private const float PendingSeconds = 5f;

    /// <summary>
    /// True only while this class is itself invoking the game's add methods. It is reset in finally
    /// blocks so that an exception cannot leave it set.
    /// </summary>
    private static bool isInternalFill;

    internal static bool IsInternalFill
    {
        get { return isInternalFill; }
    }

    /// <summary>
    /// True only for the local player pressing the configured shortcut on this frame, with the mod
    /// enabled and a real key bound. A bound key of None always yields false.
    /// </summary>
    internal static bool ShouldHandleShortcut(Humanoid user)
    {
        return !isInternalFill &&
            user != null &&
            user == Player.m_localPlayer &&
            QuickMachineFillPlugin.Enabled != null &&
            QuickMachineFillPlugin.Enabled.Value &&
            QuickMachineFillPlugin.FillShortcut != null &&
            QuickMachineFillPlugin.FillShortcut.Value.MainKey != KeyCode.None &&
            QuickMachineFillPlugin.FillShortcut.Value.IsDown();
    }

    private static MachineState GetState(Smelter smelter)
    {
        int id = smelter.GetInstanceID();
        MachineState state;

        if (!states.TryGetValue(id, out state))
        {
            // Trimming runs only when a new entry is about to be added to a map that already holds
            // more than 64.
            if (states.Count > 64)
                CleanupStates();

            state = new MachineState();
            states[id] = state;
        }

        return state;
    }

    private static void CleanupStates()
    {
        float now = Time.realtimeSinceStartup;
        List<int> remove = new List<int>();

        foreach (KeyValuePair<int, MachineState> pair in states)
        {
            // An entry is removed only when both windows have passed. Entries that were never
            // filled have both set to 0, so they always qualify.
            if (pair.Value.OreUntil < now && pair.Value.FuelUntil < now)
                remove.Add(pair.Key);
        }

        foreach (int id in remove)
            states.Remove(id);
    }

    internal static bool FillOre(Smelter smelter, Switch sw, Humanoid user)
    {
        if (smelter == null || sw == null || user == null ||
            queueMethod == null || addOreMethod == null)
            return false;

        MachineState state = GetState(smelter);

        // A second call for the same smelter in one frame returns false without touching it.
        if (state.OreLastFrame == Time.frameCount)
            return false;

        state.OreLastFrame = Time.frameCount;

        int actual;
        try
        {
            actual = Convert.ToInt32(queueMethod.Invoke(smelter, null));
        }
        catch (Exception e)
        {
            Debug.LogError("[Quick Machine Fill] Could not read ore queue: " + e);
            return false;
        }

        int effective = actual;

        // Example: max 10, and the last fill reached 10, but within five seconds the queue still
        // reads 4. Effective becomes 10, slots become 0, and no second batch is added on the stale
        // reading.
        if (state.OreUntil > Time.realtimeSinceStartup && actual < state.OreExpected)
            effective = state.OreExpected;

        int slots = smelter.m_maxOre - effective;

        QuickMachineFillPlugin.Log(
            "Ore: actual=" + actual +
            ", effective=" + effective +
            ", max=" + smelter.m_maxOre +
            ", slots=" + slots);

        // With nothing to add, the game's handler runs once and its result is returned.
        if (slots <= 0)
            return CallVanillaOnce(addOreMethod, smelter, sw, user);

        slots = Math.Min(slots, MaxIterations);

        int added = 0;
        // Set before the loop so the ore patch passes these nested OnAddOre calls straight to the
        // game.
        isInternalFill = true;

        try
        {
            for (int i = 0; i < slots; i++)
            {
                object resultObject;

                try
                {
                    // Each call adds at most one item; the item argument is passed as null.
                    resultObject = addOreMethod.Invoke(
                        smelter, new object[] { sw, user, null });
                }
                catch (Exception e)
                {
                    Debug.LogError("[Quick Machine Fill] Adding ore failed: " + e);
                    break;
                }

                // Only an explicit false stops the loop; a non-bool result still counts as an item
                // added. An exception also stops it, but the count so far is kept.
                if (resultObject is bool && !(bool)resultObject)
                {
                    QuickMachineFillPlugin.Log(
                        "Ore: vanilla refused after " + added + " items.");
                    break;
                }

                added++;
            }
        }
        finally
        {
            isInternalFill = false;
        }

        if (added > 0)
        {
            // Built from the effective level, so a stale reading cannot lower the expectation. A
            // press where every add was refused leaves the previous window unchanged.
            state.OreExpected = effective + added;
            state.OreUntil = Time.realtimeSinceStartup + PendingSeconds;
        }

        QuickMachineFillPlugin.Log(
            "Ore: added " + added + ", expected now " + (effective + added));

        return added > 0;
    }

    internal static bool FillFuel(Smelter smelter, Switch sw, Humanoid user)
    {
        if (smelter == null || sw == null || user == null ||
            fuelMethod == null || addFuelMethod == null)
            return false;

        MachineState state = GetState(smelter);

        if (state.FuelLastFrame == Time.frameCount)
            return false;

        state.FuelLastFrame = Time.frameCount;

        float actual;
        try
        {
            actual = Convert.ToSingle(fuelMethod.Invoke(smelter, null));
        }
        catch (Exception e)
        {
            Debug.LogError("[Quick Machine Fill] Could not read fuel level: " + e);
            return false;
        }

        float effective = actual;

        // Readings within half a unit of the expected level are used as they are. Only a larger
        // shortfall during the window is replaced.
        if (state.FuelUntil > Time.realtimeSinceStartup && actual < state.FuelExpected - 0.5f)
            effective = state.FuelExpected;

        // Counts whole free units. The epsilon makes 17.0000001 against max 20 give 3 instead of
        // 2, and Max clamps an overfilled machine to 0. Example: max 20, effective 17.5 gives
        // floor(2.5001) = 2.
        int slots = Math.Max(
            0,
            Mathf.FloorToInt(smelter.m_maxFuel - effective + 0.0001f));

        QuickMachineFillPlugin.Log(
            "Fuel: actual=" + actual +
            ", effective=" + effective +
            ", max=" + smelter.m_maxFuel +
            ", slots=" + slots);

        if (slots <= 0)
            return CallVanillaOnce(addFuelMethod, smelter, sw, user);

        slots = Math.Min(slots, MaxIterations);

        int added = 0;
        isInternalFill = true;

        try
        {
            for (int i = 0; i < slots; i++)
            {
                object resultObject;

                try
                {
                    resultObject = addFuelMethod.Invoke(
                        smelter, new object[] { sw, user, null });
                }
                catch (Exception e)
                {
                    Debug.LogError("[Quick Machine Fill] Adding fuel failed: " + e);
                    break;
                }

                if (resultObject is bool && !(bool)resultObject)
                {
                    QuickMachineFillPlugin.Log(
                        "Fuel: vanilla refused after " + added + " items.");
                    break;
                }

                added++;
            }
        }
        finally
        {
            isInternalFill = false;
        }

        if (added > 0)
        {
            // The fuel expectation may be fractional: for example, 17.5 plus 2 added gives 19.5.
            state.FuelExpected = effective + added;
            state.FuelUntil = Time.realtimeSinceStartup + PendingSeconds;
        }

        QuickMachineFillPlugin.Log(
            "Fuel: added " + added + ", expected now " + (effective + added));

        return added > 0;
    }

    /// <summary>
    /// Returns true only when the game's method returns a bool true. Any other result, or an
    /// exception, gives false.
    /// </summary>
    private static bool CallVanillaOnce(
        MethodInfo method, Smelter smelter, Switch sw, Humanoid user)
    {
        isInternalFill = true;

        try
        {
            object resultObject = method.Invoke(
                smelter, new object[] { sw, user, null });

            return resultObject is bool && (bool)resultObject;
        }
        catch (Exception e)
        {
            Debug.LogError("[Quick Machine Fill] Calling the game failed: " + e);
            return false;
        }
        finally
        {
            isInternalFill = false;
        }
    }
}

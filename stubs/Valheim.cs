// Stand-in for Valheim, the game: a smelter wired as the game wires it, its switches, and characters
// that carry ore and fuel.
using UnityEngine;

/// <summary>
/// The smelter's constructor points the use and hover callbacks of its two switches at its own
/// methods, so Interact and GetHoverText run them. Each use moves one ore or one fuel from the
/// character to the smelter, and refuses with a message when the character has none or the smelter
/// is full.
/// </summary>
public class ItemDrop : MonoBehaviour
{
    public class ItemData
    {
    }
}

public class Humanoid : MonoBehaviour
{
    public int m_ore;
    public int m_fuel;

    // Stands for the message in the middle of the screen.
    public void Message(string text)
    {
        Debug.Log(text);
    }
}

public class Player : Humanoid
{
    public static Player m_localPlayer;
}

public class Switch : MonoBehaviour
{
    public delegate bool Callback(Switch caller, Humanoid user, ItemDrop.ItemData item);

    public delegate string TooltipCallback();

    public Callback m_onUse;
    public TooltipCallback m_onHover;

    public bool Interact(Humanoid character)
    {
        return m_onUse(this, character, null);
    }

    public string GetHoverText()
    {
        return m_onHover();
    }
}

public class Smelter : MonoBehaviour
{
    public string m_name = "Smelter";
    public int m_maxOre = 10;
    public int m_maxFuel = 20;
    public Switch m_addOreSwitch = new Switch();
    public Switch m_addWoodSwitch = new Switch();

    // Stand for the queue and the fuel level that the game keeps in the machine's network data.
    public int m_queued;
    public float m_fuel;

    public Smelter()
    {
        m_addOreSwitch.m_onUse = OnAddOre;
        m_addOreSwitch.m_onHover = OnHoverAddOre;
        m_addWoodSwitch.m_onUse = OnAddFuel;
        m_addWoodSwitch.m_onHover = OnHoverAddFuel;
    }

    private int GetQueueSize()
    {
        return m_queued;
    }

    private float GetFuel()
    {
        return m_fuel;
    }

    private bool OnAddOre(Switch sw, Humanoid user, ItemDrop.ItemData item)
    {
        if (user.m_ore <= 0)
        {
            user.Message("You have no ore.");
            return false;
        }

        if (GetQueueSize() >= m_maxOre)
        {
            user.Message("The " + m_name + " is full.");
            return false;
        }

        user.m_ore--;
        m_queued++;
        return true;
    }

    private bool OnAddFuel(Switch sw, Humanoid user, ItemDrop.ItemData item)
    {
        if (GetFuel() > m_maxFuel - 1)
        {
            user.Message("The " + m_name + " is full.");
            return false;
        }

        if (user.m_fuel <= 0)
        {
            user.Message("You have no fuel.");
            return false;
        }

        user.m_fuel--;
        m_fuel++;
        return true;
    }

    private string OnHoverAddOre()
    {
        return m_name + " (" + GetQueueSize() + "/" + m_maxOre + ")\n[<color=yellow><b>E</b></color>] Add ore";
    }

    private string OnHoverAddFuel()
    {
        return m_name + " (" + GetFuel() + "/" + m_maxFuel + ")\n[<color=yellow><b>E</b></color>] Add fuel";
    }
}

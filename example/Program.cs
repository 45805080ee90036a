// The host's part, as the game, the loader and Unity do it; the tests start the plugin the same way.
using System;
using System.Reflection;
using BepInEx;
using Jotunn.Configs;
using Jotunn.Entities;
using Jotunn.Managers;
using UnityEngine;
using ValdeNor.PoisonArrows;

Host.AddArrowPoison();
// The BaseUnityPlugin constructor reads this path to place the plugin's .cfg file, so it has to be
// set before Start.
Paths.ConfigPath = "config";
Host.Start();
PrefabManager.RaiseVanillaPrefabsAvailable();

foreach (CustomItem item in ItemManager.Instance.Items)
{
    ItemDrop.ItemData.SharedData shared = item.ItemDrop.m_itemData.m_shared;
    Console.WriteLine(item.Name + ": " + shared.m_name + ", " + shared.m_description + " Pierce " + shared.m_damages.m_pierce +
        ", poison " + shared.m_damages.m_poison + ", stack " + shared.m_maxStackSize + ", icon " + shared.m_icons[0].name);
}
foreach (CustomRecipe recipe in ItemManager.Instance.Recipes)
{
    RecipeConfig config = recipe.Config;
    Console.WriteLine(config.Name + ": " + config.Amount + " at " + config.CraftingStation + " level " + config.MinStationLevel);
    foreach (RequirementConfig requirement in config.Requirements)
        Console.WriteLine("  " + requirement.Item + " " + requirement.Amount + ", per level " + requirement.AmountPerLevel);
}

public static class Host
{
    public static ItemDrop AddArrowPoison()
    {
        ItemDrop arrowPoison = new ItemDrop();
        ItemDrop.ItemData.SharedData shared = arrowPoison.m_itemData.m_shared;
        shared.m_name = "$item_arrow_poison";
        shared.m_description = "Vanilla poison arrows.";
        shared.m_damages.m_pierce = 26f;
        shared.m_damages.m_poison = 52f;
        shared.m_maxStackSize = 100;
        // The icon keeps this name so the output can tell a cloned icon from one loaded from file.
        shared.m_icons = new[] { new Sprite { name = "vanilla icon" } };
        ObjectDB.Items["ArrowPoison"] = arrowPoison;
        return arrowPoison;
    }

    public static void Start()
    {
        PoisonArrowMod plugin = new PoisonArrowMod();
        // Awake is non-public, so it is called through reflection, as Unity would call it after
        // constructing the plugin.
        typeof(PoisonArrowMod).GetMethod("Awake", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(plugin, null);
        // Registration waits for this event; the tests show that raising it again after a failed
        // attempt registers the item and recipe.
        PrefabManager.RaiseVanillaPrefabsAvailable();
    }
}

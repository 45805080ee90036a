using System;
using System.IO;
using System.Reflection;
using BepInEx;
using Jotunn.Configs;
using Jotunn.Entities;
using Jotunn.Managers;
using Xunit;

namespace ValdeNor.PoisonArrows.Tests;

public class PoisonArrowModTests
{
    private readonly StringWriter log = new StringWriter();
    /// <summary>
    /// Runs once per test instance and puts ArrowPoison back into ObjectDB, so a test that clears
    /// ObjectDB does not leave later tests without it.
    /// </summary>
    private readonly ItemDrop arrowPoison = Host.AddArrowPoison();

    // The stand-ins keep static state, as the real libraries do.
    public PoisonArrowModTests()
    {
        ItemManager.Instance.Items.Clear();
        ItemManager.Instance.Recipes.Clear();
        // The event's backing field is private; setting it to null detaches plugins started by
        // earlier tests, which would otherwise react to each raise.
        typeof(PrefabManager).GetField("OnVanillaPrefabsAvailable", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, null);
        Paths.ConfigPath = Directory.CreateTempSubdirectory().FullName;
        Console.SetOut(log);
    }

    private ItemDrop.ItemData.SharedData Item => ItemManager.Instance.Items[0].ItemDrop.m_itemData.m_shared;
    private RecipeConfig Recipe => ItemManager.Instance.Recipes[0].Config;

    [Fact]
    public void LoadUsesTheFileAndWritesTheDefaults()
    {
        string file = Path.Combine(Paths.ConfigPath, "pl.daldevan.poisonarrows.cfg");
        // Wood = -3 and CraftAmount = 0 parse as ints, yet the recipe gets 1 for both while the
        // log shows the raw values; PoisonDamage is missing from [Balance], so Bind appends it
        // with its default, 10, at the end of that section.
        File.WriteAllText(file, "[Recipe]\nWood = -3\nCraftAmount = 0\n[Balance]\nPierceDamage = 20.5\n");
        Host.Start();

        Assert.Contains("Poison Arrows loaded", log.ToString());
        Assert.Equal(20.5f, Item.m_damages.m_pierce);
        Assert.Equal(1, Recipe.Requirements[0].Amount);
        Assert.Equal(1, Recipe.Amount);
        Assert.Contains("Wood=-3, Feathers=2, Pukeberries=2, Amount=0", log.ToString());
        Assert.Contains("PoisonDamage = 10", File.ReadAllText(file));
    }

    [Fact]
    public void ItemIsClonedOnceFromArrowPoison()
    {
        Host.Start();
        PrefabManager.RaiseVanillaPrefabsAvailable();

        Assert.Equal("Daldevan_PoisonArrow|Poison Arrow|Simple arrows coated with toxic pukeberry juice.|12|10|200",
            string.Join("|", ItemManager.Instance.Items[0].Name, Item.m_name, Item.m_description,
                Item.m_damages.m_pierce, Item.m_damages.m_poison, Item.m_maxStackSize));
        // The clone took a separate SharedData, so overwriting its fields left the vanilla prefab
        // unchanged.
        Assert.Equal("$item_arrow_poison", arrowPoison.m_itemData.m_shared.m_name);
        Assert.DoesNotContain("Error", log.ToString());
    }

    [Fact]
    public void RecipeIsAddedAtTheWorkbench()
    {
        Host.Start();

        Assert.Equal("Recipe_Daldevan_PoisonArrow Daldevan_PoisonArrow piece_workbench 1 20",
            string.Join(" ", Recipe.Name, Recipe.Item, Recipe.CraftingStation, Recipe.MinStationLevel, Recipe.Amount));
        Assert.Equal(new[] { "Wood 8 0", "Feathers 2 0", "Pukeberries 2 0" },
            Recipe.Requirements.ConvertAll(r => r.Item + " " + r.Amount + " " + r.AmountPerLevel));
    }

    [Fact]
    public void EventBeforeArrowPoisonExistsIsRetried()
    {
        ObjectDB.Items.Clear();
        Host.Start();
        Assert.Contains("Error while registering", log.ToString());
        Assert.Empty(ItemManager.Instance.Items);

        ObjectDB.Items["ArrowPoison"] = arrowPoison;
        PrefabManager.RaiseVanillaPrefabsAvailable();
        Assert.Single(ItemManager.Instance.Recipes);
    }

    [Fact]
    public void RejectedItemGetsNoRecipe()
    {
        // Taking the name first makes AddItem return false on the duplicate.
        ItemManager.Instance.AddItem(new CustomItem("Daldevan_PoisonArrow", "ArrowPoison"));
        Host.Start();

        Assert.Contains("Jotunn rejected Poison Arrow.", log.ToString());
        Assert.Empty(ItemManager.Instance.Recipes);
    }

    [Fact]
    public void IconComesFromAssetsAndAMissingOrBadOneKeepsTheClonedIcon()
    {
        string iconPath = Path.Combine(AppContext.BaseDirectory, "Assets", "poison_arrow.png");
        Host.Start();
        Assert.Equal(iconPath, Assert.Single(Item.m_icons).name);

        byte[] icon = File.ReadAllBytes(iconPath);
        try
        {
            ItemManager.Instance.Items.Clear();
            File.Delete(iconPath);
            Host.Start();
            Assert.Contains("Could not find icon: poison_arrow.png", log.ToString());
            // Clone copies the icon array but not the Sprite in it, so the kept icon is the
            // vanilla sprite itself.
            Assert.Same(arrowPoison.m_itemData.m_shared.m_icons[0], Assert.Single(Item.m_icons));

            // This text lacks the PNG signature, so LoadSpriteFromFile returns null.
            File.WriteAllText(iconPath, "not an image");
            Host.Start();
            Assert.Contains("Failed to load icon", log.ToString());
        }
        finally
        {
            File.WriteAllBytes(iconPath, icon);
        }
    }
}

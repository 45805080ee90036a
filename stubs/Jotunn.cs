// Stand-in for the Jotunn modding library: the members the plugin calls, and what a host needs.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Jotunn.Configs;
using Jotunn.Entities;
using UnityEngine;

namespace Jotunn
{
    public class Main
    {
        public const string ModGuid = "com.jotunn.jotunn";
    }
}

namespace Jotunn.Configs
{
    public class RequirementConfig
    {
        public string Item;
        public int Amount, AmountPerLevel;
    }

    public class RecipeConfig
    {
        public string Name, Item, CraftingStation;
        public int Amount, MinStationLevel;
        public readonly List<RequirementConfig> Requirements = new List<RequirementConfig>();

        public void AddRequirement(string item, int amount, int amountPerLevel)
        {
            Requirements.Add(new RequirementConfig { Item = item, Amount = amount, AmountPerLevel = amountPerLevel });
        }
    }
}

namespace Jotunn.Entities
{
    public class CustomItem
    {
        public readonly string Name;
        public readonly ItemDrop ItemDrop;

        public CustomItem(string name, string basePrefabName)
        {
            Name = name;
            if (ObjectDB.Items.ContainsKey(basePrefabName))
            {
                ItemDrop = new ItemDrop();
                ItemDrop.m_itemData.m_shared = ObjectDB.Items[basePrefabName].m_itemData.m_shared.Clone();
            }
        }
    }

    public class CustomRecipe
    {
        public readonly RecipeConfig Config;

        public CustomRecipe(RecipeConfig config)
        {
            Config = config;
        }
    }
}

namespace Jotunn.Managers
{
    public class ItemManager
    {
        public static readonly ItemManager Instance = new ItemManager();

        public readonly List<CustomItem> Items = new List<CustomItem>();
        public readonly List<CustomRecipe> Recipes = new List<CustomRecipe>();

        public bool AddItem(CustomItem item)
        {
            if (item.ItemDrop == null || Items.Exists(added => added.Name == item.Name))
                return false;
            Items.Add(item);
            return true;
        }

        public bool AddRecipe(CustomRecipe recipe)
        {
            if (Recipes.Exists(added => added.Config.Name == recipe.Config.Name))
                return false;
            Recipes.Add(recipe);
            return true;
        }
    }

    public static class PrefabManager
    {
        public static event Action OnVanillaPrefabsAvailable;

        // The game's part, once its prefabs have loaded.
        public static void RaiseVanillaPrefabsAvailable()
        {
            OnVanillaPrefabsAvailable?.Invoke();
        }
    }
}

namespace Jotunn.Utils
{
    public static class AssetUtils
    {
        public static Sprite LoadSpriteFromFile(string path)
        {
            // Only a file that starts with the PNG signature gives a sprite here; Jotunn decodes
            // the bytes through Unity's LoadImage, which also takes JPG.
            if (!File.Exists(path) || !File.ReadAllBytes(path).Take(8).SequenceEqual(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 }))
                return null;
            return new Sprite { name = path };
        }
    }
}

/*
 * Adds a craftable poison arrow item to Valheim through BepInEx and Jotunn. Awake binds the recipe
 * and balance config entries and subscribes RegisterItems to Jotunn's vanilla-prefab event. When
 * that event fires, RegisterItems copies the vanilla ArrowPoison prefab, applies the configured
 * name, damage, stack size and an icon found on disk, then registers the item and a workbench
 * recipe. A success sets a flag and unsubscribes the handler, while a failure is only logged and
 * leaves the handler subscribed, so a later firing runs it again.
 */
using System;
using System.IO;
using BepInEx;
using BepInEx.Configuration;
using Jotunn.Configs;
using Jotunn.Entities;
using Jotunn.Managers;
using Jotunn.Utils;
using UnityEngine;

namespace ValdeNor.PoisonArrows
{
    [BepInPlugin(ModGuid, ModName, ModVersion)]
    [BepInDependency(Jotunn.Main.ModGuid)]
    public class PoisonArrowMod : BaseUnityPlugin
    {
        public const string ModGuid = "pl.daldevan.poisonarrows";
        public const string ModName = "Daldevan - Poison Arrows";
        public const string ModVersion = "1.0.1";

        private const string PoisonArrowPrefab = "Daldevan_PoisonArrow";

        /// <summary>
        /// Set only after both the item and its recipe were accepted, so a repeated event cannot
        /// register them twice.
        /// </summary>
        private bool itemsRegistered;

        private ConfigEntry<int> woodCost;
        private ConfigEntry<int> featherCost;
        private ConfigEntry<int> pukeberryCost;
        private ConfigEntry<int> craftAmount;

        private ConfigEntry<float> pierceDamage;
        private ConfigEntry<float> poisonDamage;

        private void Awake()
        {
            woodCost = Config.Bind("Recipe", "Wood", 8, "Wood required to craft Poison Arrows.");
            featherCost = Config.Bind("Recipe", "Feathers", 2, "Feathers required to craft Poison Arrows.");
            pukeberryCost = Config.Bind("Recipe", "Pukeberries", 2, "Pukeberries required to craft Poison Arrows.");
            craftAmount = Config.Bind("Recipe", "CraftAmount", 20, "How many Poison Arrows are crafted at once.");

            pierceDamage = Config.Bind("Balance", "PierceDamage", 12f, "Pierce damage dealt by Poison Arrows.");
            poisonDamage = Config.Bind("Balance", "PoisonDamage", 10f, "Poison damage dealt by Poison Arrows.");

            PrefabManager.OnVanillaPrefabsAvailable += RegisterItems;

            Logger.LogInfo("Poison Arrows loaded. Waiting for vanilla prefabs.");
        }

        private void RegisterItems()
        {
            if (itemsRegistered)
                return;

            try
            {
                // The first argument names the new prefab and must equal the recipe's Item; the
                // second is the vanilla prefab it is copied from.
                CustomItem poisonArrow = new CustomItem(PoisonArrowPrefab, "ArrowPoison");

                // Shared data is edited before AddItem, so the item is registered with the
                // configured values already in place.
                ConfigurePoisonArrow(poisonArrow);

                if (!ItemManager.Instance.AddItem(poisonArrow))
                    throw new Exception("Jotunn rejected Poison Arrow.");

                RecipeConfig recipe = new RecipeConfig();
                recipe.Name = "Recipe_Daldevan_PoisonArrow";
                recipe.Item = PoisonArrowPrefab;
                // Clamped to at least 1, so a CraftAmount of 0 or -5 still yields 1 arrow per
                // craft.
                recipe.Amount = Mathf.Max(1, craftAmount.Value);
                recipe.CraftingStation = "piece_workbench";
                recipe.MinStationLevel = 1;

                // The same clamp applies to each cost, so a config value of 0 still requires one
                // of that material.
                recipe.AddRequirement("Wood", Mathf.Max(1, woodCost.Value), 0);
                recipe.AddRequirement("Feathers", Mathf.Max(1, featherCost.Value), 0);
                recipe.AddRequirement("Pukeberries", Mathf.Max(1, pukeberryCost.Value), 0);

                CustomRecipe jotunnRecipe = new CustomRecipe(recipe);

                if (!ItemManager.Instance.AddRecipe(jotunnRecipe))
                    throw new Exception("Jotunn rejected Poison Arrow recipe.");

                itemsRegistered = true;

                // Unsubscribed only on success; the exception path skips this line.
                PrefabManager.OnVanillaPrefabsAvailable -= RegisterItems;

                Logger.LogInfo("Poison Arrow registered successfully.");
                // Logs the raw config values, not the clamped ones, so a Wood setting of 0 is
                // logged as 0 although the recipe asks for 1.
                Logger.LogInfo(
                    "Poison Arrow recipe registered: " +
                    "Wood=" + woodCost.Value +
                    ", Feathers=" + featherCost.Value +
                    ", Pukeberries=" + pukeberryCost.Value +
                    ", Amount=" + craftAmount.Value);
            }
            catch (Exception exception)
            {
                Logger.LogError("Error while registering Poison Arrow: " + exception);
            }
        }

        private void ConfigurePoisonArrow(CustomItem poisonArrow)
        {
            // Shared data is the per-item-type block, so these edits apply to every Poison Arrow
            // rather than to a single stack.
            ItemDrop.ItemData.SharedData shared = poisonArrow.ItemDrop.m_itemData.m_shared;

            shared.m_name = "Poison Arrow";
            shared.m_description = "Simple arrows coated with toxic pukeberry juice.";
            shared.m_damages.m_pierce = pierceDamage.Value;
            shared.m_damages.m_poison = poisonDamage.Value;
            shared.m_maxStackSize = 200;

            // If no icon is found or loaded, only a warning is logged and the icons copied from
            // the base prefab stay in place.
            SetIcon(shared, "poison_arrow.png");
        }

        private void SetIcon(ItemDrop.ItemData.SharedData data, string fileName)
        {
            string path = FindModFile(fileName);

            if (string.IsNullOrEmpty(path))
            {
                Logger.LogWarning("Could not find icon: " + fileName);
                return;
            }

            Sprite sprite = AssetUtils.LoadSpriteFromFile(path);

            if (sprite != null)
            {
                data.m_icons = new[] { sprite };
                Logger.LogInfo("Loaded icon: " + path);
            }
            else
            {
                Logger.LogWarning("Failed to load icon: " + path);
            }
        }

        /// <summary>
        /// Looks for the file in the assembly's folder and up to three parent folders, checking
        /// each folder and its Assets subfolder, then falls back to a recursive search under the
        /// assembly folder. Returns null if none match or the assembly location is empty.
        /// </summary>
        private string FindModFile(string fileName)
        {
            string assemblyPath =
                Path.GetDirectoryName(typeof(PoisonArrowMod).Assembly.Location);

            if (string.IsNullOrEmpty(assemblyPath))
                return null;

            string current = assemblyPath;

            // For a DLL in BepInEx/plugins/X, the four passes check X, plugins, BepInEx, and the
            // folder above BepInEx.
            for (int i = 0; i < 4; i++)
            {
                if (string.IsNullOrEmpty(current))
                    break;

                string candidate = Path.Combine(current, fileName);
                if (File.Exists(candidate))
                    return candidate;

                string candidateAssets = Path.Combine(current, "Assets", fileName);
                if (File.Exists(candidateAssets))
                    return candidateAssets;

                DirectoryInfo parent = Directory.GetParent(current);
                if (parent == null)
                    break;

                current = parent.FullName;
            }

            try
            {
                // This recursive search can throw on unreadable folders; the exception is logged
                // and null is returned. If several files match, the first entry in the returned
                // array is used.
                string[] files = Directory.GetFiles(
                    assemblyPath,
                    fileName,
                    SearchOption.AllDirectories);

                if (files.Length > 0)
                    return files[0];
            }
            catch (Exception exception)
            {
                Logger.LogWarning("File search failed for " + fileName + ": " + exception.Message);
            }

            return null;
        }
    }
}

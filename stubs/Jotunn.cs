// Stand-in for Jotunn, the Valheim mod library: skills, cloned items with recipes, status effects, the items-ready event.
using Jotunn.Configs;
using System;
using System.Buffers.Binary;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public sealed class ConfigurationManagerAttributes
{
    public bool IsAdminOnly;
}

namespace Jotunn
{
    public static class Main
    {
        public const string ModGuid = "com.jotunn.jotunn";
    }
}

namespace Jotunn.Utils
{
    public enum CompatibilityLevel { EveryoneMustHaveMod }
    public enum VersionStrictness { Patch }

    public sealed class NetworkCompatibility(CompatibilityLevel level, VersionStrictness versionStrictness) : Attribute;

    public static class AssetUtils
    {
        // Only the size, from the PNG header.
        public static void LoadImage(Texture2D texture, byte[] data)
        {
            texture.width = BinaryPrimitives.ReadInt32BigEndian(data.AsSpan(16));
            texture.height = BinaryPrimitives.ReadInt32BigEndian(data.AsSpan(20));
        }
    }
}

namespace Jotunn.Configs
{
    public sealed class SkillConfig
    {
        public string Identifier, Name, Description;
        public float IncreaseStep;
        public Sprite Icon;
    }

    public sealed class ItemConfig
    {
        public string Name, Description, CraftingStation;
        public int MinStationLevel, Amount;
        public RequirementConfig[] Requirements;
    }

    public sealed class RequirementConfig(string item, int amount, bool recover = false)
    {
        public string Item { get; } = item;
        public int Amount { get; } = amount;
        public bool Recover { get; } = recover;
    }
}

namespace Jotunn.Entities
{
    public sealed class CustomItem
    {
        public GameObject ItemPrefab { get; }
        public ItemDrop ItemDrop { get; }
        public Recipe Recipe { get; }

        public CustomItem(string name, string basePrefabName, ItemConfig itemConfig)
        {
            ItemPrefab = UnityEngine.Object.Instantiate(ObjectDB.instance.GetItemPrefab(basePrefabName));
            ItemPrefab.name = name;
            ItemDrop = ItemPrefab.GetComponent<ItemDrop>();
            var shared = ItemDrop.m_itemData.m_shared.Clone();
            (shared.m_name, shared.m_description) = (itemConfig.Name, itemConfig.Description);
            ItemDrop.m_itemData = new ItemDrop.ItemData { m_shared = shared };
            Recipe = new Recipe
            {
                m_item = ItemDrop,
                m_amount = itemConfig.Amount,
                m_craftingStation = itemConfig.CraftingStation,
                m_minStationLevel = itemConfig.MinStationLevel,
                m_resources = itemConfig.Requirements
                    .Select(r => new Piece.Requirement { m_resItem = r.Item, m_amount = r.Amount, m_recover = r.Recover }).ToArray()
            };
        }
    }

    /// <summary>
    /// fixReference is ignored here. Jotunn uses it to swap mock references for their vanilla
    /// objects.
    /// </summary>
    public sealed class CustomStatusEffect(StatusEffect statusEffect, bool fixReference)
    {
        public StatusEffect StatusEffect { get; } = statusEffect;
    }
}

namespace Jotunn.Managers
{
    using Jotunn.Entities;

    public static class PrefabManager
    {
        public static event Action OnVanillaPrefabsAvailable;

        internal static void VanillaPrefabsAvailable() => OnVanillaPrefabsAvailable?.Invoke();
    }

    public sealed class SkillManager
    {
        public static SkillManager Instance { get; } = new();
        private readonly Dictionary<string, SkillConfig> skills = new();

        // One SkillType for each identifier.
        public Skills.SkillType AddSkill(SkillConfig skillConfig)
        {
            skills[skillConfig.Identifier] = skillConfig;
            // string.GetHashCode changes between runs on .NET, so this value holds only within one
            // process. Jotunn derives it from a stable hash of the identifier.
            return (Skills.SkillType)Math.Abs(skillConfig.Identifier.GetHashCode());
        }

        public SkillConfig GetSkill(string identifier) => skills[identifier];
    }

    public sealed class ItemManager
    {
        public static ItemManager Instance { get; } = new();

        /// <summary>
        /// Adds the item straight into the current database. Jotunn instead keeps the item and
        /// injects it into the ObjectDB when that loads.
        /// </summary>
        public void AddItem(CustomItem customItem)
        {
            ObjectDB.instance.m_items.Add(customItem.ItemPrefab);
            ObjectDB.instance.m_recipes.Add(customItem.Recipe);
        }

        public void AddStatusEffect(CustomStatusEffect customStatusEffect) =>
            ObjectDB.instance.m_StatusEffects.Add(customStatusEffect.StatusEffect);
    }
}

/*
 * Adds two craftable gear items, cloned from the BeltStrength and Wishbone prefabs, that share one
 * status effect, and rewrites the ship's wind lookups. While a boat's captain has either item
 * equipped, the wind direction becomes the boat's flattened forward axis and the intensity becomes
 * 1, a constant tailwind. Each client publishes its own equipped flag on its player's network
 * object, so the client running the ship's code can check a remote captain.
 */
using HarmonyLib;
using Jotunn.Configs;
using Jotunn.Entities;
using Jotunn.Managers;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Reflection.Emit;
using UnityEngine;

namespace SailingProgression;

public static class TailwindItems
{
    public const string Id = Plugin.Id;
    public const string Belt = "TailwindBelt";
    public const string Charm = "TailwindCharm";
    public const string ActiveKey = "selbedor.tailwindgear.equipped";
    public const string Favor = "NjordsFavor";
    private static readonly AccessTools.FieldRef<Ship, List<Player>> Aboard =
        AccessTools.FieldRefAccess<Ship, List<Player>>("m_players");
    /// <summary>
    /// Created once and shared by both items.
    /// </summary>
    private static StatusEffect favor;

    public static void Initialize()
    {
        PrefabManager.OnVanillaPrefabsAvailable += Register;
    }

    /// <summary>
    /// Runs once, because it unsubscribes itself after adding both items.
    /// </summary>
    private static void Register()
    {
        Add(Belt, "BeltStrength", "Njord's Belt", ItemDrop.ItemData.ItemType.Utility);
        Add(Charm, "Wishbone", "Njord's Charm", ItemDrop.ItemData.ItemType.Trinket);
        PrefabManager.OnVanillaPrefabsAvailable -= Register;
    }

    private static void Add(string name, string source, string label, ItemDrop.ItemData.ItemType slot)
    {
        var item = new CustomItem(name, source, new ItemConfig
        {
            Name = label,
            Description = "Equip to gain Njord's Favor: steady tailwind while steering a boat. Belt and charm provide the same effect and do not stack.",
            CraftingStation = "piece_workbench",
            MinStationLevel = 1,
            Amount = 1,
            Requirements = new[]
            {
                new RequirementConfig("SerpentScale", 5, recover: true),
                new RequirementConfig("TrophySerpent", 1, recover: true),
                new RequirementConfig("Bronze", name == Charm ? 10 : 5, recover: true),
                new RequirementConfig("LeatherScraps", name == Charm ? 5 : 10, recover: true)
            }
        });

        var shared = item.ItemDrop.m_itemData.m_shared;
        shared.m_itemType = slot;
        shared.m_equipStatusEffect = null;
        shared.m_maxStackSize = 1;
        shared.m_maxQuality = 1;
        shared.m_useDurability = false;
        TailwindVisuals.Apply(item.ItemPrefab, name == Charm);
        if (!favor)
        {
            favor = ScriptableObject.CreateInstance<StatusEffect>();
            favor.name = Favor;
            favor.m_name = "Njord's Favor";
            favor.m_tooltip = "Steady tailwind while steering a boat.";
            // The icon comes from the first item registered, which is the belt.
            favor.m_icon = shared.m_icons[0];
            ItemManager.Instance.AddStatusEffect(new CustomStatusEffect(favor, fixReference: false));
        }
        shared.m_equipStatusEffect = favor;
        ItemManager.Instance.AddItem(item);
    }

    public static bool Equipped(Player player)
    {
        // Matches items by drop prefab name, so either item counts and wearing both changes
        // nothing.
        return player.GetInventory().GetAllItems().Any(i => i.m_equipped && i.m_dropPrefab &&
            (i.m_dropPrefab.name == Belt || i.m_dropPrefab.name == Charm));
    }

    public static void Update()
    {
        var player = Player.m_localPlayer;
        if (!player)
            return;
        var view = player.GetComponent<ZNetView>();
        if (!view || !view.IsValid() || !view.IsOwner())
            return;
        var active = Equipped(player);
        // Writes only when the flag changes, which avoids a network update on every frame.
        if (view.GetZDO().GetBool(ActiveKey, false) != active)
            view.GetZDO().Set(ActiveKey, active);
    }

    public static Player Captain(Ship ship)
    {
        if (!ship || !ship.m_shipControlls)
            return null;
        var id = ship.m_shipControlls.GetUser();
        // ID 0 means nobody is steering; otherwise the result is the first living player aboard
        // with that ID.
        return id == 0 ? null : Aboard(ship).FirstOrDefault(p => p && !p.IsDead() && p.GetPlayerID() == id);
    }

    public static bool Active(Ship ship)
    {
        var player = Captain(ship);
        if (!player)
            return false;
        // For a local captain the inventory is checked directly; a remote captain is judged by the
        // flag their client published, which is false if missing.
        if (player == Player.m_localPlayer)
            return Equipped(player);
        var view = player.GetComponent<ZNetView>();
        return view && view.IsValid() && view.GetZDO().GetBool(ActiveKey, false);
    }

    public static Vector3 Direction(EnvMan env, Ship ship)
    {
        // Projecting forward onto the horizontal plane and normalising gives wind blowing the way
        // the bow points.
        return Active(ship)
            ? Vector3.ProjectOnPlane(ship.transform.forward, Vector3.up).normalized
            : env.GetWindDir();
    }

    public static float Intensity(EnvMan env, Ship ship)
    {
        return Active(ship) ? 1f : env.GetWindIntensity();
    }

    public static void Shutdown()
    {
        // Removes the subscription in case the prefabs never became available before shutdown.
        PrefabManager.OnVanillaPrefabsAvailable -= Register;
    }

    [HarmonyPatch]
    private static class BoatWind
    {
        /// <summary>
        /// Applies one transpiler to these four Ship methods.
        /// </summary>
        private static IEnumerable<MethodBase> TargetMethods()
        {
            foreach (var name in new[] { "GetSailForce", "GetWindAngleFactor", "UpdateSail", "GetWindAngle" })
                yield return AccessTools.Method(typeof(Ship), name);
        }

        private static IEnumerable<CodeInstruction> Transpiler(IEnumerable<CodeInstruction> instructions)
        {
            var direction = AccessTools.Method(typeof(EnvMan), nameof(EnvMan.GetWindDir));
            var intensity = AccessTools.Method(typeof(EnvMan), nameof(EnvMan.GetWindIntensity));
            foreach (var instruction in instructions)
            {
                var wind = instruction.Calls(direction);
                var magnitude = instruction.Calls(intensity);
                if (wind || magnitude)
                {
                    // The original call leaves the EnvMan instance on the stack. Pushing argument
                    // 0 after it supplies the ship, which matches the static (EnvMan, Ship)
                    // signatures of Direction and Intensity.
                    var self = new CodeInstruction(OpCodes.Ldarg_0);
                    // Labels and exception blocks move to the inserted load, so jumps that
                    // targeted the original call now land before the pushed argument.
                    if (instruction.labels.Count > 0)
                    {
                        self.labels.AddRange(instruction.labels);
                        instruction.labels.Clear();
                    }
                    if (instruction.blocks.Count > 0)
                    {
                        self.blocks.AddRange(instruction.blocks);
                        instruction.blocks.Clear();
                    }
                    yield return self;
                    // Any number of matches, including none, is accepted.
                    instruction.opcode = OpCodes.Call;
                    instruction.operand = AccessTools.Method(typeof(TailwindItems), wind ? nameof(Direction) : nameof(Intensity));
                }
                yield return instruction;
            }
        }
    }
}

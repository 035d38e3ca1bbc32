/*
 * Registers the Sailing skill, the server-synced bonus settings and all Harmony patches. Once per
 * second, Update tracks the local player's boat, grants Sailing experience for sustained real
 * travel, and publishes the player's level on their network object. The ship's owner reads the
 * captain's level from there to scale sail force, rowing force and incoming hull damage. The
 * bonuses therefore follow whoever steers, not whichever client owns the ship.
 */
using BepInEx;
using BepInEx.Configuration;
using HarmonyLib;
using Jotunn.Configs;
using Jotunn.Managers;
using Jotunn.Utils;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Reflection.Emit;
using UnityEngine;

namespace SailingProgression;

[BepInPlugin(Id, "Sailing Progression", "0.1.12")]
[BepInDependency(Jotunn.Main.ModGuid)]
[NetworkCompatibility(CompatibilityLevel.EveryoneMustHaveMod, VersionStrictness.Patch)]
public sealed class Plugin : BaseUnityPlugin
{
    public const string Id = "selbedor.sailingprogression";
    public const string LevelKey = Id + ".level";
    /// <summary>
    /// Set in Awake; the static patches read configuration through it.
    /// </summary>
    private static Plugin instance;
    public static Skills.SkillType Sailing { get; private set; }
    public ConfigEntry<float> ExperienceMultiplier { get; private set; }
    public ConfigEntry<float> MaximumSpeedBonus { get; private set; }
    public ConfigEntry<float> MaximumEnduranceBonus { get; private set; }

    private Harmony harmony;
    /// <summary>
    /// Sampling state: the tracked player and ship pair, the last position and time, the journey
    /// start, the next sample time, and the seconds built up by consecutive valid samples.
    /// </summary>
    private Player sampledPlayer;
    private Ship sampledShip;
    private Vector3 previousPosition;
    private Vector3 journeyStart;
    private float nextSample;
    private float previousTime;
    private float qualifyingSeconds;
    /// <summary>
    /// Accessor for the ship's private list of players aboard.
    /// </summary>
    private static readonly AccessTools.FieldRef<Ship, List<Player>> Players =
        AccessTools.FieldRefAccess<Ship, List<Player>>("m_players");

    private void Awake()
    {
        instance = this;
        TailwindItems.Initialize();
        MaximumSpeedBonus = Config.Bind("Bonuses", "Maximum Speed Bonus", 40f,
            new ConfigDescription("Maximum speed bonus in percent at Sailing level 100, for sails and rowing (including reverse). Level 50 receives 75% of this bonus. Default 40 means +30% at level 50 and approximately +40% at level 100. Server synchronized.",
                new AcceptableValueRange<float>(0f, 100f),
                new ConfigurationManagerAttributes { IsAdminOnly = true }));
        MaximumEnduranceBonus = Config.Bind("Bonuses", "Maximum Endurance Bonus", 30f,
            new ConfigDescription("Extra damage the hull can endure, in percent at Sailing level 100. Scales evenly with skill level. Default 30 means +15% at level 50 and +30% at level 100. Does not repair the boat. Server synchronized.",
                new AcceptableValueRange<float>(0f, 100f),
                new ConfigurationManagerAttributes { IsAdminOnly = true }));
        ExperienceMultiplier = Config.Bind("Progression", "Sailing XP Multiplier", 1f,
            new ConfigDescription("Sailing experience for everyone aboard. 1 = normal, 10 = ten times the experience. The server value applies to all players. Does not change speed or endurance per level.",
                new AcceptableValueRange<float>(1f, 10f),
                new ConfigurationManagerAttributes { IsAdminOnly = true }));
        // LoadImage replaces this 2×2 texture's contents and size with the embedded Icon.png.
        var texture = new Texture2D(2, 2);
        Sprite icon;
        using (var stream = typeof(Plugin).Assembly.GetManifestResourceStream(typeof(Plugin).Namespace + ".Icon.png"))
        using (var memory = new MemoryStream())
        {
            stream.CopyTo(memory);
            AssetUtils.LoadImage(texture, memory.ToArray());
            icon = Sprite.Create(texture,
                new Rect(0, 0, texture.width, texture.height), new Vector2(.5f, .5f));
        }

        Sailing = SkillManager.Instance.AddSkill(new SkillConfig
        {
            Identifier = "selbedor.sailingprogression.sailing",
            Name = "Sailing",
            Description = "Sailing speed and endurance",
            IncreaseStep = 1f,
            Icon = icon
        });
        // Patching runs after instance and the config entries are set, because the patches
        // dereference them.
        harmony = new Harmony(Id);
        harmony.PatchAll(typeof(Plugin).Assembly);
        Logger.LogInfo("Sailing Progression 0.1.12 loaded.");
    }

    private void OnDestroy()
    {
        TailwindItems.Shutdown();
        harmony?.UnpatchSelf();
    }

    public static Player Captain(Ship ship)
    {
        if (!ship || !ship.m_shipControlls)
            return null;

        // GetUser gives the ID of the player at the controls, and 0 means nobody is steering. Only
        // a living player found aboard counts.
        var id = ship.m_shipControlls.GetUser();
        if (id == 0)
            return null;

        foreach (var player in Players(ship))
        {
            if (player && !player.IsDead() && player.GetPlayerID() == id)
                return player;
        }
        return null;
    }

    public static float CaptainLevel(Ship ship)
    {
        var player = Captain(ship);
        if (!player)
            return 0f;
        // The local player's skill is read directly. Any other captain's level comes from the
        // value their client published under LevelKey, and is 0 if none has arrived.
        if (player == Player.m_localPlayer)
            return Balance.Level(player.GetSkills().GetSkillLevel(Sailing));

        var view = player.GetComponent<ZNetView>();
        return view && view.IsValid() ? Balance.Level(view.GetZDO().GetFloat(LevelKey, 0f)) : 0f;
    }

    private void Update()
    {
        TailwindItems.Update();
        var now = Time.time;
        // Limits sampling to about once per second of game time.
        if (now < nextSample)
            return;
        nextSample = now + 1f;

        var player = Player.m_localPlayer;
        var ship = Ship.GetLocalShip();
        // Any break in riding the local ship drops the tracked pair, so the next valid tick starts
        // a new journey.
        if (!player || player.IsDead() || !ship || !ship.IsPlayerInBoat(player) || !Riding(player, ship))
        {
            ResetSample();
            return;
        }
        var view = player.GetComponent<ZNetView>();
        if (!view || !view.IsValid() || !view.IsOwner())
        {
            ResetSample();
            return;
        }
        // Publishing the level on every tick spent riding keeps the owner's bonus calculation
        // current.
        view.GetZDO().Set(LevelKey, Balance.Level(player.GetSkills().GetSkillLevel(Sailing)));
        var position = ship.transform.position;
        // The first tick for a new player and ship pair only records position and time; no sample
        // is judged yet.
        if (sampledPlayer != player || sampledShip != ship)
        {
            sampledPlayer = player;
            sampledShip = ship;
            previousPosition = position;
            previousTime = now;
            journeyStart = position;
            qualifyingSeconds = 0f;
            return;
        }

        var elapsed = now - previousTime;
        var movement = position - previousPosition;
        movement.y = 0f;
        previousPosition = position;
        previousTime = now;
        // A tick counts only if the speed setting is not Stop and the gap and distance are
        // plausible. A single failure restarts the journey from the current position.
        var sailing = ship.GetSpeedSetting() != Ship.Speed.Stop && Balance.ValidSample(elapsed, movement.magnitude);
        if (!sailing)
        {
            qualifyingSeconds = 0f;
            journeyStart = position;
            return;
        }
        qualifyingSeconds += elapsed;
        if (qualifyingSeconds < 10f)
            return;

        // Once ten or more qualifying seconds build up, the net displacement since journeyStart is
        // judged, so circling in place fails even when every sample passes.
        var journey = position - journeyStart;
        journey.y = 0f;
        var valid = Balance.ValidJourney(qualifyingSeconds, journey.magnitude);
        qualifyingSeconds = 0f;
        journeyStart = position;
        if (!valid)
            return;

        // Each accepted journey grants 3 base experience times the clamped multiplier, for example
        // 6 at multiplier 2, then publishes the level again in case it rose.
        player.RaiseSkill(Sailing, 3f * Balance.ExperienceMultiplier(ExperienceMultiplier.Value));
        view.GetZDO().Set(LevelKey, Balance.Level(player.GetSkills().GetSkillLevel(Sailing)));
    }

    private void ResetSample()
    {
        // Clearing the pair makes the next valid tick record fresh positions.
        sampledPlayer = null;
        sampledShip = null;
        qualifyingSeconds = 0f;
    }

    public static bool Riding(Player player, Ship ship)
    {
        // Steering this ship's controls, standing on it, or being attached to a point inside it
        // counts as riding straight away.
        if (ReferenceEquals(player.GetDoodadController(), ship.m_shipControlls) ||
            player.GetStandingOnShip() == ship || player.IsAttachedToShip() && player.GetAttachPoint() &&
            player.GetAttachPoint().GetComponentInParent<Ship>() == ship)
            return true;
        RaycastHit? nearest = null;
        // Otherwise, a 1.5-unit ray is cast down from 0.3 units above the feet, skipping layer 2
        // (Unity's Ignore Raycast layer) and triggers. It finds the nearest surface that is not
        // part of the player, and the player is riding if that surface belongs to this ship.
        foreach (var hit in Physics.RaycastAll(player.transform.position + Vector3.up * .3f,
            Vector3.down, 1.5f, ~(1 << 2), QueryTriggerInteraction.Ignore))
        {
            if (hit.collider.GetComponentInParent<Player>() != player && (!nearest.HasValue || hit.distance < nearest.Value.distance))
                nearest = hit;
        }
        return nearest.HasValue && nearest.Value.collider.GetComponentInParent<Ship>() == ship;
    }

    public static float ObservedSpeed(Ship ship)
    {
        // The owner uses the simulated speed. Other clients project the network-synced velocity
        // onto the ship's forward axis to get a signed forward speed, or 0 without a valid network
        // view.
        if (ship.IsOwner())
            return ship.GetSpeed();
        var view = ship.GetComponent<ZNetView>();
        return !view || !view.IsValid()
            ? 0f
            : Vector3.Dot(view.GetZDO().GetVec3(ZDOVars.s_velHash, Vector3.zero), ship.transform.forward);
    }

    public static float RowingForce(Ship ship)
    {
        // Replaces each read of m_backwardForce in the ship's physics update. Only the owner
        // scales it, by the same squared factor as the sails: level 100 with the default 40 gives
        // 1.4² = 1.96 times the force.
        return ship.m_backwardForce * (ship.IsOwner() ? Balance.SailForce(CaptainLevel(ship), instance.MaximumSpeedBonus.Value) : 1f);
    }

    [HarmonyPatch(typeof(Ship), "GetSailForce")]
    private static class SailPatch
    {
        private static void Postfix(Ship __instance, ref Vector3 __result)
        {
            // Only the owner scales the sail force vector, the same client that scales rowing.
            if (__instance.IsOwner())
                __result *= Balance.SailForce(CaptainLevel(__instance), instance.MaximumSpeedBonus.Value);
        }
    }

    [HarmonyPatch(typeof(WearNTear), "ApplyDamage")]
    private static class HullPatch
    {
        private static void Prefix(WearNTear __instance, ref float damage)
        {
            var ship = __instance.GetComponent<Ship>();
            // Only positive damage on the owner is reduced. At level 100 with the default 30,
            // damage is divided by 1.3, so 100 becomes about 77.
            if (ship && ship.IsOwner() && damage > 0f)
                damage /= Balance.Endurance(CaptainLevel(ship), instance.MaximumEnduranceBonus.Value);
        }
    }

    [HarmonyPatch(typeof(Ship), "CustomFixedUpdate")]
    private static class RowingPatch
    {
        private static IEnumerable<CodeInstruction> Transpiler(IEnumerable<CodeInstruction> instructions)
        {
            var field = AccessTools.Field(typeof(Ship), "m_backwardForce");
            var replacement = AccessTools.Method(typeof(Plugin), nameof(Plugin.RowingForce));
            var replaced = 0;
            foreach (var instruction in instructions)
            {
                // Copying keeps each instruction's labels and exception blocks and leaves the
                // input untouched.
                var patched = new CodeInstruction(instruction);
                // The field load pops the Ship reference and pushes a float, and the static
                // RowingForce(Ship) call does the same, so the stack stays balanced.
                if (patched.LoadsField(field))
                {
                    patched.opcode = OpCodes.Call;
                    patched.operand = replacement;
                    replaced++;
                }
                yield return patched;
            }
            // Any number of reads other than two aborts the patch with an error.
            if (replaced != 2)
                throw new System.InvalidOperationException("Unsupported Ship rowing code: expected two propulsion reads.");
        }
    }
}

global using SailingProgression;
global using UnityEngine;
global using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests;

// The plugin loaded as the example loads it, then the weather and the item database.
public sealed class Game : IDisposable
{
    /// <summary>
    /// Each Karve is placed 100 further along x, so one ship's 3 × 8 box never overlaps another's.
    /// </summary>
    private static int s_ships;
    private readonly GameObject loader = new("BepInEx_Manager");
    public readonly Plugin Plugin;

    /// <summary>
    /// Every Game replaces the static EnvMan and ObjectDB instances, which is why tests run one at
    /// a time.
    /// </summary>
    public Game()
    {
        Plugin = loader.AddComponent<Plugin>();
        new GameObject().AddComponent<EnvMan>();
        new GameObject().AddComponent<ObjectDB>();
    }

    public void Dispose()
    {
        UnityEngine.Object.Destroy(loader);
        ObjectDB.instance.m_StatusEffects.ForEach(UnityEngine.Object.Destroy);
    }

    // A Karve of its own with a player at the helm: the local one, or one on another client.
    public static (Ship, Player) Captain(float level, bool local = true)
    {
        var ship = Spawn.Karve(new Vector3(100f * ++s_ships, 0, 0));
        var player = Aboard(ship, local);
        player.StartDoodadControl(ship.m_shipControlls);
        if (local)
            player.RaiseSkill(Plugin.Sailing, level);
        else
            player.GetComponent<ZNetView>().GetZDO().Set(Plugin.LevelKey, level);
        return (ship, player);
    }

    public static Player Aboard(Ship ship, bool local = true)
    {
        // Local players stand at x 1 and remote ones at 0, so two on one deck never share a spot.
        var player = Spawn.Player(ship, new Vector3(local ? 1 : 0, 0, 0));
        player.GetComponent<ZNetView>().m_remote = !local;
        return local ? Player.m_localPlayer = player : player;
    }

    public static void Run(float seconds)
    {
        for (var step = 0; step < seconds * 50; step++)
            Time.Step(.02f);
    }
}

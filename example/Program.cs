// BepInEx's and the game's part: load the plugin, start the game, run its frames. Arguments: SECONDS SPEED LEVEL [ITEM]
using SailingProgression;
using UnityEngine;

// Adding the plugin runs its Awake at once, before the weather and item database below exist.
// Destroying this object at the end runs the plugin's OnDestroy, if it has one.
var loader = new GameObject("BepInEx_Manager");
loader.AddComponent<Plugin>();

new GameObject().AddComponent<EnvMan>().m_windDir = new Vector3(1, 0, 0);
// The database's Awake adds the vanilla items and then raises the prefabs-available event, so
// recipes added in answer to it appear in the listing below.
new GameObject().AddComponent<ObjectDB>();
foreach (var recipe in ObjectDB.instance.m_recipes)
    Console.WriteLine($"{recipe.m_item.gameObject.name}, {recipe.m_item.m_itemData.m_shared.m_itemType}: {recipe.m_craftingStation} {recipe.m_minStationLevel}, " +
        string.Join(", ", recipe.m_resources.Select(r => $"{r.m_amount} {r.m_resItem}")));

var ship = Spawn.Karve(Vector3.zero);
// The player stands 3 m aft on the deck and is one of the players the ship carries along.
var player = Player.m_localPlayer = Spawn.Player(ship, new Vector3(0, 0, -3));
player.StartDoodadControl(ship.m_shipControlls);
player.RaiseSkill(Plugin.Sailing, float.Parse(args[2]));
if (args.Length > 3)
    player.GetInventory().GetAllItems().Add(new() { m_dropPrefab = ObjectDB.instance.GetItemPrefab(args[3]), m_equipped = true });
ship.m_speed = Enum.Parse<Ship.Speed>(args[1]);

// Each second of args[0] is fifty .02 s steps, so 60 gives 3000 steps. A report prints every 500
// steps, which is every 10 s.
for (var step = 1; step <= float.Parse(args[0]) * 50; step++)
{
    Time.Step(.02f);
    if (step % 500 == 0)
        Console.WriteLine($"{step / 50}s: Sailing {player.GetSkills().GetSkillLevel(Plugin.Sailing)}, speed {Plugin.ObservedSpeed(ship):0.00} m/s");
}

var hull = ship.GetComponent<WearNTear>();
var health = hull.m_health;
hull.ApplyDamage(100f);
Console.WriteLine($"100 damage cost the hull {health - hull.m_health:0.00}.");
UnityEngine.Object.Destroy(loader);

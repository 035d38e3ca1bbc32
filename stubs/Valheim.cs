// Stand-in for Valheim, the game: the classes the mod names, each member doing the plain thing its name says.
using Jotunn.Managers;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class Skills
{
    public enum SkillType { None }
    public readonly Dictionary<SkillType, float> m_levels = new();
    public float GetSkillLevel(SkillType skillType) => m_levels.GetValueOrDefault(skillType);
}

public class ZDO
{
    private readonly Dictionary<object, object> m_values = new();
    public void Set(object key, object value) => m_values[key] = value;
    private T Get<T>(object key, T fallback) => m_values.TryGetValue(key, out var value) ? (T)value : fallback;
    public float GetFloat(string name, float fallback) => Get(name, fallback);
    public bool GetBool(string name, bool fallback) => Get(name, fallback);
    public Vector3 GetVec3(int hash, Vector3 fallback) => Get(hash, fallback);
}

public static class ZDOVars
{
    public static readonly int s_velHash = "vel".GetHashCode();
}

public class ZNetView : MonoBehaviour
{
    public bool m_remote; // owned elsewhere
    private readonly ZDO m_zdo = new();
    /// <summary>
    /// This is always true here, since the ZDO is created with the view. In the game a view can
    /// lack or lose its ZDO.
    /// </summary>
    public bool IsValid() => m_zdo != null;
    public bool IsOwner() => !m_remote;
    public ZDO GetZDO() => m_zdo;
}

public class Player : MonoBehaviour
{
    public static Player m_localPlayer;
    private static long s_lastID;
    public long m_playerID = ++s_lastID;
    public bool m_dead;
    public Ship m_standingOnShip;
    public bool m_attachedToShip;
    public Transform m_attachPoint;
    public ShipControlls m_doodadController;
    private readonly Skills m_skills = new();
    private readonly Inventory m_inventory = new();

    public bool IsDead() => m_dead;
    public long GetPlayerID() => m_playerID;
    public Skills GetSkills() => m_skills;
    public Inventory GetInventory() => m_inventory;
    /// <summary>
    /// Adds value straight to the level, capped at 100. The game instead adds value as experience,
    /// scaled by the skill's step, and levels up one at a time.
    /// </summary>
    public void RaiseSkill(Skills.SkillType skill, float value = 1f) => m_skills.m_levels[skill] = Math.Min(100f, m_skills.GetSkillLevel(skill) + value);
    public ShipControlls GetDoodadController() => m_doodadController;
    public Ship GetStandingOnShip() => m_standingOnShip;
    public bool IsAttachedToShip() => m_attachedToShip;
    public Transform GetAttachPoint() => m_attachPoint;
    public Ship GetControlledShip() => m_doodadController ? m_doodadController.m_ship : null;

    public void StartDoodadControl(ShipControlls controls)
    {
        m_doodadController = controls;
        controls.m_user = m_playerID;
    }
}

public class ShipControlls : MonoBehaviour
{
    public Ship m_ship;
    public long m_user;
    public long GetUser() => m_user;
}

public class Ship : MonoBehaviour
{
    public enum Speed { Stop, Back, Slow, Half, Full }
    private static readonly List<Ship> s_currentShips = new();
    public ShipControlls m_shipControlls;
    public List<Player> m_players = new();
    public Speed m_speed;
    public float m_sailForceFactor = 8f, m_backwardForce = .5f, m_sailAngle;
    public float m_drag = .125f; // water drag: m_drag × speed²
    public Vector3 m_velocity;
    private ZNetView m_nview;

    private void Awake()
    {
        m_nview = GetComponent<ZNetView>();
        s_currentShips.Add(this);
    }

    private void FixedUpdate() => CustomFixedUpdate(Time.deltaTime);

    public static Ship GetLocalShip() => s_currentShips.FirstOrDefault(s => s.IsPlayerInBoat(Player.m_localPlayer));
    public bool IsPlayerInBoat(Player player) => m_players.Contains(player);
    public Speed GetSpeedSetting() => m_speed;
    public bool IsOwner() => m_nview.IsOwner();
    public float GetSpeed() => Vector3.Dot(m_velocity, transform.forward);

    public void CustomFixedUpdate(float dt)
    {
        if (!IsOwner())
            return;
        var force = Vector3.zero;
        if (m_speed >= Speed.Half)
            force = GetSailForce(m_speed == Speed.Half ? .5f : 1f, dt);
        else if (m_speed == Speed.Slow)
            force = transform.forward * m_backwardForce;
        else if (m_speed == Speed.Back)
            force = transform.forward * -m_backwardForce;
        UpdateSail(dt);
        // Velocity is integrated by hand with quadratic drag. In the game the ship is a Rigidbody
        // floating on water, and forces are applied to it.
        m_velocity += (force - m_velocity * (m_drag * m_velocity.magnitude)) * dt;
        foreach (var moved in m_players.Select(p => p.transform).Prepend(transform))
            moved.position += m_velocity * dt;
        m_nview.GetZDO().Set(ZDOVars.s_velHash, m_velocity);
    }

    public Vector3 GetSailForce(float sailSize, float dt) =>
        transform.forward * (m_sailForceFactor * sailSize * EnvMan.instance.GetWindIntensity() * GetWindAngleFactor());

    // 1 with the wind from astern, .5 across it, 0 against it.
    public float GetWindAngleFactor() => .5f + .5f * (float)Math.Cos(GetWindAngle());

    // In radians.
    public float GetWindAngle() => (float)Math.Acos(Math.Clamp(Vector3.Dot(transform.forward, EnvMan.instance.GetWindDir()), -1f, 1f));

    public void UpdateSail(float dt) => m_sailAngle = GetWindAngle() / 2f;
}

public class WearNTear : MonoBehaviour
{
    public float m_health = 1000f;

    public void ApplyDamage(float damage) => m_health -= damage;
}

public class EnvMan : MonoBehaviour
{
    public static EnvMan instance;
    public Vector3 m_windDir = Vector3.forward;
    /// <summary>
    /// Wind direction and strength stay fixed unless the host sets them, whereas the game's wind
    /// turns and changes strength over time.
    /// </summary>
    public float m_windIntensity = .5f;
    private void Awake() => instance = this;
    public Vector3 GetWindDir() => m_windDir.normalized;
    public float GetWindIntensity() => m_windIntensity;
}

public class GameCamera : MonoBehaviour
{
    public float m_maxDistance = 8f, m_maxDistanceBoat = 20f;
    public float m_distanceLimit; // how far the player may zoom out now

    public void UpdateCamera(float dt)
    {
        var player = Player.m_localPlayer;
        if (player)
            m_distanceLimit = player.GetControlledShip() ? m_maxDistanceBoat : m_maxDistance;
    }
}

public class StatusEffect : ScriptableObject
{
    public string m_name, m_tooltip;
    public Sprite m_icon;
}

public class ItemDrop : MonoBehaviour
{
    public ItemData m_itemData = new();

    public class ItemData
    {
        public enum ItemType { Utility, Trinket }
        public SharedData m_shared = new();
        public bool m_equipped;
        public GameObject m_dropPrefab;

        public class SharedData
        {
            public string m_name, m_description;
            public ItemType m_itemType;
            public StatusEffect m_equipStatusEffect;
            public int m_maxStackSize = 1, m_maxQuality = 1;
            public bool m_useDurability;
            public Sprite[] m_icons;
            public SharedData Clone() => (SharedData)MemberwiseClone();
        }
    }
}

public class Inventory
{
    private readonly List<ItemDrop.ItemData> m_inventory = new();
    public List<ItemDrop.ItemData> GetAllItems() => m_inventory;
}

public class Piece
{
    public class Requirement
    {
        public string m_resItem;
        public int m_amount;
        public bool m_recover;
    }
}

public class Recipe
{
    public ItemDrop m_item;
    public string m_craftingStation;
    public int m_amount, m_minStationLevel;
    public Piece.Requirement[] m_resources;
}

public class ObjectDB : MonoBehaviour
{
    public static ObjectDB instance;
    public List<GameObject> m_items = new();
    public List<Recipe> m_recipes = new();
    public List<StatusEffect> m_StatusEffects = new();

    private void Awake()
    {
        instance = this;
        m_items.Add(Vanilla("BeltStrength"));
        m_items.Add(Vanilla("Wishbone"));
        PrefabManager.VanillaPrefabsAvailable(); // where Jotunn hooks in
    }

    public GameObject GetItemPrefab(string name) => m_items.FirstOrDefault(i => i.name == name);

    private static GameObject Vanilla(string name)
    {
        var prefab = new GameObject(name);
        prefab.AddComponent<ItemDrop>().m_itemData.m_shared = new ItemDrop.ItemData.SharedData
        {
            m_name = name,
            m_maxQuality = 4,
            m_useDurability = true,
            m_icons = [Sprite.Create(new Texture2D(64, 64), new Rect(0, 0, 64, 64), new Vector2(.5f, .5f))]
        };
        prefab.AddComponent<Renderer>().sharedMaterials = [new Material { name = name }];
        return prefab;
    }
}

// The host's part, not the game's API: the player and the Karve that the game's prefabs would give.
public static class Spawn
{
    // Its deck's top stands .5 above its position.
    public static Ship Karve(Vector3 position)
    {
        var hull = new GameObject("Karve");
        hull.transform.position = position;
        hull.AddComponent<ZNetView>();
        hull.AddComponent<Collider>().size = new Vector3(3, 1, 8);
        hull.AddComponent<WearNTear>();
        var ship = hull.AddComponent<Ship>();
        ship.m_shipControlls = hull.AddComponent<ShipControlls>();
        ship.m_shipControlls.m_ship = ship;
        return ship;
    }

    // A player among those aboard, who move with the ship, standing at a point of its deck.
    public static Player Player(Ship ship, Vector3 deck)
    {
        var body = new GameObject("Player");
        body.transform.position = ship.transform.position + deck + new Vector3(0, .5f, 0);
        body.AddComponent<ZNetView>();
        var collider = body.AddComponent<Collider>();
        (collider.center, collider.size) = (new Vector3(0, .9f, 0), new Vector3(.5f, 1.8f, .5f));
        ship.m_players.Add(body.AddComponent<Player>());
        return ship.m_players[^1];
    }
}

/*
 * Checks that the tailwind belt and charm are registered as items with one shared status effect
 * and workbench recipes. It also checks that wearing either turns the captain's sail force into a
 * tailwind, and that only the captain's gear counts. Wear fakes equipping by adding an
 * already-equipped item straight into the inventory, and Describe flattens an item prefab into one
 * comparable string.
 */
namespace Tests;

public class TailwindTests
{
    private static ItemDrop.ItemData Wear(Player player, string name)
    {
        var worn = new ItemDrop.ItemData { m_dropPrefab = ObjectDB.instance.GetItemPrefab(name), m_equipped = true };
        player.GetInventory().GetAllItems().Add(worn);
        return worn;
    }

    private static string Describe(GameObject item)
    {
        var shared = item.GetComponent<ItemDrop>().m_itemData.m_shared;
        var tint = item.GetComponent<Renderer>().sharedMaterials[0].color;
        return $"{shared.m_name} {shared.m_itemType} {shared.m_maxStackSize} {shared.m_maxQuality} {shared.m_useDurability} " +
            $"{shared.m_equipStatusEffect?.name} {shared.m_equipStatusEffect?.m_icon == shared.m_icons[0]} {tint.r} {tint.g} {tint.b}";
    }

    [Fact]
    public void TheGearIsAddedAndGivesItsWearerATailwindAtTheHelm()
    {
        using var game = new Game();
        // Skip(1) passes over the first registered item. The Wishbone has no equip status effect,
        // so its name renders empty, which gives the double space, and the icon comparison is
        // False.
        Assert.Equal(["Wishbone Utility 1 4 True  False 1 1 1", "Njord's Belt Utility 1 1 False NjordsFavor True 0.16 0.42 0.62",
            "Njord's Charm Trinket 1 1 False NjordsFavor False 0.18 0.66 0.6"], ObjectDB.instance.m_items.Skip(1).Select(Describe));
        Assert.Single(ObjectDB.instance.m_StatusEffects);
        // Only resources marked for recovery appear in each recipe line.
        Assert.Equal(["TailwindBelt piece_workbench 1 1: 5 SerpentScale, 1 TrophySerpent, 5 Bronze, 10 LeatherScraps",
            "TailwindCharm piece_workbench 1 1: 5 SerpentScale, 1 TrophySerpent, 10 Bronze, 5 LeatherScraps"],
            ObjectDB.instance.m_recipes.Select(r => $"{r.m_item.gameObject.name} {r.m_craftingStation} {r.m_minStationLevel} {r.m_amount}: " +
                string.Join(", ", r.m_resources.Where(i => i.m_recover).Select(i => $"{i.m_amount} {i.m_resItem}"))));

        EnvMan.instance.m_windDir = new Vector3(0, 0, -1);
        var (ship, captain) = Game.Captain(0);
        // With the wind blowing along -z, the sail force is zero without gear and 8 along z with
        // the belt worn.
        Assert.Equal(0f, ship.GetSailForce(1f, .02f).magnitude, 3);
        Wear(captain, TailwindItems.Belt);
        Assert.Equal(8f, ship.GetSailForce(1f, .02f).z, 3);
    }

    [Fact]
    public void OnlyTheCaptainsGearCountsItsFlagFollowsItAndItIsAddedOnce()
    {
        using var game = new Game();
        var (ship, captain) = Game.Captain(0, local: false);
        var passenger = Game.Aboard(ship);
        var worn = Wear(passenger, TailwindItems.Charm);
        // A passenger's charm alone leaves the ship inactive, but setting the flag on the
        // captain's ZDO activates it.
        Assert.False(TailwindItems.Active(ship));
        captain.GetComponent<ZNetView>().GetZDO().Set(TailwindItems.ActiveKey, true);
        Assert.True(TailwindItems.Active(ship));

        var flag = passenger.GetComponent<ZNetView>().GetZDO();
        // After each 0.02-second step, the wearer's ZDO flag follows whether the gear is still
        // equipped.
        Time.Step(.02f);
        Assert.True(flag.GetBool(TailwindItems.ActiveKey, false));
        worn.m_equipped = false;
        Time.Step(.02f);
        Assert.False(flag.GetBool(TailwindItems.ActiveKey, true));

        // Running the vanilla-prefab hook again must not register the items twice, so the count
        // stays at four, the skipped item plus the three described.
        Jotunn.Managers.PrefabManager.VanillaPrefabsAvailable();
        Assert.Equal(4, ObjectDB.instance.m_items.Count);
    }
}

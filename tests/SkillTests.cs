/*
 * Checks that the Sailing skill rises by three for each completed ten-second journey and is
 * mirrored into the captain's ZDO. It also checks that idle, jumping or disqualified journeys earn
 * nothing. Each test builds a fresh Game, places ships with Game.Captain and advances simulated
 * seconds with Game.Run.
 */
namespace Tests;

public class SkillTests
{
    private static float Level(Player player) => player.GetSkills().GetSkillLevel(Plugin.Sailing);

    [Fact]
    public void ACaptainUnderWayGainsThreeForEachTenSecondJourney()
    {
        using var game = new Game();
        var (ship, captain) = Game.Captain(0);
        ship.m_speed = Ship.Speed.Full;
        // 25 seconds covers two whole ten-second journeys, so 2 × 3 = 6; the leftover five seconds
        // earn nothing yet.
        Game.Run(25);
        Assert.Equal(6f, Level(captain));
        Assert.Equal(6f, captain.GetComponent<ZNetView>().GetZDO().GetFloat(Plugin.LevelKey, 0f));
    }

    [Fact]
    public void OnlyAPlausibleJourneyCountsForCaptainAndPassengerAlike()
    {
        using var game = new Game();
        var (ship, captain) = Game.Captain(0);
        Game.Run(12);
        Assert.Equal(0f, Level(captain));

        (ship, captain) = Game.Captain(0);
        ship.m_speed = Ship.Speed.Full;
        Game.Run(5);
        // A 30-unit jump partway through the journey makes it implausible, so the full-speed run
        // earns nothing.
        ship.transform.position += ship.transform.forward * 30f;
        Game.Run(7);
        Assert.Equal(0f, Level(captain));

        (ship, _) = Game.Captain(0, local: false);
        ship.m_speed = Ship.Speed.Full;
        var passenger = Game.Aboard(ship);
        passenger.m_standingOnShip = ship;
        EnvMan.instance.m_windIntensity = 0f;
        Game.Run(12);
        Assert.Equal(0f, Level(passenger));

        passenger.m_standingOnShip = null;
        EnvMan.instance.m_windIntensity = 1f;
        Game.Run(12);
        Assert.Equal(3f, Level(passenger));
    }
}

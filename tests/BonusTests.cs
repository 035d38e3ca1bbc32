/*
 * Checks the plugin's bonuses on the stub ship. It covers a level-50 captain's top speeds under
 * sail and oars and the hull's damage intake. It also checks how ownership and the helm decide
 * whether any bonus applies and where speed is read, and how the Balance functions behave at their
 * limits and on NaN or infinite input.
 */
namespace Tests;

public class BonusTests
{
    /// <summary>
    /// Runs only this ship's physics for 30 s from rest, long enough to settle where force equals
    /// drag × speed². Speed then goes as the square root of force, so a 1.69× force reads as 1.3×
    /// speed.
    /// </summary>
    private static float TopSpeed(Ship ship, Ship.Speed speed)
    {
        (ship.m_speed, ship.m_velocity) = (speed, Vector3.zero);
        for (var step = 0; step < 1500; step++)
            ship.CustomFixedUpdate(.02f);
        return ship.GetSpeed();
    }

    private static float HullLoss(Ship ship)
    {
        var hull = ship.GetComponent<WearNTear>();
        var health = hull.m_health;
        hull.ApplyDamage(100f);
        return health - hull.m_health;
    }

    [Fact]
    public void ALevelFiftyCaptainSailsAndRowsFasterAndTheHullEnduresMore()
    {
        using var game = new Game();
        var (ship, captain) = Game.Captain(0);
        // At level 0 with the default wind from astern, full sail settles near √(4 / .125) ≈ 5.66
        // m/s and Back rowing near -2 m/s.
        var (sail, oars) = (TopSpeed(ship, Ship.Speed.Full), TopSpeed(ship, Ship.Speed.Back));
        captain.RaiseSkill(Plugin.Sailing, 50f);
        Assert.Equal(1.3f, TopSpeed(ship, Ship.Speed.Full) / sail, 3);
        Assert.Equal(1.3f, TopSpeed(ship, Ship.Speed.Back) / oars, 3);
        Assert.Equal(100f / 1.15f, HullLoss(ship), 3);
    }

    [Fact]
    public void OnlyTheOwnerScalesByTheCaptainAtTheHelmAndReadsItsSpeed()
    {
        using var game = new Game();
        var (ship, _) = Game.Captain(50, local: false);
        Assert.Equal(ship.m_backwardForce * 1.69f, Plugin.RowingForce(ship), 3);
        ship.m_velocity = new Vector3(0, 0, 3);
        Assert.Equal(3f, Plugin.ObservedSpeed(ship));

        var view = ship.GetComponent<ZNetView>();
        // With the ship owned elsewhere, rowing force, sail force and damage stay at base values.
        // The speed comes from the synced ZDO velocity: (1, 0, -2)·forward gives -2.
        view.m_remote = true;
        Assert.Equal(ship.m_backwardForce, Plugin.RowingForce(ship));
        Assert.Equal(4f, ship.GetSailForce(1f, .02f).z, 3);
        Assert.Equal(100f, HullLoss(ship), 3);
        view.GetZDO().Set(ZDOVars.s_velHash, new Vector3(1, 0, -2));
        Assert.Equal(-2f, Plugin.ObservedSpeed(ship));

        view.m_remote = false;
        ship.m_shipControlls.m_user = 0;
        Assert.Equal(100f, HullLoss(ship), 3);
    }

    [Fact]
    public void TheRulesHoldAtTheirBoundsAndAgainstBadValues()
    {
        // Level 0 gives no bonus, and 100 gives 1.4× speed and 1.3× endurance. Level 150 matches
        // 100, and NaN falls back to no bonus. The force factor is the speed factor squared.
        foreach (var (level, speed, endurance) in new[] { (0f, 1f, 1f), (100f, 1.4f, 1.3f), (150f, 1.4f, 1.3f), (float.NaN, 1f, 1f) })
        {
            Assert.Equal(speed * speed, Balance.SailForce(level), 4);
            Assert.Equal(endurance, Balance.Endurance(level), 4);
        }
        Assert.Equal((2f, 1f, 1f, 10f), (Balance.SpeedTarget(100f, 200f), Balance.Endurance(100f, float.NaN), Balance.ExperienceMultiplier(float.NaN), Balance.ExperienceMultiplier(50f)));
        Assert.True(Balance.ValidJourney(10f, 200f));
        Assert.False(Balance.ValidSample(1f, float.NaN) || Balance.ValidJourney(10f, float.PositiveInfinity));
    }
}

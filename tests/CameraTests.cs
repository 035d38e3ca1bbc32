/*
 * Checks the camera limit. While the plugin is loaded, a passenger standing on a ship gets the
 * boat camera distance, and the normal distance returns after unloading. BoatCamera.CameraShip
 * finds the ship for its helmsman, a passenger on deck, or one attached to a seat under it, but
 * not once detached.
 */
namespace Tests;

public class CameraTests
{
    [Fact]
    public void APassengerOnDeckGetsTheBoatCameraWhileThePluginIsLoaded()
    {
        var camera = new GameObject().AddComponent<GameCamera>();
        var (ship, captain) = Game.Captain(0, local: false);
        var passenger = Game.Aboard(ship);
        passenger.m_standingOnShip = ship;
        // The passenger is the local player but steers nothing, so the boat distance here can only
        // come from the plugin.
        using (new Game())
        {
            camera.UpdateCamera(.02f);
            Assert.Equal(camera.m_maxDistanceBoat, camera.m_distanceLimit);
        }
        camera.UpdateCamera(.02f);
        Assert.Equal(camera.m_maxDistance, camera.m_distanceLimit);

        Assert.Same(ship, BoatCamera.CameraShip(captain));
        var seat = new GameObject().transform;
        seat.parent = ship.transform;
        (passenger.m_attachedToShip, passenger.m_attachPoint, passenger.m_standingOnShip) = (true, seat, null);
        Assert.Same(ship, BoatCamera.CameraShip(passenger));
        passenger.m_attachedToShip = false;
        Assert.Null(BoatCamera.CameraShip(passenger));
    }
}

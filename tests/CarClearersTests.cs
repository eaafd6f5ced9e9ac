/*
 * Checks the car clearers hotkey: which nearby vehicles get a clearer driver, which task it gets,
 * and how later ticks stop, release or delete clearers. The constructor sets speed 40, traffic
 * laws on and no waypoint driving, then saves, because the script reads its settings from the
 * saved file. Tests that change a setting save again before pressing. Vehicles sit on the x axis,
 * and the player's character is at the origin.
 */
using GTA;
using Xunit;

namespace Havoc.Tests {
    public class CarClearersTests : HookTest {
        public CarClearersTests() {
            Config.CarClearersSpeed = 40;
            Config.CarClearersObeyTrafficLaws = true;
            Config.CarClearersDriveToWaypoint = false;
            SaveConfig();
        }

        [Fact]
        public void CarClearersDriveAbandonedVehiclesAway() {
            // Without a driver the vehicle counts as abandoned, and the lock tests that the
            // clearer unlocks it.
            Vehicle abandoned = Car(10, driver: false);
            abandoned.DoorLock = DoorLock.Locked;
            Vehicle driven = Car(12);
            Vehicle wreck = Car(14, driver: false);
            wreck.isAlive = false;
            Vehicle farAway = Car(Config.CarClearersPerimeter + 5, driver: false);

            Press("TriggerCarClearers");

            Assert.Contains("Car clearers called.", Shown);
            Ped clearer = DriverOf(abandoned);
            Assert.Equal(DoorLock.None, abandoned.DoorLock);
            // A configured speed of 40 is expected to give a cruise speed of 20.
            Assert.Equal("cruise at 20, obeying traffic laws", clearer.CurrentTask);
            // With no waypoint to drive to, the clearer and the vehicle are expected to be
            // released at once.
            Assert.True(clearer.Released && abandoned.Released);
            // The driven vehicle keeps its own driver with no task. The wreck and the vehicle past
            // CarClearersPerimeter get no clearer.
            Assert.Null(DriverOf(driven).CurrentTask);
            Assert.Null(DriverOf(wreck));
            Assert.Null(DriverOf(farAway));
        }

        [Fact]
        public void WithAWaypointClearersWalkInAndDriveThereStillNeeded() {
            Config.CarClearersDriveToWaypoint = true;
            Config.CreateCarClearersOutside = true;
            SaveConfig();
            World.Waypoint = new Blip(new Vector3(200, 0, 0));
            Vehicle abandoned = Car(10, driver: false);

            Press("TriggerCarClearers");
            // The clearer is created outside the vehicle and only gets in when this tick completes
            // the enter task.
            Core.RaiseTick();

            Ped clearer = DriverOf(abandoned);
            Assert.True(clearer.Task.AlwaysKeepTask);
            Assert.Equal("drive to (200, 0, 0) at 20, obeying traffic laws", clearer.CurrentTask);
            // While driving to the waypoint, neither the clearer nor the vehicle is released.
            Assert.False(clearer.Released || abandoned.Released);
        }

        [Fact]
        public void PlayersLastVehicleIsClearedOnlyWithInvolvePlayer() {
            Vehicle last = Car(10, driver: false);
            World.Player.Character.Task.EnterVehicle(last, VehicleSeat.Driver);
            // The tick seats the player's character, making this vehicle Player.LastVehicle even
            // after the character leaves.
            Core.RaiseTick();
            World.Player.Character.LeaveVehicle();

            Press("TriggerCarClearers");
            // Without InvolvePlayer, the player's last vehicle is skipped.
            Assert.Null(DriverOf(last));

            Config.InvolvePlayer = true;
            SaveConfig();
            Press("TriggerCarClearers");
            Assert.NotNull(DriverOf(last));
        }

        [Fact]
        public void ClearerAtTheWaypointStopsAndItsDriverGetsOutAndIsReleased() {
            Config.CarClearersDriveToWaypoint = true;
            SaveConfig();
            World.Waypoint = new Blip(new Vector3(100, 0, 0));
            Vehicle abandoned = Car(10, driver: false);
            Press("TriggerCarClearers");
            Ped clearer = DriverOf(abandoned);

            Core.RaiseTick();
            // At x=10 the vehicle is still far from the waypoint at x=100, so the clearer keeps
            // driving.
            Assert.Same(clearer, DriverOf(abandoned));

            // This point is about 7.1 from the waypoint on the ground, but about 30.8 in 3D
            // because of the height of 30, and the test expects it to count as arrived.
            abandoned.Position = new Vector3(95, 5, 30);
            Core.RaiseTick();

            Assert.Equal(0, abandoned.Speed);
            Assert.False(clearer.isInVehicle());
            Assert.True(clearer.Released);
            // The released driver is also deleted, while the vehicle stays in the world.
            Assert.False(Game.Exists(clearer));
            Assert.True(abandoned.Released && Game.Exists(abandoned));
        }

        [Fact]
        public void ClearerIsKeptWhenThePlayerIsNearTheWaypoint() {
            Config.CarClearersDriveToWaypoint = true;
            SaveConfig();
            World.Waypoint = new Blip(new Vector3(100, 0, 0));
            // The player stands 15 from the waypoint and 10 from the vehicle at x=95, so the
            // clearer is expected to be released but kept.
            World.Player.Character.Position = new Vector3(85, 0, 0);
            Vehicle abandoned = Car(95, driver: false);
            Press("TriggerCarClearers");
            Ped clearer = DriverOf(abandoned);

            Core.RaiseTick();

            Assert.False(clearer.isInVehicle());
            Assert.True(clearer.Released && Game.Exists(clearer));
        }

        [Fact]
        public void ClearerOffScreenAndOver50UnitsAwayIsDeletedWithItsDriver() {
            Vehicle removedByTheGame = Car(5, driver: false);
            Vehicle abandoned = Car(10, driver: false);
            Press("TriggerCarClearers");
            Ped clearer = DriverOf(abandoned);
            // Deleting the other vehicle after the press means the following ticks meet a vehicle
            // that no longer exists.
            removedByTheGame.Delete();

            // At x=60 the vehicle is over 50 from the player but within ScreenDistance of 80, so
            // it counts as on screen and is kept.
            abandoned.Position = new Vector3(60, 0, 0);
            Core.RaiseTick();
            Assert.True(Game.Exists(abandoned));

            // At x=90 it is past 80 and off screen, so the vehicle and its clearer are both
            // deleted.
            abandoned.Position = new Vector3(Vehicle.ScreenDistance + 10, 0, 0);
            Core.RaiseTick();
            Assert.False(Game.Exists(abandoned));
            Assert.False(Game.Exists(clearer));
        }
    }
}

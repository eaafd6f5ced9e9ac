/*
 * Checks the havoc hotkeys. StartHavoc sends peds within 50 units of the player's character on a
 * killing spree and makes drivers cruise, skipping mission peds and the player. Drivers are
 * tracked in Core.MadDriversHandling.MadDriversAndTheirVehicles, at most 20 at a time, and
 * ReleaseMadDrivers lets them go. Each tick drops those that died, were injured, left or lost
 * their vehicle. ToggleBlipMap shows tracked vehicles on the map.
 */
using System.Linq;

using GTA;
using Xunit;

namespace Havoc.Tests {
    public class MadDriversTests : HookTest {
        [Fact]
        public void StartHavocMakesCopsPedsAndDriversWithin50UnitsGoMad() {
            Config.InvolvePlayer = true;
            Config.MadDriversSpeed = 50;
            Config.MadDriversObeyTrafficLaws = true;
            SaveConfig();
            Ped cop = PedAt(10);
            cop.PedType = PedType.Cop;
            Ped walker = PedAt(20);
            Vehicle taxi = Car(30);
            // At x=60 this ped is beyond 50 units, so it should get no task.
            Ped farAway = PedAt(60);

            Press("StartHavoc");

            Assert.Contains("Causing havoc!", Shown);
            // With InvolvePlayer set, cops and civilians alike get the player-involved spree.
            Assert.Equal("killing spree, player involved", cop.CurrentTask);
            Assert.Equal("killing spree, player involved", walker.CurrentTask);
            // A configured speed of 50 is expected as 25, and it is also set on the taxi because
            // its driver sits in it.
            Assert.Equal("cruise at 25, obeying traffic laws", DriverOf(taxi).CurrentTask);
            Assert.Equal(25, taxi.Speed);
            Assert.Null(farAway.CurrentTask);
        }

        [Fact]
        public void PlayerAndMissionPedsAreLeftAlone() {
            Ped missionPed = PedAt(5);
            missionPed.isRequiredForMission = true;
            Ped missionCop = PedAt(6);
            missionCop.isRequiredForMission = true;
            missionCop.PedType = PedType.Cop;
            DriverOf(Car(15)).isRequiredForMission = true;
            Ped player = World.Player.Character;
            player.PedType = PedType.Cop;
            player.Task.EnterVehicle(Car(10, driver: false), VehicleSeat.Driver);
            // The tick seats the player's character, so the player is a driver too and must be
            // skipped as one.
            Core.RaiseTick();

            Press("StartHavoc");

            Assert.True(World.Peds.All(ped => ped.CurrentTask == null));
            Assert.Empty(Core.MadDriversHandling.MadDriversAndTheirVehicles);
        }

        [Fact]
        public void MadDriversAreTrackedOnceEach() {
            Vehicle taxi = Car(10);
            Press("StartHavoc");
            // A second press adds no duplicate entry.
            Press("StartHavoc");

            MadDriversData tracked = Assert.Single(Core.MadDriversHandling.MadDriversAndTheirVehicles);
            Assert.Same(DriverOf(taxi), tracked.MadDriver);
            Assert.Same(taxi, tracked.MadDriversVehicle);
            Assert.Equal("Taxi", tracked.VehicleName);
            // Tracked drivers and vehicles are marked required for mission, which keeps them from
            // being treated as ordinary traffic.
            Assert.True(taxi.isRequiredForMission && DriverOf(taxi).isRequiredForMission);
        }

        [Fact]
        public void AtMost20AreTrackedAndTheOldestIsReleasedFirst() {
            Vehicle oldest = Car(1);
            // Twenty-one drivers sit within 50 units, one over the limit, so the first one tracked
            // is expected to be dropped.
            for (int x = 2; x <= 21; x++) Car(x);
            Press("StartHavoc");

            Assert.Equal(20, Core.MadDriversHandling.MadDriversAndTheirVehicles.Count);
            Assert.DoesNotContain(Core.MadDriversHandling.MadDriversAndTheirVehicles, item => item.MadDriversVehicle == oldest);
            // Released entities still exist, so DriverOf still finds this driver.
            Assert.True(oldest.Released && DriverOf(oldest).Released);
        }

        [Fact]
        public void WithoutKeepMadDriversANewMadDriverReleasesTheTrackedOnes() {
            Vehicle kept = Car(10);
            Press("StartHavoc");
            Config.KeepMadDrivers = false;
            SaveConfig();
            Vehicle other = Car(20);
            // KeepMadDrivers is off now, so this press releases the tracked drivers, and the new
            // driver is not tracked either.
            Press("StartHavoc");

            Assert.Contains("Releasing persistent mad drivers.", Shown);
            Assert.True(kept.Released && DriverOf(kept).Released);
            Assert.DoesNotContain(Core.MadDriversHandling.MadDriversAndTheirVehicles, item => item.MadDriversVehicle == other);
        }

        [Fact]
        public void TickReleasesDriversWhoDiedWereInjuredLeftOrLostTheirVehicle() {
            // Five drivers are tracked: four lose their place in different ways, and gone is
            // deleted outright.
            Vehicle taxi = Car(10), banshee = Car(11, "Banshee"), admiral = Car(12, "Admiral"), bus = Car(13, "Bus"), gone = Car(14);
            Press("StartHavoc");
            DriverOf(taxi).isDead = true;
            DriverOf(banshee).isInjured = true;
            admiral.isAlive = false;
            DriverOf(bus).LeaveVehicle();
            gone.Delete();

            Core.RaiseTick();

            // The expected counts run down from 3, not 4, and no message names the deleted
            // vehicle.
            Assert.Contains("Driver of Taxi died. 3 mad drivers remaining.", Shown);
            Assert.Contains("Driver of Banshee got injured and was released. 2 mad drivers remaining.", Shown);
            Assert.Contains("Admiral was destroyed. 1 mad drivers remaining.", Shown);
            Assert.Contains("Driver left Bus. 0 mad drivers remaining.", Shown);
            // The deleted vehicle is left out because it no longer exists.
            Assert.True(new[] {taxi, banshee, admiral, bus}.All(vehicle => vehicle.Released));
        }

        [Fact]
        public void ReleaseMarksEveryTrackedDriverAndVehicleNoLongerNeeded() {
            Press("ReleaseMadDrivers");
            // With nothing tracked, a release shows no message.
            Assert.DoesNotContain("Releasing", Shown);

            Vehicle taxi = Car(10);
            Press("StartHavoc");
            Press("ReleaseMadDrivers");

            Assert.Contains("Releasing persistent mad drivers.", Shown);
            Assert.True(taxi.Released && DriverOf(taxi).Released);
        }

        [Fact]
        public void BlipMapShowsTrackedVehiclesWhereTheyAreEveryTick() {
            Press("ToggleBlipMap");
            // With nothing tracked, turning the map on only shows a notice and adds no blip.
            Assert.Contains("There are currently no mad drivers on rampage.", Shown);
            Assert.Empty(World.Blips);

            Vehicle taxi = Car(10);
            Press("StartHavoc");
            Press("ToggleBlipMap");
            taxi.Position = new Vector3(40, 5, 0);
            // The vehicle moves after the map is turned on, and this tick is expected to put the
            // blip at its new position.
            Core.RaiseTick();

            Blip blip = Assert.Single(World.Blips);
            Assert.Equal("Taxi", blip.Name);
            Assert.Equal(BlipColor.Red, blip.Color);
            Assert.Equal(BlipIcon.Building_Garage, blip.Icon);
            Assert.Equal(taxi.Position, blip.Position);
            Assert.Contains("Persistant mad drivers count: 1", Shown);

            // Pressing the toggle again turns the map off and removes every blip.
            Press("ToggleBlipMap");
            Assert.Empty(World.Blips);
        }
    }
}

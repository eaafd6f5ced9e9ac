/*
 * Lets the player call "car clearers": drivers are put into nearby vehicles that have an empty
 * driver seat, and they drive those vehicles away. TriggerCarClearers records the current
 * waypoint, collects the vehicles and spawns a driver for each one. Every Core tick,
 * HandleCarClearers does three things: it starts driving any driver who has now sat down, it stops
 * and empties vehicles that reached the waypoint, and it deletes vehicles that are off screen and
 * far from the player. The shared state is the list of tracked vehicles, the drivers still walking
 * to their vehicle, and the waypoint position. A default (zero) vector stands for no waypoint.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using GTA;

namespace Havoc {
    public class CarClearersHandling : Script {
        // make object threadsafe for multithreading
        private static readonly object SyncLock = new object();
        private readonly ConfigurationProvider _configProvider;
        /// <summary>
        /// Drivers spawned beside their vehicle, keyed by ped, until they sit in that vehicle.
        /// DriveCarClearersWhoGotIn then removes each one and starts its drive.
        /// </summary>
        private readonly Dictionary<Ped, Vehicle> _carClearersWalkingIn = new Dictionary<Ped, Vehicle>();
        /// <summary>
        /// Waypoint position captured at trigger time. A default (zero) vector means no waypoint
        /// was set, and every check compares it against new Vector3().
        /// </summary>
        private Vector3 _currentWaypoint;
        /// <summary>
        /// Vehicles handed to car clearers by the latest trigger. An entry leaves when its vehicle
        /// is released at the waypoint or deleted off screen.
        /// </summary>
        private List<Vehicle> _vehiclesToClear;

        public CarClearersHandling() {
        }

        /// <summary>
        /// Subscribes to the Core script's Tick rather than to this script's own, so
        /// keyHandling.Core must already be set when this runs.
        /// </summary>
        public CarClearersHandling(KeyHandling keyHandling) {
            Interval = CommonFunctions.SHORT_INTERVAL;
            _configProvider = ConfigurationProvider.CreateOrGetThis();
            keyHandling.Core.Tick += HandleCarClearers;
            _vehiclesToClear = new List<Vehicle>();
            _currentWaypoint = Game.GetWaypoint() == null ? new Vector3() : Game.GetWaypoint().Position;
        }

        internal void TriggerCarClearers() {
            CommonFunctions.DisplayText("Car clearers called.", 3000);
            _vehiclesToClear.Clear();
            // The waypoint is captured before any driver is spawned, because CarClearerDrive reads
            // it to choose between driving there and cruising.
            Blip waypoint = Game.GetWaypoint();
            _currentWaypoint = waypoint == null ? new Vector3() : waypoint.Position;
            _vehiclesToClear = GetAbandonedVehiclesAround();
            GenerateCarClearers();
        }

        private void CarClearerDrive(Ped carClearer,
            Vehicle vehicle) {
            // Doors are closed before the driving task is given.
            vehicle.CloseAllDoors();
            // With waypoint driving on and a waypoint set, the driver heads there and neither ped
            // nor vehicle is released, so the waypoint pass can stop them later. Otherwise the
            // driver cruises at half the configured speed (60 in the config gives 30), and both
            // are handed back to the game.
            if (_configProvider.Configuration.CarClearersDriveToWaypoint) {
                if (_currentWaypoint != new Vector3()) {
                    carClearer.Task.DriveTo(_currentWaypoint,
                        CommonFunctions.CorrectedSpeed(_configProvider.Configuration.CarClearersSpeed),
                        _configProvider.Configuration.CarClearersObeyTrafficLaws,
                        false);
                    return;
                }
            }

            carClearer.Task.CruiseWithVehicle(vehicle,
                CommonFunctions.CorrectedSpeed(_configProvider.Configuration.CarClearersSpeed),
                _configProvider.Configuration.CarClearersObeyTrafficLaws);
            carClearer.NoLongerNeeded();
            vehicle.NoLongerNeeded();
        }

        /// <summary>
        /// Brakes with a zero-speed cruise and blocks until the vehicle stops. It then makes the
        /// driver neutral to the player and sends him out, and waits three seconds before releasing
        /// him. The lock keeps the release of one vehicle whole.
        /// </summary>
        private void CarClearerStopVehicleAndLeave(Vehicle vehicle) {
            lock (SyncLock) {
                Ped carClearerDriver = vehicle.GetPedOnSeat(VehicleSeat.Driver);
                // Returns before anything else when the driver seat is empty, so the vehicle stays
                // in the list.
                if (!CommonFunctions.PedExists(carClearerDriver)) return;

                carClearerDriver.Task.CruiseWithVehicle(vehicle,
                    0,
                    _configProvider.Configuration.CarClearersObeyTrafficLaws);
                WaitForVehicleToStop(vehicle);

                // AlwaysKeepTask is off while ClearAll runs, and it is back on before the group
                // and vehicle leave calls are issued.
                carClearerDriver.Task.AlwaysKeepTask = false;
                carClearerDriver.BlockPermanentEvents = false;
                carClearerDriver.ChangeRelationship(RelationshipGroup.Player, Relationship.Neutral);
                carClearerDriver.Task.ClearAll();
                carClearerDriver.Task.AlwaysKeepTask = true;
                carClearerDriver.LeaveGroup();
                carClearerDriver.LeaveVehicle();

                // Blocks for 3000 ms so the exit can play out before the ped is released.
                Wait(3000);
                carClearerDriver.NoLongerNeeded();
                carClearerDriver.isRequiredForMission = false;
                // The driver is deleted only when a waypoint exists and the player is more than 20
                // units from it. A player 15 units away keeps the ped in the world.
                if (_currentWaypoint != new Vector3()) {
                    if (Player.Character.Position.DistanceTo(_currentWaypoint) > 20)
                        carClearerDriver.Delete();
                }

                Game.LoadAllPathNodes = false;

                if (Game.Exists(vehicle)) {
                    vehicle.FreezePosition = false;
                    vehicle.NoLongerNeeded();
                }

                // Removed last, so the waypoint pass no longer calls this for the vehicle.
                _vehiclesToClear.Remove(vehicle);
            }
        }

        /// <summary>
        /// Works on a snapshot (ToList) of the seated pairs, so entries can be removed from the
        /// dictionary inside the loop. Peds that are not yet seated or no longer exist stay in the
        /// dictionary.
        /// </summary>
        private void DriveCarClearersWhoGotIn() {
            foreach (var walkingIn in _carClearersWalkingIn.Where(pair =>
                                                                 CommonFunctions.PedExists(pair.Key) &&
                                                                 pair.Key.isInVehicle(pair.Value)).ToList()) {
                _carClearersWalkingIn.Remove(walkingIn.Key);
                CarClearerDrive(walkingIn.Key, walkingIn.Value);
            }
        }

        private void GenerateCarClearers() {
            // Vehicles that no longer exist are skipped. The list is kept for both release passes.
            foreach (var vehicle in _vehiclesToClear.Where(CommonFunctions.VehicleExists)) {
                // Unlocked so a ped spawned outside can get in.
                vehicle.DoorLock = DoorLock.None;
                Ped carClearerDriver;
                if (_configProvider.Configuration.CreateCarClearersOutside) {
                    // Spawned within 10 units of the vehicle and placed on the ground.
                    carClearerDriver = World.CreatePed(vehicle.Position.Around(10f).ToGround());
                    carClearerDriver.Task.AlwaysKeepTask = true;
                    carClearerDriver.Task.EnterVehicle(vehicle, VehicleSeat.Driver);
                    // A drive task now would replace the enter task, so it is given on the tick
                    // once the driver sits in the vehicle.
                    _carClearersWalkingIn[carClearerDriver] = vehicle;
                    continue;
                }
                else
                    carClearerDriver = vehicle.CreatePedOnSeat(VehicleSeat.Driver);

                if (CommonFunctions.PedExists(carClearerDriver))
                    CarClearerDrive(carClearerDriver, vehicle);
            }
        }

        /// <summary>
        /// Lists vehicles within CarClearersPerimeter of the player that have an empty driver seat
        /// and can be driven. The player's last vehicle is left out unless InvolvePlayer is set. An
        /// empty scan, including one after an engine failure in GetVehiclesSafe, gives an empty
        /// list.
        /// </summary>
        private List<Vehicle> GetAbandonedVehiclesAround() {
            var playerVehicles = CommonFunctions.GetVehiclesSafe(Player.Character.Position,
                _configProvider.Configuration.CarClearersPerimeter);
            var abandonedVehicles = new List<Vehicle>();

            if (playerVehicles.Length == 0) {
                return abandonedVehicles;
            }

            foreach (Vehicle vehicle in playerVehicles) {
                if (!vehicle.isSeatFree(VehicleSeat.Driver) ||
                    !vehicle.isDriveable) continue;

                // decide if the player himself should be affected by the car clearers
                if (!_configProvider.Configuration.InvolvePlayer &&
                    ReferenceEquals(vehicle, Player.LastVehicle)) continue;

                abandonedVehicles.Add(vehicle);
            }

            return abandonedVehicles;
        }

        /// <summary>
        /// Runs on every Core tick (250 ms interval). The config file is re-read each time so edits
        /// apply without a restart, and seated drivers are dispatched before the two release
        /// passes.
        /// </summary>
        private void HandleCarClearers(object sender, EventArgs e) {
            _configProvider.ReReadConfiguration();
            DriveCarClearersWhoGotIn();
            ReleaseCarClearersWhenWaypointIsReached();
            ReleaseCarClearersWhenOffScreen();
        }

        private void ReleaseCarClearersWhenOffScreen() {
            // Runs when car clearers are on without waypoint driving, or when no waypoint is set
            // and vehicles are tracked. With CarClearers on, DriveToWaypoint on and a waypoint
            // set, this pass is skipped and the waypoint pass does the releasing.
            if (((_configProvider.Configuration.CarClearers &&
                  !_configProvider.Configuration.CarClearersDriveToWaypoint) ||
                 (_currentWaypoint == new Vector3() &&
                  _vehiclesToClear != null &&
                  _vehiclesToClear.Count > 0))) {
                // A copy is iterated because matches are removed from the live list.
                List<Vehicle> vehiclesToRelease = _vehiclesToClear.ToList();
                foreach (Vehicle vehicle in vehiclesToRelease) {
                    // A missing vehicle is skipped; the remaining entries are still checked.
                    if (!CommonFunctions.VehicleExists(vehicle)) continue;
                    Ped driver = vehicle.GetPedOnSeat(VehicleSeat.Driver);

                    // Deletes the vehicle and its driver only if they are off screen and more than
                    // 50 units from the player. Only then is the entry dropped from tracking.
                    if (CommonFunctions.DeleteWhenOffScreen(
                       vehicle,
                       Player.Character.Position,
                       driver,
                       50))
                        _vehiclesToClear.Remove(vehicle);
                }
            }
        }

        /// <summary>
        /// Active only when both CarClearers and CarClearersDriveToWaypoint are on and something is
        /// tracked. Without a waypoint it falls back to the off-screen pass. Otherwise a vehicle
        /// within 10 units of the waypoint, measured flat with height ignored, is stopped and
        /// emptied. A car 6 units across and 15 above the waypoint counts as arrived.
        /// </summary>
        private void ReleaseCarClearersWhenWaypointIsReached() {
            if (_configProvider.Configuration.CarClearersDriveToWaypoint &&
                _configProvider.Configuration.CarClearers &&
                 _vehiclesToClear != null &&
                 _vehiclesToClear.Count > 0) {
                List<Vehicle> vehiclesToRelease = _vehiclesToClear.ToList();
                foreach (Vehicle vehicle in vehiclesToRelease) {
                    if (_currentWaypoint == new Vector3())
                        ReleaseCarClearersWhenOffScreen();

                    else if (Game.Exists(vehicle)) {
                        if (vehicle.Position.DistanceTo2D(_currentWaypoint) < 10)
                            CarClearerStopVehicleAndLeave(vehicle);
                    }
                }
            }
        }

        /// <summary>
        /// Polls every Interval ms until the speed is 1 or less.
        /// </summary>
        private void WaitForVehicleToStop(Vehicle currentVehicle) {
            while (currentVehicle.Speed > 1)
                Wait(Interval);
        }
    }
}

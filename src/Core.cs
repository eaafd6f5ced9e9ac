/*
 * The main script. A key press re-reads the settings and is passed to KeyHandling, while each tick
 * maintains the persistent mad drivers list. StartHavoc scans peds within 50 units of the player
 * and makes each a mad cop, mad pedestrian or mad driver, depending on the settings and on whether
 * it sits in a vehicle. The MadDriversHandling built here is shared with KeyHandling through the
 * Core property. KeyHandling also builds the car clearers, which hook this script's Tick.
 */
using System;
using System.Linq;

using GTA;

namespace Havoc
{
    public class Core : Script
    {
        // make object threadsafe for multithreading
        private static readonly object SyncLock = new object();
        private readonly ConfigurationProvider _configProvider;
        private readonly KeyHandling _keyHandling;

        /// <summary>
        /// KeyHandling is built first and receives this instance. Its car clearers subscribe to
        /// this Tick before OnTick is added.
        /// </summary>
        public Core() {
            _keyHandling = new KeyHandling(this);
            _configProvider = ConfigurationProvider.CreateOrGetThis();
            MadDriversHandling = new MadDriversHandling();
            KeyDown += OnKeyDown;
            Interval = CommonFunctions.SHORT_INTERVAL;
            Tick += OnTick;
        } 

        internal MadDriversHandling MadDriversHandling { get; private set; }

        internal void StartHavoc() {
            lock (SyncLock) {
                CommonFunctions.DisplayText("Causing havoc!", 3000);

                // An engine failure during the scan gives an empty array, which ends the method
                // here.
                Ped[] peds = CommonFunctions.GetPedsSafe(Player.Character.Position, 50f);
                if (peds.Length == 0) {
                    return;
                }

                foreach (Ped ped in peds.Where(CommonFunctions.PedExists)) {
                    ped.CanSwitchWeapons = true;
                    // Every ped is offered to GoMadCop first, which acts only on cops; the vehicle
                    // test then picks the pedestrian or driver path. The lock is re-entrant on the
                    // same thread, so the nested locks in these methods do not block.
                    GoMadCop(ped);
                    if (!ped.isInVehicle())
                        GoMadPed(ped);
                    else
                        GoMadDriver(ped);
                }
            }
        }

        /// <summary>
        /// Acts only when MadCops is on, and only on cops not required for mission, never the
        /// player. InvolvePlayer decides whether the spree may target the player.
        /// </summary>
        private void GoMadCop(Ped cop) {
            lock (SyncLock) {
                if (!CommonFunctions.PedExists(cop) ||
                    ReferenceEquals(cop, Player.Character)) return;
                if (_configProvider.Configuration.MadCops &&
                     cop.PedType == PedType.Cop &&
                     !cop.isRequiredForMission) {
                    cop.StartKillingSpree(_configProvider.Configuration.InvolvePlayer);
                }
            }
        }

        /// <summary>
        /// Gives a qualifying driver a cruise at half of MadDriversSpeed in his current vehicle.
        /// The persistence setting then decides whether he is tracked.
        /// </summary>
        private void GoMadDriver(Ped ped) {
            lock (SyncLock) {
                if (!_configProvider.Configuration.MadDrivers ||
                    !CommonFunctions.PedExists(ped) ||
                    ReferenceEquals(ped, Player.Character) ||
                    ped.isRequiredForMission ||
                    !CommonFunctions.PedExists(ped) ||
                    !CommonFunctions.VehicleExists(ped.CurrentVehicle)) return;
                ped.Task.CruiseWithVehicle(ped.CurrentVehicle,
                    CommonFunctions.CorrectedSpeed(_configProvider.Configuration.MadDriversSpeed),
                    _configProvider.Configuration.MadDriversObeyTrafficLaws);

                HandleMadDriversPersistence(ped);
            }
        }

        private void GoMadPed(Ped ped) {
            lock (SyncLock) {
                if (!_configProvider.Configuration.MadPeds) {
                    return;
                }

                if (!CommonFunctions.PedExists(ped) ||
                    ReferenceEquals(ped, Player.Character)) return;
                if (!CommonFunctions.PedExists(ped) ||
                    ped.PedType == PedType.Cop) return;
                if (CommonFunctions.PedExists(ped) &&
                    !ped.isRequiredForMission) {
                    ped.StartKillingSpree(_configProvider.Configuration.InvolvePlayer);
                }
            }
        }

        private void HandleMadDrivers() {
            // Cleanup runs only while something is tracked. Vanished pairs go first, then dead,
            // injured, destroyed and detached ones, each removal with its own message.
            if (MadDriversHandling.MadDriversAndTheirVehicles.Count > 0) {
                MadDriversHandling.ClearNonExistingItems();
                MadDriversHandling.ReleaseOnDeadMadDrivers();
                MadDriversHandling.ReleaseOnInjuredMadDrivers();
                MadDriversHandling.ReleaseOnDestroyedVehicles();
                MadDriversHandling.ReleaseOnDetachedMadDriver();

                // Update the mad drivers blip map if blipping is active.
                if (MadDriversHandling.BlipMapActive) {
                    MadDriversHandling.UpdatePersistentMadDriversMap();
                    // Shown for Interval + 500 = 750 ms, longer than the 250 ms tick, so the text
                    // stays up between refreshes.
                    Game.DisplayText("Persistant mad drivers count: " +
                                     MadDriversHandling.MadDriversAndTheirVehicles.Count, Interval + 500);
                }
            }
        }

        /// <summary>
        /// With KeepMadDrivers off, every tracked pair is released instead of this driver being
        /// added.
        /// </summary>
        private void HandleMadDriversPersistence(Ped ped) {
            if (!_configProvider.Configuration.KeepMadDrivers) {
                MadDriversHandling.ReleaseMadDriversAndTheirVehicles();
                return;
            }
            MadDriversHandling.AddMadDriverAndHisVehicle(ped, ped.CurrentVehicle);
        }

        private void OnKeyDown(object sender, KeyEventArgs e) {
            // Re-read before dispatch so edited key bindings apply at once.
            _configProvider.ReReadConfiguration();
            _keyHandling.HandleKey(e);
        }

        private void OnTick(object sender, EventArgs e) {
            HandleMadDrivers();
        }
    }
}

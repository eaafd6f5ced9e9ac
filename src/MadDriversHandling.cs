/*
 * Tracks drivers sent on a rampage together with their vehicles, up to 20 pairs, keeping both
 * marked as required for mission. Core adds drivers as they go mad and calls the cleanup and
 * release methods each tick. Those remove pairs whose driver vanished, died, was injured or left
 * the vehicle, or whose vehicle vanished or was destroyed, and each release except a vanished pair
 * shows a message. The release methods iterate a copy from CreateTempList so they can remove from
 * the live list. A map of blips, one per tracked vehicle, can be toggled on and is rebuilt on
 * every update.
 */
using System.Collections.Generic;
using System.Linq;

using GTA;

namespace Havoc {
    internal class MadDriversHandling {
        /// <summary>
        /// Cap on tracked pairs; adding the 21st releases the oldest.
        /// </summary>
        private const uint MAX_AMOUNT_OF_ITEMS = 20;

        // make object threadsafe for multithreading
        private static readonly object SyncLock = new object();
        /// <summary>
        /// Ordered oldest first; RestrictAmountOfItems relies on index 0 being the oldest.
        /// </summary>
        internal readonly List<MadDriversData> MadDriversAndTheirVehicles;
        /// <summary>
        /// Blips currently on the map, owned here and deleted by ClearBlipMap.
        /// </summary>
        private readonly List<Blip> _blips;

        internal MadDriversHandling() {
            MadDriversAndTheirVehicles = new List<MadDriversData>();
            _blips = new List<Blip>();
        }

        internal bool BlipMapActive { get; private set; }

        /// <summary>
        /// Prunes vanished pairs first. It then rejects a missing vehicle, a driver not seated in
        /// it, or a driver already tracked. The name is stored now so messages can still name the
        /// vehicle after it is gone.
        /// </summary>
        internal void AddMadDriverAndHisVehicle(Ped madDriver,
            Vehicle hisVehicle) {
            if (MadDriversAndTheirVehicles.Count > 0) {
                ClearNonExistingItems();
            }

            if (!CommonFunctions.VehicleExists(hisVehicle)) return;
            if (!madDriver.isInVehicle(hisVehicle)) return;
            if (MadDriverIsAlreadyInList(madDriver)) return;

            // Both are flagged so they stay until MarkItemForNoLongerNeeded releases them.
            madDriver.isRequiredForMission = true;
            hisVehicle.isRequiredForMission = true;

            var newItem = new MadDriversData {
                MadDriver = madDriver,
                MadDriversVehicle = hisVehicle,
                VehicleName = hisVehicle.Name
            };

            MadDriversAndTheirVehicles.Add(newItem);
            RestrictAmountOfItems();
        }

        /// <summary>
        /// A pair is dropped when either side no longer exists, and the surviving side is still
        /// released. No message is shown.
        /// </summary>
        internal void ClearNonExistingItems() {
            IEnumerable<MadDriversData> tempList = CreateTempList();
            foreach (var item in tempList.Where(item =>
                                               !CommonFunctions.PedExists(item.MadDriver) ||
                                               !CommonFunctions.VehicleExists(item.MadDriversVehicle))) {
                MarkItemForNoLongerNeeded(item);

                MadDriversAndTheirVehicles.Remove(item);
            }
        }

        /// <summary>
        /// Does nothing on an empty list. Otherwise it prunes vanished pairs, then clears the flags
        /// of every remaining pair and hands it back to the game.
        /// </summary>
        internal void ReleaseMadDriversAndTheirVehicles() {
            if (MadDriversAndTheirVehicles.Count == 0) {
                return;
            }

            CommonFunctions.DisplayText("Releasing persistent mad drivers.", 3000);
            ClearNonExistingItems();
            foreach (var item in MadDriversAndTheirVehicles) {
                MarkItemForNoLongerNeeded(item);
            }
        }

        /// <summary>
        /// Only drivers that still exist are tested for death; a vanished driver is left to
        /// ClearNonExistingItems.
        /// </summary>
        internal void ReleaseOnDeadMadDrivers() {
            IEnumerable<MadDriversData> tempList = CreateTempList();
            foreach (var item in tempList.Where(item =>
                                               CommonFunctions.PedExists(item.MadDriver) &&
                                               item.MadDriver.isDead)) {
                MarkItemForNoLongerNeeded(item);

                MadDriversAndTheirVehicles.Remove(item);
                // Called after Remove, so the remaining count already leaves out this pair. With 3
                // tracked and one driver dying, the message says 2 remain.
                MadDriversInformation(new MadDriversData {
                    DriverIsDead = true,
                    VehicleName = item.VehicleName
                });
            }
        }

        /// <summary>
        /// A vehicle that still exists but is no longer alive counts as destroyed.
        /// </summary>
        internal void ReleaseOnDestroyedVehicles() {
            IEnumerable<MadDriversData> tempList = CreateTempList();
            foreach (MadDriversData item in tempList.Where(item =>
                                              CommonFunctions.VehicleExists(item.MadDriversVehicle) &&
                                              !item.MadDriversVehicle.isAlive)) {
                MarkItemForNoLongerNeeded(item);
                     
                MadDriversAndTheirVehicles.Remove(item);
                MadDriversInformation(new MadDriversData {
                    VehicleIsDestroyed = true,
                    VehicleName = item.VehicleName
                });
            }
        }

        /// <summary>
        /// Both must still exist, and the driver must be outside that vehicle, whether he stepped
        /// out or sits in another one.
        /// </summary>
        internal void ReleaseOnDetachedMadDriver() {
            IEnumerable<MadDriversData> tempList = CreateTempList();
            foreach (var item in tempList.Where(item =>
                                               CommonFunctions.PedExists(item.MadDriver) &&
                                               CommonFunctions.VehicleExists(item.MadDriversVehicle) &&
                                               !item.MadDriver.isInVehicle(item.MadDriversVehicle))) {
                MarkItemForNoLongerNeeded(item);

                MadDriversAndTheirVehicles.Remove(item);
                MadDriversInformation(new MadDriversData {
                    DriverLeftVehicle = true,
                    VehicleName = item.VehicleName
                });
            }
        }

        /// <summary>
        /// Injured drivers are released the same way, with a message naming the vehicle.
        /// </summary>
        internal void ReleaseOnInjuredMadDrivers() {
            IEnumerable<MadDriversData> tempList = CreateTempList();
            foreach (var item in tempList.Where(item =>
                                               CommonFunctions.PedExists(item.MadDriver) &&
                                               item.MadDriver.isInjured)) {
                MarkItemForNoLongerNeeded(item);

                MadDriversAndTheirVehicles.Remove(item);
                MadDriversInformation(new MadDriversData {
                    DriverIsInjured = true,
                    VehicleName = item.VehicleName
                });
            }
        }

        /// <summary>
        /// Switching on needs at least one tracked pair; otherwise a message is shown and the map
        /// stays off. Locked so the flag and the blip list change together.
        /// </summary>
        internal void TogglePersistentMadDriversMap() {
            lock (SyncLock) {
                if (!BlipMapActive) {
                    if (!MadDriversOnRampage()) {
                        return;
                    }
                    CreateBlipMap();
                    BlipMapActive = true;
                }
                else {
                    ClearBlipMap();
                    BlipMapActive = false;
                }
            }
        }

        /// <summary>
        /// Rebuilt from scratch so the blips follow vehicles that have moved.
        /// </summary>
        internal void UpdatePersistentMadDriversMap() {
            ClearBlipMap();
            CreateBlipMap();
        }

        /// <summary>
        /// Each side is checked on its own, so a vanished driver does not stop the vehicle from
        /// being released, and the other way round.
        /// </summary>
        private static void MarkItemForNoLongerNeeded(MadDriversData item) {
            if (CommonFunctions.PedExists(item.MadDriver)) {
                item.MadDriver.isRequiredForMission = false;
                item.MadDriver.NoLongerNeeded();
            }
            if (!CommonFunctions.VehicleExists(item.MadDriversVehicle)) return;

            item.MadDriversVehicle.isRequiredForMission = false;
            item.MadDriversVehicle.NoLongerNeeded();
        }

        private void ClearBlipMap() {
            foreach (var blip in _blips) {
                // Hidden before it is deleted.
                blip.Display = BlipDisplay.Neither;
                blip.Delete();
            }
            _blips.Clear();
        }

        /// <summary>
        /// Adds one red, map-only garage blip per pair at the vehicle's current position, labelled
        /// with the stored name and with no route.
        /// </summary>
        private void CreateBlipMap() {
            foreach (var item in MadDriversAndTheirVehicles) {
                Blip blip = Blip.AddBlip(item.MadDriversVehicle.Position);

                blip.Icon = BlipIcon.Building_Garage;
                blip.RouteActive = false;
                blip.Display = BlipDisplay.MapOnly;
                blip.Color = BlipColor.Red;
                blip.Name = item.VehicleName;

                _blips.Add(blip);
            }
        }

        private IEnumerable<MadDriversData> CreateTempList() {
            return MadDriversAndTheirVehicles.ToList();
        }

        /// <summary>
        /// True when any tracked pair has this driver.
        /// </summary>
        private bool MadDriverIsAlreadyInList(Ped madDriver) {
            return MadDriversAndTheirVehicles.Exists(p => p.MadDriver == madDriver);
        }

        /// <summary>
        /// Picks one message by priority: dead with the vehicle destroyed, dead, destroyed,
        /// injured, then left. If no flag is set, no text is shown.
        /// </summary>
        private void MadDriversInformation(MadDriversData information) {
            string remainingMadDrivers = " " + MadDriversAndTheirVehicles.Count + " mad drivers remaining.";
            
            if (information.DriverIsDead && information.VehicleIsDestroyed) {
                CommonFunctions.DisplayText("Driver of " + information.VehicleName + 
                    " died and vehicle is destroyed." +
                    remainingMadDrivers, 3000);
                return;
            }
            if (information.DriverIsDead) {
                CommonFunctions.DisplayText("Driver of " + information.VehicleName + 
                    " died." +
                    remainingMadDrivers, 3000);
                return;
            }
            if (information.VehicleIsDestroyed) {
                CommonFunctions.DisplayText(information.VehicleName + 
                    " was destroyed." +
                    remainingMadDrivers, 3000);
                return;
            }
            if (information.DriverIsInjured) {
                CommonFunctions.DisplayText("Driver of " + information.VehicleName
                    + " got injured and was released." +
                    remainingMadDrivers, 3000);
                return;
            }
            if (information.DriverLeftVehicle) {
                CommonFunctions.DisplayText("Driver left "
                    + information.VehicleName +
                    "." +
                    remainingMadDrivers, 3000);
            }
        }

        /// <summary>
        /// When nothing is tracked, shows a notice and returns false.
        /// </summary>
        private bool MadDriversOnRampage() {
            if (MadDriversAndTheirVehicles.Count > 0) {
                return true;
            }

            CommonFunctions.DisplayText("There are currently no mad drivers on rampage.", 5000);
            return false;
        }

        /// <summary>
        /// Removes at most one pair, which is enough because each add grows the list by one. At 21
        /// pairs, the first one added is released and removed, leaving 20.
        /// </summary>
        private void RestrictAmountOfItems() {
            if (MadDriversAndTheirVehicles.Count > MAX_AMOUNT_OF_ITEMS) {
                MarkItemForNoLongerNeeded(MadDriversAndTheirVehicles[0]);
                MadDriversAndTheirVehicles.RemoveAt(0);
            }
        }
    }
}

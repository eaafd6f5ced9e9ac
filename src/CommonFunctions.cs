/*
 * Shared helpers for the scripts: timing constants, the settings folder path, a weekday shift,
 * speed scaling, existence checks, guarded world scans and off-screen deletion. The scan helpers
 * catch the script engine's NonExistingObjectException, show a red message and return an empty
 * array, so callers only need to test Length.
 */
using System;

using GTA;
using GTA.Native;

namespace Havoc {
    static class CommonFunctions {
        internal const int LONG_INTERVAL = 1500;
        internal const short MIN_ALT_FIX = 100;
        internal const int SHORT_INTERVAL = 250;
        /// <summary>
        /// Resolved under the user's Personal (Documents) folder.
        /// </summary>
        internal static string FileRepositoryPath {
            get { return Environment.GetFolderPath(Environment.SpecialFolder.Personal) + @"\GTA IV\ModSettings"; }
        }

        /// <summary>
        /// Shifts the weekday forward by four and wraps past Saturday. Sunday (0) gives Thursday
        /// (4), and Saturday (6) gives 10 - 7 = 3, Wednesday.
        /// </summary>
        internal static DayOfWeek CorrectedCurrentDay(DayOfWeek dayOfWeek) {
            var day = (int) dayOfWeek;
            day += 4;
            if (day > 6) { day -= 7; }
            return (DayOfWeek) day;
        }

        /// <summary>
        /// Halves a configured speed before it is given to drive tasks, so 40 becomes 20.
        /// </summary>
        internal static float CorrectedSpeed(float speed) {
            return speed / 2f;
        }

        /// <summary>
        /// Returns false and leaves everything in place when the vehicle is missing, on screen, or
        /// at most perimeter away. With perimeter 50, a vehicle at exactly 50 stays. Otherwise the
        /// ped, if it exists, and the vehicle are deleted, and true tells the caller to stop
        /// tracking it.
        /// </summary>
        internal static bool DeleteWhenOffScreen(Vehicle vehicle, Vector3 playerPosition, Ped ped, float perimeter) {
            if (vehicle == null || !VehicleExists(vehicle) ||
                vehicle.isOnScreen ||
                vehicle.Position.DistanceTo(playerPosition) <= perimeter) return false;
            if (PedExists(ped))
                ped.Delete();
            vehicle.isRequiredForMission = false;
            vehicle.Delete();
            return true;
        }

        /// <summary>
        /// Same check and deletion, with no ped.
        /// </summary>
        internal static bool DeleteWhenOffScreen(Vehicle vehicle, Vector3 playerPosition, float perimeter) {
            return DeleteWhenOffScreen(vehicle, playerPosition, null, perimeter);
        }

        internal static void DisplayText(string text, int duration) {
            // Shows the text through the native print call for duration milliseconds.
            Function.Call("PRINT_STRING_WITH_LITERAL_STRING_NOW", "STRING", text, duration, 1);
        }

        /// <summary>
        /// This method returns peds around the specified position. It includes error handling, because otherwise
        /// Mod crashes.
        /// </summary>
        internal static Ped[] GetPedsSafe(Vector3 position, float radius) {
            Ped[] peds;
            try {
                peds = World.GetPeds(position, radius);
            }
            catch (NonExistingObjectException) {
                DisplayText("~r~Script engine failure! Please use reloadscripts on the console window or reload the game.~w~",
                   4000);
                return new Ped[0];
            }

            return peds;
        }

        /// <summary>
        /// This method returns vehicles around the specified position. It includes error handling, because otherwise
        /// Mod crashes.
        /// </summary>
        internal static Vehicle[] GetVehiclesSafe(Vector3 position, float radius) {
            Vehicle[] vehicles;
            try {
                vehicles = World.GetVehicles(position, radius);
            }
            catch (NonExistingObjectException) {
                DisplayText("~r~Script engine failure! Please use reloadscripts on the console window or reload the game.~w~",
                   4000);
                return new Vehicle[0];
            }

            return vehicles;
        }

        /// <summary>
        /// This method returns vehicles of the given model around the specified position. It includes error handling, because otherwise
        /// Mod crashes.
        /// </summary>
        internal static Vehicle[] GetVehiclesSafe(Vector3 position, float radius, Model model) {
            Vehicle[] vehicles;
            try {
                vehicles = World.GetVehicles(position, radius, model);
            }
            catch (NonExistingObjectException) {
                DisplayText("~r~Script engine failure! Please use reloadscripts on the console window or reload the game.~w~",
                   4000);
                return new Vehicle[0];
            }

            return vehicles;
        }

        /// <summary>
        /// The null test comes first, so Game.Exists is never asked about null.
        /// </summary>
        internal static bool PedExists(Ped ped) {
            return ped != null && Game.Exists(ped);
        }

        /// <summary>
        /// True only when the driver seat holds the very same Ped object as player. A missing
        /// vehicle gives false.
        /// </summary>
        internal static bool PlayerIsSittingOnDriversSeat(Ped player, Vehicle currentVehicle) {
            if (!VehicleExists(currentVehicle)) {
                return false;
            }

            Ped driver = currentVehicle.GetPedOnSeat(VehicleSeat.Driver);
            return ReferenceEquals(player, driver);
        }

        internal static bool VehicleExists(Vehicle vehicle) {
            return vehicle != null && Game.Exists(vehicle);
        }
    }
}

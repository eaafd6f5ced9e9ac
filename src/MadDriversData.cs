using GTA;

namespace Havoc {
    /// <summary>
    /// A tracked mad driver with his vehicle, or, in a message, why one was released.
    /// </summary>
    internal class MadDriversData {
        public bool DriverIsDead { get; set; }
        public bool DriverIsInjured { get; set; }
        public bool DriverLeftVehicle { get; set; }
        public Ped MadDriver { get; set; }
        public Vehicle MadDriversVehicle { get; set; }
        public string VehicleName { get; set; }
        public bool VehicleIsDestroyed { get; set; }
    }
}

/*
 * Settings read from the XML config file. They hold switches and speeds for mad peds, cops and
 * drivers, the car clearer options, and the Keys list of named bindings that KeyHandling looks up
 * by Name.
 */
using System.Collections.Generic;

namespace Havoc {
    public class ConfigurationContainer {
        public bool CarClearers { get; set; }
        public bool CarClearersDriveToWaypoint { get; set; }
        public bool CarClearersObeyTrafficLaws { get; set; }
        public float CarClearersPerimeter { get; set; }
        public float CarClearersSpeed { get; set; }
        public bool CreateCarClearersOutside { get; set; }
        public bool InvolvePlayer { get; set; }
        public bool KeepMadDrivers { get; set; }
        public List<KeyContainer> Keys { get; set; }
        public bool MadCops { get; set; }
        public bool MadDrivers { get; set; }
        public bool MadDriversObeyTrafficLaws { get; set; }
        public float MadDriversSpeed { get; set; }
        public bool MadPeds { get; set; }
    }
}

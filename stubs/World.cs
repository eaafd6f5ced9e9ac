// Stand-in for the game's script API (the GTA namespace); the game and its script hook are not here.
using System;
using System.Collections.Generic;
using System.Linq;

namespace GTA {
    public enum BlipColor { Red }
    public enum BlipDisplay { Neither, MapOnly }
    public enum BlipIcon { Building_Garage }

    /// <summary>
    /// The stand-in world, kept in memory, with the waypoint and the map's blips. The player's
    /// character is ped 1, at the origin.
    /// </summary>
    public static class World {
        public static readonly List<Blip> Blips = new List<Blip>();
        public static readonly List<Ped> Peds = new List<Ped>();
        public static readonly List<Vehicle> Vehicles = new List<Vehicle>();

        static World() {
            Clear();
        }

        public static Player Player { get; private set; }
        /// <summary>
        /// The waypoint the player set on the map, or null.
        /// </summary>
        public static Blip Waypoint { get; set; }

        /// <summary>
        /// Empties the world, the waypoint and the map, and places a new player's character.
        /// </summary>
        public static void Clear() {
            Blips.Clear();
            Peds.Clear();
            Vehicles.Clear();
            Entity.LastId = 0;
            Waypoint = null;
            Player = new Player(CreatePed(new Vector3()));
        }

        public static Ped CreatePed(Vector3 position) {
            var ped = new Ped(position);
            Peds.Add(ped);
            ped.Show("placed at " + position);
            return ped;
        }

        public static Vehicle CreateVehicle(Model model, Vector3 position) {
            var vehicle = new Vehicle(model, position);
            Vehicles.Add(vehicle);
            vehicle.Show("placed at " + position);
            return vehicle;
        }

        /// <summary>
        /// The world moves on before each tick: a ped told to enter a vehicle gets in.
        /// </summary>
        internal static void Advance() {
            foreach (Ped ped in Peds.Where(ped => ped.Entering != null)) ped.EnterVehicle(ped.Entering);
        }

        /// <summary>
        /// The living peds within the radius.
        /// </summary>
        public static Ped[] GetPeds(Vector3 position, float radius) {
            return Peds.Where(ped => Game.Exists(ped) && !ped.isDead &&
                                     ped.Position.DistanceTo(position) <= radius).ToArray();
        }

        public static Vehicle[] GetVehicles(Vector3 position, float radius) {
            return Vehicles.Where(vehicle => Game.Exists(vehicle) &&
                                             vehicle.Position.DistanceTo(position) <= radius).ToArray();
        }

        public static Vehicle[] GetVehicles(Vector3 position, float radius, Model model) {
            return GetVehicles(position, radius).Where(vehicle => vehicle.Name == model.Name).ToArray();
        }
    }

    public static class Game {
        public static bool LoadAllPathNodes { get; set; }

        public static void DisplayText(string text, int duration) {
            Console.WriteLine(text);
        }

        public static bool Exists(Entity entity) {
            return entity != null && !entity.Deleted;
        }

        public static Blip GetWaypoint() {
            return World.Waypoint;
        }
    }

    public class Blip {
        public Blip(Vector3 position) {
            Position = position;
        }

        public BlipColor Color { get; set; }
        public BlipDisplay Display { get; set; }
        public BlipIcon Icon { get; set; }
        public string Name { get; set; }
        public Vector3 Position { get; private set; }
        public bool RouteActive { get; set; }

        public static Blip AddBlip(Vector3 position) {
            var blip = new Blip(position);
            World.Blips.Add(blip);
            Console.WriteLine("blip added at " + position);
            return blip;
        }

        public void Delete() {
            World.Blips.Remove(this);
            Console.WriteLine("blip at " + Position + " removed");
        }
    }

    public struct Model {
        public Model(string name) {
            Name = name;
        }

        public string Name { get; private set; }

        public static implicit operator Model(string name) {
            return new Model(name);
        }
    }

    public class NonExistingObjectException : Exception {
    }
}

namespace GTA.Native {
    public static class Function {
        /// <summary>
        /// Runs a native function of the game. The only one the script calls prints its text.
        /// </summary>
        public static void Call(string name, params object[] arguments) {
            if (name == "PRINT_STRING_WITH_LITERAL_STRING_NOW") Console.WriteLine(arguments[1]);
        }
    }
}

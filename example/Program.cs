/*
 * Reads commands from standard input, one a line, and applies each to the in-memory GTA world or
 * to a Core script, so the script can be driven by hand. Main creates one Core, splits each line
 * on spaces and hands the words to Run until input ends. Run picks the command by its first word.
 * At parses three coordinates, and Find looks up a ped or vehicle by its printed id.
 */
using System;
using System.Linq;
using System.Windows.Forms;

using GTA;

namespace Havoc.Example {
    /// <summary>
    /// Plays the script hook's part on the stand-in world: creates Core, then runs one command a line
    /// from standard input. The player's character is ped 1; ids are printed as things are placed.
    /// </summary>
    static class Program {
        static void Main() {
            var core = new Core();
            string line;
            while ((line = Console.ReadLine()) != null) {
                string[] words = line.Split(new[] {' '}, StringSplitOptions.RemoveEmptyEntries);
                // Blank lines and lines whose first word starts with '#' are skipped, so a command
                // file can hold comments.
                if (words.Length == 0 || words[0].StartsWith("#")) continue;
                try {
                    Run(core, words);
                }
                catch (Exception e) {
                    Console.WriteLine("error: " + e.Message);
                }
            }
        }

        static void Run(Core core, string[] words) {
            switch (words[0]) {
                case "ped": // ped X Y Z [cop|mission]
                    Ped ped = World.CreatePed(At(words, 1));
                    // Contains matches whole words anywhere on the line: "cop" makes a Cop and
                    // anything else a Civilian.
                    ped.PedType = words.Contains("cop") ? PedType.Cop : PedType.Civilian;
                    ped.isRequiredForMission = words.Contains("mission");
                    break;
                case "vehicle": // vehicle MODEL X Y Z [driver]
                    // The model name in words[1] converts to Model implicitly, so the coordinates
                    // start at index 2.
                    Vehicle vehicle = World.CreateVehicle(words[1], At(words, 2));
                    if (words.Contains("driver")) vehicle.CreatePedOnSeat(VehicleSeat.Driver);
                    break;
                case "enter": // enter PED VEHICLE
                    // The enter task only completes when World.Advance runs inside RaiseTick, so a
                    // "tick" must follow before the ped sits in the vehicle.
                    Find<Ped>(words[1]).Task.EnterVehicle(Find<Vehicle>(words[2]), VehicleSeat.Driver);
                    break;
                case "leave": // leave PED
                    Find<Ped>(words[1]).LeaveVehicle();
                    break;
                case "waypoint": // waypoint [X Y Z]
                    // Giving no coordinates clears the waypoint.
                    World.Waypoint = words.Length > 1 ? new Blip(At(words, 1)) : null;
                    Console.WriteLine(words.Length > 1 ? "waypoint at " + World.Waypoint.Position : "no waypoint");
                    break;
                case "move": // move ID X Y Z
                    Entity entity = Find<Entity>(words[1]);
                    entity.Position = At(words, 2);
                    Console.WriteLine(entity + " moved to " + At(words, 2));
                    break;
                case "kill":
                    Find<Ped>(words[1]).isDead = true;
                    break;
                case "injure":
                    Find<Ped>(words[1]).isInjured = true;
                    break;
                case "wreck":
                    Find<Vehicle>(words[1]).isAlive = false;
                    break;
                case "delete":
                    Find<Entity>(words[1]).Delete();
                    break;
                case "key": // key F9 [Alt] [Control] [Shift]
                    // The remaining words are joined with commas so that Enum.Parse, ignoring
                    // case, combines them as flags. For example, "key f9 shift" parses "f9,shift"
                    // to Keys.F9 | Keys.Shift, which KeyEventArgs splits into Key F9 with Shift
                    // true.
                    core.RaiseKeyDown(new GTA.KeyEventArgs((Keys) Enum.Parse(typeof(Keys), string.Join(",", words.Skip(1)), true)));
                    break;
                case "tick": // tick [N]
                    // The count defaults to 1, and each RaiseTick advances the world before
                    // raising Tick.
                    for (int i = 0; i < (words.Length > 1 ? int.Parse(words[1]) : 1); i++) core.RaiseTick();
                    break;
                default:
                    Console.WriteLine("unknown command: " + words[0]);
                    break;
            }
        }

        static Vector3 At(string[] words, int first) {
            return new Vector3(float.Parse(words[first]), float.Parse(words[first + 1]), float.Parse(words[first + 2]));
        }

        static T Find<T>(string id) where T : Entity {
            // Peds and vehicles draw ids from one shared counter, so both lists are searched and
            // then filtered by T. An unknown id, or an id of the wrong kind, makes First throw.
            return World.Peds.Concat<Entity>(World.Vehicles).OfType<T>().First(entity => entity.Id == int.Parse(id));
        }
    }
}

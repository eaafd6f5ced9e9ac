using System;
using System.IO;
using System.Text.RegularExpressions;
using System.Windows.Forms;

using GTA;
using Xunit;

// The tests share static state (the settings provider, the stand-in world), so they run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Havoc.Tests {
    /// <summary>
    /// Starts the script as the hook does, on a clear stand-in world: the shipped settings written
    /// where ConfigurationHandling reads them, then a new Core. What the script shows is captured.
    /// The settings file that was installed there is put back after each test.
    /// </summary>
    public abstract class HookTest : IDisposable {
        private static readonly string SettingsPath = CommonFunctions.FileRepositoryPath + @"\Havoc!Config.xml";
        private static readonly string InstalledSettings = File.Exists(SettingsPath) ? File.ReadAllText(SettingsPath) : null;
        private readonly StringWriter _shown = new StringWriter();
        protected readonly ConfigurationContainer Config;
        protected readonly Core Core;

        protected HookTest() {
            World.Clear();
            Console.SetOut(_shown);
            Config = new XmlIo(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Havoc!Config.xml")).Load<ConfigurationContainer>();
            SaveConfig();
            Core = new Core();
        }

        public void Dispose() {
            if (InstalledSettings == null) File.Delete(SettingsPath);
            else File.WriteAllText(SettingsPath, InstalledSettings);
        }

        protected string Shown {
            get { return _shown.ToString(); }
        }

        protected KeyContainer Binding(string name) {
            return Config.Keys.Find(key => key.Name == name);
        }

        protected Vehicle Car(float x, string model = "Taxi", bool driver = true) {
            Vehicle vehicle = World.CreateVehicle(model, new Vector3(x, 0, 0));
            if (driver) vehicle.CreatePedOnSeat(VehicleSeat.Driver);
            return vehicle;
        }

        protected static Ped DriverOf(Vehicle vehicle) {
            return vehicle.GetPedOnSeat(VehicleSeat.Driver);
        }

        protected Ped PedAt(float x) {
            return World.CreatePed(new Vector3(x, 0, 0));
        }

        protected void Press(string binding) {
            KeyContainer key = Binding(binding);
            Core.RaiseKeyDown(new GTA.KeyEventArgs(key.Key | (key.Alt ? Keys.Alt : 0) |
                                                   (key.Ctrl ? Keys.Control : 0) | (key.Shift ? Keys.Shift : 0)));
        }

        protected void SaveConfig() {
            Directory.CreateDirectory(CommonFunctions.FileRepositoryPath);
            new XmlIo(SettingsPath).Save(Config);
        }

        protected int Times(string text) {
            return Regex.Matches(Shown, Regex.Escape(text)).Count;
        }
    }
}

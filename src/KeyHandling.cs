/*
 * Maps the configured key bindings to actions: starting havoc, releasing mad drivers, toggling
 * their map blips and calling car clearers. Each key press is tested against all four bindings in
 * turn, and a press that matches several runs each action. The constructor stores the Core before
 * creating CarClearersHandling, which hooks that Core's Tick.
 */
using GTA;

namespace Havoc {
    public class KeyHandling : Script {
        private readonly CarClearersHandling _carClearersHandling;
        private readonly ConfigurationProvider _configProvider;

        public KeyHandling() {
        }
        public KeyHandling(Core core) {
            // Must be set before the car clearers are built, since their constructor subscribes to
            // Core.Tick.
            Core = core;

            _carClearersHandling = new CarClearersHandling(this);
            _configProvider = ConfigurationProvider.CreateOrGetThis();
        }

        public Core Core { get; private set; } 

        internal void HandleKey(KeyEventArgs e) {
            AtStartHavoc(e);
            AtReleaseMadDrivers(e);
            AtToggleBlipMap(e);
            AtTriggerCarClearers(e);
        }

        /// <summary>
        /// Modifiers must match exactly, so a binding for Ctrl+H does not fire on Ctrl+Shift+H. A
        /// null binding never matches.
        /// </summary>
        private static bool CompareKeyWith(KeyContainer keyContainer,
            KeyEventArgs keyEventArgs) {
            return keyContainer != null &&
                   keyContainer.Alt == keyEventArgs.Alt &&
                   keyContainer.Ctrl == keyEventArgs.Control &&
                   keyContainer.Shift == keyEventArgs.Shift &&
                   keyContainer.Key == keyEventArgs.Key;
        }

        private void AtReleaseMadDrivers(KeyEventArgs e)
        {
            KeyContainer releaseMadDriverKeyContainer = GetKeyContainer("ReleaseMadDrivers");
            if (!CompareKeyWith(releaseMadDriverKeyContainer, e))
            {
                return;
            }
            Core.MadDriversHandling.ReleaseMadDriversAndTheirVehicles();
        }

        private void AtStartHavoc(KeyEventArgs e)
        {
            KeyContainer startHavocKeyContainer = GetKeyContainer("StartHavoc");
            if (!CompareKeyWith(startHavocKeyContainer, e))
            {
                return;
            }
            Core.StartHavoc();
        }

        private void AtToggleBlipMap(KeyEventArgs e)
        {
            KeyContainer toggleBlipMapKeyContainer = GetKeyContainer("ToggleBlipMap");
            if (!CompareKeyWith(toggleBlipMapKeyContainer, e))
            {
                return;
            }
            Core.MadDriversHandling.TogglePersistentMadDriversMap();
        }

        private void AtTriggerCarClearers(KeyEventArgs e)
        {
            KeyContainer triggerCarClearersKeyContainer = GetKeyContainer("TriggerCarClearers");
            if (!CompareKeyWith(triggerCarClearersKeyContainer, e))
            {
                return;
            }
            _carClearersHandling.TriggerCarClearers();
        }

        /// <summary>
        /// Finds the binding whose Name equals keyName. When none exists it shows an error and
        /// returns null, which CompareKeyWith turns into no action. The error appears on every key
        /// press for each missing binding.
        /// </summary>
        private KeyContainer GetKeyContainer(string keyName) {
            KeyContainer key = _configProvider.Configuration.Keys.Find(
                keyContainer => keyContainer.Name == keyName);
            if (key == null) {
                CommonFunctions.DisplayText("Error: Key configuration not found! Check KeyContainer.Name", 5000);
            }
            return key;
        }
    }
}

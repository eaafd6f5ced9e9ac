/*
 * Loads the settings from Havoc!Config.xml in the ModSettings folder under the user's documents,
 * through XmlIo. Each ReadConfig opens a new XmlIo and returns a fresh container. SaveConfig
 * writes to a separate fixed path and is marked for tests.
 */
using System;

namespace Havoc {
    internal class ConfigurationHandling {
        private readonly string _fullPath;

        internal ConfigurationHandling() {
            _fullPath = Environment
                .GetFolderPath(Environment.SpecialFolder.Personal) +
                        @"\GTA IV\ModSettings\Havoc!Config.xml";
        }

        [Obsolete ("For tests only!")]
        internal void SaveConfig(ConfigurationContainer config) {
            var xmlIo = new XmlIo(@"a:\Havoc!Config.xml");
            xmlIo.Save(config);
        }

        internal ConfigurationContainer ReadConfig() {
            var xmlIo = new XmlIo(_fullPath);
            return xmlIo.Load<ConfigurationContainer>();
        }
    }
}

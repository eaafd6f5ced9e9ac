/*
 * Holds one shared instance, created lazily under a lock on the first CreateOrGetThis, which reads
 * the config in its constructor. ReReadConfiguration swaps in a new container. Code that reads
 * Configuration each time sees the new values, while a reference kept from before does not.
 */
namespace Havoc {
    internal class ConfigurationProvider {
        // make object threadsafe for multithreading
        private static readonly object SyncLock = new object();
        private static ConfigurationProvider myself;

        private ConfigurationProvider() {
            Configuration = new ConfigurationHandling().ReadConfig();
        }

        internal ConfigurationContainer Configuration { get; private set; }

        internal static ConfigurationProvider CreateOrGetThis() {
            lock (SyncLock) {
                return myself ??
                       (myself = new ConfigurationProvider());
            }
        }

        public void ReReadConfiguration() {
            Configuration = new ConfigurationHandling().ReadConfig();
        }
    }
}

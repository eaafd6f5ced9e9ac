/*
 * One key binding: a key with exact modifier flags, looked up by Name.
 */
using System.Windows.Forms;

namespace Havoc {
    public class KeyContainer {
        public bool Alt { get; set; }
        public bool Ctrl { get; set; }
        public Keys Key { get; set; }
        public string Name { get; set; }
        public bool Shift { get; set; }
    }
}

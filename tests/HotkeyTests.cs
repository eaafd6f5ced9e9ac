/*
 * Checks how key presses map to configured bindings. A shipped binding fires once, and a rebinding
 * saved to the settings file takes effect at the next press without a new Core. Alt, Ctrl and
 * Shift must match exactly, and a binding missing from the file is reported while the other
 * bindings still fire.
 */
using System.Windows.Forms;

using Xunit;

namespace Havoc.Tests {
    public class HotkeyTests : HookTest {
        [Fact]
        public void ShippedBindingsFireAndEditsApplyAtTheNextKeyPress() {
            Press("StartHavoc");
            Assert.Equal(1, Times("Causing havoc!"));
            Assert.DoesNotContain("Error", Shown);

            Keys old = Binding("StartHavoc").Key;
            Binding("StartHavoc").Key = Keys.F8;
            SaveConfig();
            // The old key no longer matches, so the count stays at 1.
            Core.RaiseKeyDown(new GTA.KeyEventArgs(old));
            Assert.Equal(1, Times("Causing havoc!"));
            Core.RaiseKeyDown(new GTA.KeyEventArgs(Keys.F8));
            Assert.Equal(2, Times("Causing havoc!"));
        }

        [Fact]
        public void BindingFiresOnlyWhenAltCtrlAndShiftMatchExactly() {
            KeyContainer start = Binding("StartHavoc");
            start.Alt = true;
            SaveConfig();
            Core.RaiseKeyDown(new GTA.KeyEventArgs(start.Key));
            // Neither a bare key nor Alt+Control matches a binding that needs Alt alone.
            Core.RaiseKeyDown(new GTA.KeyEventArgs(start.Key | Keys.Alt | Keys.Control));
            Assert.Equal(0, Times("Causing havoc!"));
            Core.RaiseKeyDown(new GTA.KeyEventArgs(start.Key | Keys.Alt));
            Assert.Equal(1, Times("Causing havoc!"));
        }

        [Fact]
        public void MissingBindingIsReportedAndTheOthersStillFire() {
            Config.Keys.Remove(Binding("ToggleBlipMap"));
            SaveConfig();
            Press("StartHavoc");
            Assert.Contains("Error: Key configuration not found! Check KeyContainer.Name", Shown);
            Assert.Contains("Causing havoc!", Shown);
        }
    }
}

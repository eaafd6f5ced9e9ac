// Stand-in for the game's script API (the GTA namespace); the game and its script hook are not here.
using System;
using System.Threading;
using System.Windows.Forms;

namespace GTA {
    /// <summary>
    /// A script as the hook runs it. The host raises its events with RaiseKeyDown and RaiseTick.
    /// </summary>
    public class Script {
        public event EventHandler<KeyEventArgs> KeyDown;
        public event EventHandler Tick;

        public int Interval { get; set; }

        public Player Player {
            get { return World.Player; }
        }

        public void RaiseKeyDown(KeyEventArgs e) {
            KeyDown?.Invoke(this, e);
        }

        public void RaiseTick() {
            World.Advance();
            Tick?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Nothing moves in the stand-in world while the script waits.
        /// </summary>
        public void Wait(int duration) {
            Thread.Sleep(duration);
        }
    }

    public class KeyEventArgs : EventArgs {
        /// <summary>
        /// Takes the key with its modifiers, such as Keys.F9 | Keys.Shift.
        /// </summary>
        public KeyEventArgs(Keys keyData) {
            Key = keyData & Keys.KeyCode;
            Alt = (keyData & Keys.Alt) != 0;
            Control = (keyData & Keys.Control) != 0;
            Shift = (keyData & Keys.Shift) != 0;
        }

        public bool Alt { get; private set; }
        public bool Control { get; private set; }
        public Keys Key { get; private set; }
        public bool Shift { get; private set; }
    }

    public class Player {
        internal Player(Ped character) {
            Character = character;
        }

        public Ped Character { get; private set; }

        /// <summary>
        /// The last vehicle the player's character sat in.
        /// </summary>
        public Vehicle LastVehicle {
            get { return Character.LastVehicle; }
        }
    }
}

// Stand-in for the game's script API (the GTA namespace); the game and its script hook are not here.
using System;

namespace GTA {
    public enum DoorLock { None, Locked }
    public enum PedType { Civilian, Cop }
    public enum Relationship { Neutral }
    public enum RelationshipGroup { Player }
    public enum VehicleSeat { Driver }

    /// <summary>
    /// A ped or vehicle of the stand-in world, named by its id. Each change a player would see
    /// prints one line.
    /// </summary>
    public abstract class Entity {
        internal static int LastId;

        protected Entity(Vector3 position) {
            Id = ++LastId;
            Position = position;
        }

        public int Id { get; private set; }
        public bool isRequiredForMission { get; set; }
        public virtual Vector3 Position { get; set; }
        /// <summary>
        /// Set by NoLongerNeeded: the game may now remove it.
        /// </summary>
        public bool Released { get; private set; }
        internal bool Deleted { get; private set; }

        public void Delete() {
            Deleted = true;
            Show("deleted");
        }

        public void NoLongerNeeded() {
            Released = true;
            Show("released");
        }

        internal void Show(string change) {
            Console.WriteLine(this + ": " + change);
        }
    }

    public class Ped : Entity {
        internal Ped(Vector3 position) : base(position) {
            Task = new PedTasks(this);
        }

        public bool BlockPermanentEvents { get; set; }
        public bool CanSwitchWeapons { get; set; }
        public Vehicle CurrentVehicle { get; private set; }
        /// <summary>
        /// What the ped is doing: a killing spree or a driving task.
        /// </summary>
        public string CurrentTask { get; private set; }
        public bool isDead { get; set; }
        public bool isInjured { get; set; }
        public PedType PedType { get; set; }
        public PedTasks Task { get; private set; }
        /// <summary>
        /// The vehicle the ped walks to, until it gets in or is given another task.
        /// </summary>
        internal Vehicle Entering { get; set; }
        internal Vehicle LastVehicle { get; private set; }

        public override Vector3 Position {
            get { return CurrentVehicle == null ? base.Position : CurrentVehicle.Position; }
            set { base.Position = value; }
        }

        // The stand-in world has no groups or relationships.
        public void ChangeRelationship(RelationshipGroup group, Relationship relationship) {
        }

        public bool isInVehicle() {
            return CurrentVehicle != null;
        }

        public bool isInVehicle(Vehicle vehicle) {
            return vehicle != null && CurrentVehicle == vehicle;
        }

        public void LeaveGroup() {
        }

        public void LeaveVehicle() {
            if (CurrentVehicle == null) return;
            base.Position = CurrentVehicle.Position;
            CurrentVehicle.Driver = null;
            Show("left " + CurrentVehicle);
            CurrentVehicle = null;
        }

        public void StartKillingSpree(bool involvePlayer) {
            SetTask(involvePlayer ? "killing spree, player involved" : "killing spree");
        }

        public override string ToString() {
            return "ped " + Id;
        }

        internal void EnterVehicle(Vehicle vehicle) {
            LeaveVehicle();
            vehicle.Driver?.LeaveVehicle();
            vehicle.Driver = this;
            CurrentVehicle = LastVehicle = vehicle;
            // Getting in ends the enter task.
            CurrentTask = null;
            Entering = null;
            Show("got into " + vehicle);
        }

        internal void SetTask(string task) {
            CurrentTask = task;
            Entering = null;
            Show(task ?? "no task");
        }
    }

    public class PedTasks {
        private readonly Ped _ped;

        internal PedTasks(Ped ped) {
            _ped = ped;
        }

        public bool AlwaysKeepTask { get; set; }

        public void ClearAll() {
            _ped.SetTask(null);
        }

        /// <summary>
        /// A driving task moves the vehicle only while the ped sits in it.
        /// </summary>
        public void CruiseWithVehicle(Vehicle vehicle, float speed, bool obeyTrafficLaws) {
            if (_ped.isInVehicle(vehicle)) vehicle.Speed = speed;
            _ped.SetTask("cruise at " + speed + (obeyTrafficLaws ? ", obeying traffic laws" : ""));
        }

        public void DriveTo(Vector3 position, float speed, bool obeyTrafficLaws, bool allowWrongWay) {
            if (_ped.isInVehicle()) _ped.CurrentVehicle.Speed = speed;
            _ped.SetTask("drive to " + position + " at " + speed + (obeyTrafficLaws ? ", obeying traffic laws" : ""));
        }

        /// <summary>
        /// The ped walks to the vehicle and gets in at the next tick, unless another task replaces
        /// this one first; the seat's former occupant gets out.
        /// </summary>
        public void EnterVehicle(Vehicle vehicle, VehicleSeat seat) {
            _ped.SetTask("walk to " + vehicle);
            _ped.Entering = vehicle;
        }
    }

    public class Vehicle : Entity {
        /// <summary>
        /// Within this distance of the player's character a vehicle counts as on screen.
        /// </summary>
        public const float ScreenDistance = 80;

        internal Vehicle(Model model, Vector3 position) : base(position) {
            Name = model.Name;
            isAlive = true;
        }

        public DoorLock DoorLock { get; set; }
        public bool FreezePosition { get; set; }
        /// <summary>
        /// False once the vehicle is wrecked.
        /// </summary>
        public bool isAlive { get; set; }
        public string Name { get; private set; }
        public float Speed { get; set; }
        internal Ped Driver { get; set; }

        public bool isDriveable {
            get { return isAlive; }
        }

        public bool isOnScreen {
            get { return Position.DistanceTo(World.Player.Character.Position) <= ScreenDistance; }
        }

        public void CloseAllDoors() {
        }

        public Ped CreatePedOnSeat(VehicleSeat seat) {
            Ped ped = World.CreatePed(Position);
            ped.EnterVehicle(this);
            return ped;
        }

        public Ped GetPedOnSeat(VehicleSeat seat) {
            return Game.Exists(Driver) ? Driver : null;
        }

        public bool isSeatFree(VehicleSeat seat) {
            return GetPedOnSeat(seat) == null;
        }

        public override string ToString() {
            return "vehicle " + Id + " (" + Name + ")";
        }
    }
}

// Stand-in for the game's script API (the GTA namespace); the game and its script hook are not here.
using System;

namespace GTA {
    /// <summary>
    /// A position in the stand-in world. Its ground is flat at height 0.
    /// </summary>
    public struct Vector3 {
        private static readonly Random Random = new Random();
        public readonly float X;
        public readonly float Y;
        public readonly float Z;

        public Vector3(float x, float y, float z) {
            X = x;
            Y = y;
            Z = z;
        }

        public static bool operator ==(Vector3 left, Vector3 right) {
            return left.X == right.X && left.Y == right.Y && left.Z == right.Z;
        }

        public static bool operator !=(Vector3 left, Vector3 right) {
            return !(left == right);
        }

        /// <summary>
        /// A point at the given distance on the map plane, in a random direction.
        /// </summary>
        public Vector3 Around(float distance) {
            double angle = Random.NextDouble() * 2 * Math.PI;
            return new Vector3(X + (float) (Math.Cos(angle) * distance), Y + (float) (Math.Sin(angle) * distance), Z);
        }

        public float DistanceTo(Vector3 other) {
            return (float) Math.Sqrt(Math.Pow(X - other.X, 2) + Math.Pow(Y - other.Y, 2) + Math.Pow(Z - other.Z, 2));
        }

        public float DistanceTo2D(Vector3 other) {
            return ToGround().DistanceTo(other.ToGround());
        }

        public override bool Equals(object obj) {
            return obj is Vector3 && this == (Vector3) obj;
        }

        public override int GetHashCode() {
            return X.GetHashCode() ^ Y.GetHashCode() ^ Z.GetHashCode();
        }

        public Vector3 ToGround() {
            return new Vector3(X, Y, 0);
        }

        public override string ToString() {
            return "(" + X + ", " + Y + ", " + Z + ")";
        }
    }
}

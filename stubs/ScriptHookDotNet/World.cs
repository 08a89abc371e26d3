// Stand-in for GTA IV and its .NET ScriptHook: a plain world of peds and vehicles on flat ground
// (Z = 0, a standing ped at Z = 1), the player, the keyboard and the camera.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

namespace GTA {
    public static class Game {
        public static readonly HashSet<Keys> Held = new HashSet<Keys>();
        public static readonly List<string> Texts = new List<string>();
        public static Player LocalPlayer;
        public static Camera CurrentCamera;
        public static Graphics LastFrame;

        static Game() { Reset(); }

        public static void Reset()
        {
            Held.Clear();
            Texts.Clear();
            World.Peds.Clear();
            World.Vehicles.Clear();
            LocalPlayer = new Player();
            World.Peds.Add(LocalPlayer.Character);
            CurrentCamera = new Camera();
            LastFrame = new Graphics();
        }

        public static void DisplayText(string text)
        {
            Texts.Add(text);
            // The game shows the text on screen, but this stub keeps it in Texts and prints it to
            // standard output, where the tests and the host read it.
            Console.WriteLine(text);
        }

        public static bool isKeyPressed(Keys key) => Held.Contains(key);
        public static bool isGameKeyPressed(GameKey key) => Held.Contains((Keys)key);
    }

    public static class World {
        public static readonly List<Ped> Peds = new List<Ped>();
        public static readonly List<Vehicle> Vehicles = new List<Vehicle>();

        public static Ped[] GetPeds(Vector3 position, float radius) => Peds.Where(p => (p.Position - position).Length() <= radius).ToArray();

        public static Ped AddPed(float x, float y, int health = 200)
        {
            Ped ped = new Ped { Position = new Vector3(x, y, 1), Health = health };
            Peds.Add(ped);
            return ped;
        }

        // A vehicle with a ped driving it.
        public static Ped AddCar(float x, float y)
        {
            Vehicle car = new Vehicle { Position = new Vector3(x, y, 1) };
            Vehicles.Add(car);
            Ped driver = AddPed(x, y);
            driver.CurrentVehicle = car;
            return driver;
        }

        internal static void Step(int ms)
        {
            foreach (Vehicle car in Vehicles) car.Step(ms);
            foreach (Ped ped in Peds) ped.Step(ms);
        }
    }

    public class Player {
        public readonly Ped Character = new Ped { Position = new Vector3(0, 0, 1) };
        public Model Model = new Model("PLAYER");
        public SkinTemplate Skin = new SkinTemplate();
        /// <summary>
        /// This is only a stored flag that nothing in this stub reads, whereas in the game it stops
        /// the player from tiring.
        /// </summary>
        public bool NeverGetsTired;
    }

    /// <summary>
    /// Nothing in this stub updates Rotation, so it stays Zero unless a caller sets it, unlike the
    /// game's camera, which turns with the view.
    /// </summary>
    public class Camera { public Vector3 Rotation; }
    public class SkinTemplate { }

    // A force adds to the velocity; one in the air falls, one on the ground slows.
    public abstract class Entity {
        Vector3 position;
        public Vector3 Velocity;
        public virtual Vector3 Position { get => position; set => position = value; }

        public void ApplyForce(Vector3 force) { Velocity += force; }

        internal virtual void Step(int ms)
        {
            float dt = ms / 1000f;
            position += Velocity * dt;
            if (position.Z > 1) {
                Velocity.Z -= 9.8f * dt;
                return;
            }
            position.Z = 1;
            Velocity = new Vector3(Velocity.X * (1 - 4 * dt), Velocity.Y * (1 - 4 * dt), Math.Max(Velocity.Z, 0));
        }
    }

    public class Vehicle : Entity { }

    public class Ped : Entity {
        int ragdollMs;
        public float Heading;
        public int Health = 200;
        public bool PreventRagdoll;
        public Vehicle CurrentVehicle;
        public readonly PedAnimation Animation = new PedAnimation();
        public PedAnimation Task => Animation;

        public override Vector3 Position { get => isInVehicle() ? CurrentVehicle.Position : base.Position; set => base.Position = value; }
        public Vector3 Direction => Native.Helper.RotationToDirection(new Vector3(0, 0, Heading));
        public float HeightAboveGround => Position.Z;
        public bool isRagdoll => ragdollMs > 0;
        public bool isInVehicle() => CurrentVehicle != null;

        /// <summary>
        /// The rotation argument is ignored here, so the ped gets no spin, unlike the game's
        /// version of this call.
        /// </summary>
        public void ApplyForce(Vector3 force, Vector3 rotation) { ApplyForce(force); }

        // Y ahead, X to the right.
        public void ApplyForceRelative(Vector3 force)
        {
            Vector3 ahead = Direction;
            ApplyForce(ahead * force.Y + new Vector3(ahead.Y, -ahead.X, 0) * force.X + Vector3.WorldUp * force.Z);
        }

        public void ForceRagdoll(int ms, bool unknown)
        {
            if (!PreventRagdoll) ragdollMs = ms;
        }

        internal override void Step(int ms)
        {
            base.Step(ms);
            ragdollMs = Math.Max(0, ragdollMs - ms);
        }
    }

    // A ped's Animation and Task: the animation it plays, "set/name", until another or a clear.
    public class PedAnimation {
        public string Playing;

        public void Play(AnimationSet set, string name, float speed, Native.AnimationFlags flags = 0) { Playing = set.Name + "/" + name; }
        public bool isPlaying(AnimationSet set, string name) => Playing == set.Name + "/" + name;
        public void ClearAllImmediately() { Playing = null; }
    }

    public struct AnimationSet {
        public readonly string Name;
        public AnimationSet(string name) { Name = name; }
    }

    public struct Model {
        public readonly string Name;
        public Model(string name) { Name = name; }
        public static explicit operator Model(string name) => new Model(name);
        public static bool operator ==(Model a, Model b) => string.Equals(a.Name, b.Name, StringComparison.OrdinalIgnoreCase);
        public static bool operator !=(Model a, Model b) => !(a == b);
        public override bool Equals(object o) => o is Model m && this == m;
        public override int GetHashCode() => Name.ToUpperInvariant().GetHashCode();
        public override string ToString() => Name;
    }

    // Each game key is held through its default key.
    public enum GameKey { MoveForward = Keys.W, MoveBackward = Keys.S, MoveLeft = Keys.A, MoveRight = Keys.D }
}

namespace GTA.Native {
    public enum AnimationFlags { Unknown01 = 1, Unknown05 = 16 }

    // Headings in degrees, 0 along +Y (north), turning left as they grow; rotations are (pitch, roll, heading).
    public static class Helper {
        const double Deg = 180 / Math.PI;

        public static float DirectionToHeading(Vector3 dir) => (float)(Math.Atan2(-dir.X, dir.Y) * Deg);

        public static Vector3 DirectionToRotation(Vector3 dir, float roll)
        {
            dir = Vector3.Normalize(dir);
            return new Vector3((float)(Math.Asin(dir.Z) * Deg), roll, DirectionToHeading(dir));
        }

        public static Vector3 RotationToDirection(Vector3 rot)
        {
            double pitch = rot.X / Deg, heading = rot.Z / Deg;
            return new Vector3((float)(-Math.Sin(heading) * Math.Cos(pitch)), (float)(Math.Cos(heading) * Math.Cos(pitch)), (float)Math.Sin(pitch));
        }
    }
}

// Stand-in for FiveM's CitizenFX client API (namespace CitizenFX.Core), written from what Client.cs calls.
// The game it answers from is held once, by handle, in Host: the one place through which the example
// and the tests put things into the game and read what was drawn.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Dynamic;
using System.Linq;
using System.Threading.Tasks;

namespace CitizenFX.Core
{
    public abstract class BaseScript
    {
        protected ExportDictionary Exports { get; } = new ExportDictionary();

        /// <summary>
        /// Waits real time, or yields once for zero, rather than the game's frames.
        /// </summary>
        public static async Task Delay(int msecs = 0)
        {
            if (msecs > 0)
            {
                await Task.Delay(msecs);
            }
            else
            {
                await Task.Yield();
            }
        }
    }

    public class ExportDictionary
    {
        public object this[string resourceName] => new ResourceExports(resourceName);

        class ResourceExports : DynamicObject
        {
            readonly string resourceName;

            public ResourceExports(string resourceName)
            {
                this.resourceName = resourceName;
            }

            public override bool TryInvokeMember(InvokeMemberBinder binder, object[] args, out object result)
            {
                if (!Host.Resources.TryGetValue(resourceName, out var exports) || !exports.TryGetValue(binder.Name, out Delegate export))
                {
                    throw new InvalidOperationException($"No such export {binder.Name} in resource {resourceName}.");
                }
                result = export.DynamicInvoke(args);
                return true;
            }
        }
    }

    public static class Debug
    {
        public static void WriteLine(string data) => Console.WriteLine(data);
    }

    public struct Vector3
    {
        public float X, Y, Z;

        public Vector3(float x, float y, float z)
        {
            X = x;
            Y = y;
            Z = z;
        }

        public static Vector3 Zero => new Vector3(0f, 0f, 0f);

        public static Vector3 operator +(Vector3 left, Vector3 right) => new Vector3(left.X + right.X, left.Y + right.Y, left.Z + right.Z);

        public static Vector3 operator *(Vector3 value, float scale) => new Vector3(value.X * scale, value.Y * scale, value.Z * scale);
    }

    public abstract class Entity
    {
        protected Entity(int handle)
        {
            Handle = handle;
        }

        public int Handle { get; }

        EntityData Data => Host.Entities[Handle];

        public Vector3 Position => Data.Position;

        public float Heading
        {
            get => Data.Heading;
            set => Data.Heading = (value % 360f + 360f) % 360f;
        }

        /// <summary>
        /// Pitch and roll are always 0 here, where the game reads them from the entity.
        /// </summary>
        public Vector3 Rotation => new Vector3(0f, 0f, Heading);

        public Vector3 Velocity => Data.Velocity;

        public bool IsVisible => Data.Visible;
    }

    public class Ped : Entity
    {
        public Ped(int handle) : base(handle)
        {
            Task = new Tasks(this);
        }

        public Tasks Task { get; }
    }

    public class Tasks
    {
        readonly Ped ped;

        internal Tasks(Ped ped)
        {
            this.ped = ped;
        }

        /// <summary>
        /// Sets the heading at once and ignores the timeout, where the game gives the ped a task
        /// that turns it over time.
        /// </summary>
        public void AchieveHeading(float heading, int timeout = 0) => ped.Heading = heading;
    }

    public class Vehicle : Entity
    {
        public Vehicle(int handle) : base(handle)
        {
        }

        public float Speed => Native.API.GetDistanceBetweenCoords(0f, 0f, 0f, Velocity.X, Velocity.Y, Velocity.Z, true);
    }

    public class Player
    {
        public Player(int handle)
        {
            Handle = handle;
        }

        public int Handle { get; }

        public Ped Character => new Ped(Host.Players[Handle]);
    }

    public class PlayerList : IEnumerable<Player>
    {
        public IEnumerator<Player> GetEnumerator() => Host.Players.Keys.Select(handle => new Player(handle)).GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public static class Game
    {
        public static Ped PlayerPed => new Ped(Native.API.PlayerPedId());
    }

    // What the game knows of one entity.
    public class EntityData
    {
        public string Pool = "CObject"; // CPed, CVehicle or CObject
        public uint Model;
        public Vector3 Position, Velocity;
        public float Heading;
        public bool Visible = true, InVehicle, Dead;
        public int PedType = 4; // 28: animal
        public Dictionary<uint, int> TaskEnds = new Dictionary<uint, int>(); // script task hash: game time at which it ends
    }

    // What the renderer was asked to draw: "notification", "text" (Points[0] is its place on the screen), "poly" or "line".
    public class Drawing
    {
        public string Kind, Text;
        public Vector3[] Points;
        public int[] Colour;
    }

    public static class Host
    {
        public static Dictionary<int, EntityData> Entities;
        public static Dictionary<int, int> Players; // player handle: its ped's handle
        public static int LocalPlayer;
        public static HashSet<uint> HeldModels, LoadedModels;
        public static HashSet<string> HeldAnims, LoadedAnims;
        public static Dictionary<uint, int> VehicleClasses;
        public static Dictionary<uint, Vector3[]> ModelBoxes; // model hash: { minimum, maximum }
        public static Dictionary<string, Dictionary<string, Delegate>> Resources; // running resource: its exports
        public static Vector3 CamPosition, CamRotation;
        public static List<Drawing> Drawn;
        public static int PendingPolls; // shape test polls still to answer pending
        internal static string Text;
        static int lastHandle;

        static Host()
        {
            Reset();
        }

        public static void Reset()
        {
            Entities = new Dictionary<int, EntityData>();
            Players = new Dictionary<int, int>();
            LocalPlayer = 0;
            HeldModels = new HashSet<uint>();
            LoadedModels = new HashSet<uint>();
            HeldAnims = new HashSet<string>();
            LoadedAnims = new HashSet<string>();
            VehicleClasses = new Dictionary<uint, int>();
            ModelBoxes = new Dictionary<uint, Vector3[]>();
            Resources = new Dictionary<string, Dictionary<string, Delegate>>();
            CamPosition = CamRotation = Vector3.Zero;
            Drawn = new List<Drawing>();
            PendingPolls = 0;
            Text = "";
        }

        public static int Add(EntityData entity)
        {
            Entities[++lastHandle] = entity;
            return lastHandle;
        }

        internal static void Draw(string kind, string text, Vector3[] points, params int[] colour)
        {
            Drawn.Add(new Drawing { Kind = kind, Text = text, Points = points, Colour = colour });
        }
    }
}

using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using CitizenFX.Core;
using TelleRen.Utilities;
using Xunit;
using C = CitizenFX.Core.Native.API;

// The stand-in's game is one for the whole process.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace TelleRen.Utilities.Tests
{
    public class ClientTests
    {
        readonly Client.CommonFunctions functions = new Client.CommonFunctions();
        /// <summary>
        /// Handle of player 0's ped, at the origin with heading 0, which faces +y in the stub's
        /// frame.
        /// </summary>
        readonly int me;

        public ClientTests()
        {
            Host.Reset();
            me = Put("CPed", "mp_m_freemode_01", 0f, 0f);
            Host.Players[0] = me;
        }

        static uint Hash(string model) => (uint)C.GetHashKey(model);

        static int Put(string pool, string model, float x, float y, float z = 0f, float heading = 0f)
        {
            return Host.Add(new EntityData { Pool = pool, Model = Hash(model), Position = new Vector3(x, y, z), Heading = heading });
        }

        /// <summary>
        /// Each options object is recorded as text, so assertions see the anonymous object's
        /// ToString form.
        /// </summary>
        static Dictionary<string, Delegate> Exports(List<string> received)
        {
            return new Dictionary<string, Delegate> { ["bdNotify"] = (Action<object>)(options => received.Add(options.ToString())) };
        }

        static void Near(float x, float y, float z, Vector3 actual)
        {
            Assert.Equal(x, actual.X, 3);
            Assert.Equal(y, actual.Y, 3);
            Assert.Equal(z, actual.Z, 3);
        }

        [Fact]
        public async Task NotifyGoesToTelleRenNotifyThenPNotifyThenTheGame()
        {
            var telleRen = new List<string>();
            var pNotify = new List<string>();
            Host.Resources["TelleRen-Notify"] = Exports(telleRen);
            Host.Resources["pNotify"] = Exports(pNotify);
            await functions.Notify("Saved", "success", 20);
            // With both resources running, only TelleRen-Notify receives the message, with the
            // given timeout and queue set.
            Assert.Equal("{ message = Saved, type = success, timeOut = 20, queue = True }", telleRen.Single());

            Host.Resources.Remove("TelleRen-Notify");
            new Client().NotifyFunc("Denied", "error");
            // With it gone, NotifyFunc falls to pNotify, sending a timeout of 5000 and no queue.
            Assert.Equal("{ message = Denied, type = error, timeOut = 5000 }", pNotify.Single());

            Host.Resources.Clear();
            await functions.Notify("Hello", "info");
            // With no resource left, the text reaches the game's own notification.
            Assert.Equal("Hello", Host.Drawn.Single(d => d.Kind == "notification").Text);
        }

        [Fact]
        public async Task LoadModelAndLoadAnimLoadWhatTheGameHolds()
        {
            Host.HeldModels.UnionWith(new[] { Hash("adder"), Hash("police") });
            Host.HeldAnims.Add("mp_arresting");
            // GetHashKey lower-cases first, so "ADDER" hashes as "adder".
            await functions.LoadModel("ADDER");
            await functions.LoadModel((int)Hash("police"));
            await functions.LoadAnim("mp_arresting");
            Assert.True(C.HasModelLoaded(Hash("adder")));
            Assert.True(C.HasModelLoaded(Hash("police")));
            Assert.True(C.HasAnimDictLoaded("mp_arresting"));
        }

        [Fact]
        public async Task LoadModelTimesOutOnAModelTheGameDoesNotHold()
        {
            TextWriter console = Console.Out;
            var output = new StringWriter();
            Console.SetOut(output);
            Stopwatch watch = Stopwatch.StartNew();
            try
            {
                await functions.LoadModel("nosuchmodel");
            }
            finally
            {
                Console.SetOut(console);
            }
            // The model is never held, so RequestModel never loads it, and the call must give up
            // after 3 to 8 seconds.
            Assert.InRange(watch.ElapsedMilliseconds, 3000, 8000);
            Assert.False(C.HasModelLoaded(Hash("nosuchmodel")));
            Assert.Contains("Model load timed out: nosuchmodel", output.ToString());
        }

        [Fact]
        public async Task ClonePedStandsACopyAtThePosition()
        {
            int source = Put("CPed", "a_m_y_hipster_01", 5f, 5f);
            // The clone gets a new handle in the CPed pool, the source's model and the given
            // position.
            int clone = await functions.ClonePed(source, new Vector3(1f, 2f, 3f));
            Assert.Contains(clone, C.GetGamePool("CPed"));
            Assert.NotEqual(source, clone);
            Assert.Equal(Hash("a_m_y_hipster_01"), C.GetEntityModel(clone));
            Near(1f, 2f, 3f, C.GetEntityCoords(clone, false));
        }

        [Fact]
        public void EntityFaceEntityTurnsThePed()
        {
            int other = Put("CPed", "a_m_y_hipster_01", 10f, 0f);
            // From the origin to (10, 0) the stub gives atan2(-10, 0) = -90 degrees, plus 360 =
            // 270; the inverted call gives 90.
            functions.EntityFaceEntity(me, other);
            Assert.Equal(270f, C.GetEntityHeading(me), 3);
            functions.EntityFaceEntity(me, other, true);
            Assert.Equal(90f, C.GetEntityHeading(me), 3);
            // From (10, 0) back to the origin: atan2(10, 0) = 90, and 270 inverted.
            functions.EntityFaceEntity(new Ped(other), new Ped(me));
            Assert.Equal(90f, C.GetEntityHeading(other), 3);
            functions.EntityFaceEntity(new Ped(other), new Ped(me), true);
            Assert.Equal(270f, C.GetEntityHeading(other), 3);
            functions.EntityFaceEntity(new Ped(me), new Ped(other), 30f);
            Assert.Equal(30f, C.GetEntityHeading(other), 3);
            functions.EntityFaceEntity(new Ped(me), new Ped(other), 300f);
            Assert.Equal(120f, C.GetEntityHeading(other), 3);
        }

        [Fact]
        public async Task WaitForScriptTaskTellsWhetherTheTaskEndedInTime()
        {
            // The stub reports the task running (1) until this end time and finished (7) after, so
            // it ends 200 ms into a 2000 ms wait and the 300 ms wait below runs out first.
            Host.Entities[me].TaskEnds[42u] = C.GetGameTimer() + 200;
            Assert.True(await functions.WaitForScriptTask(new Player(0), 42u, 2000));
            Host.Entities[me].TaskEnds[42u] = C.GetGameTimer() + 5000;
            Assert.False(await functions.WaitForScriptTask(new Player(0), 42u, 300));
        }

        [Fact]
        public void GetRandomIntInRangeIncludesBothBounds()
        {
            // The stub native uses Random.Next, which excludes its upper bound, so 3 turning up
            // shows the function's result reaches it.
            List<int> results = Enumerable.Range(0, 300).Select(_ => functions.GetRandomIntInRange(1, 3)).ToList();
            Assert.All(results, result => Assert.InRange(result, 1, 3));
            Assert.Contains(1, results);
            Assert.Contains(3, results);
        }

        [Fact]
        public void GetClosestObjectAndVehicleFindTheNearestWithinTheRadius()
        {
            Put("CObject", "prop_bench_01a", 5f, 0f);
            int bench = Put("CObject", "prop_bench_01a", 0f, 3f);
            // The bench 3 m away beats the one at 5 m; a 2 m radius holds neither, giving -1.
            Assert.Equal(bench, functions.GetClosestObject());
            Assert.Equal(-1, functions.GetClosestObject(2f));

            int adder = Put("CVehicle", "adder", 2f, 0f);
            int police = Put("CVehicle", "police", 0f, -4f);
            Put("CVehicle", "police", 12f, 0f);
            Host.VehicleClasses[Hash("adder")] = 7;
            Host.VehicleClasses[Hash("police")] = 18;
            // Vehicles lie 2, 4 and 12 m away; excluding class 7 drops the adder, leaving the
            // police car at 4, and 1 m holds none.
            Assert.Equal(adder, functions.GetClosestVehicle());
            Assert.Equal(police, functions.GetClosestVehicle(10f, new[] { "7" }));
            Assert.Equal(-1, functions.GetClosestVehicle(1f));
            // Both police cars are class 18; the one at 4 m is nearer.
            Assert.Equal(police, functions.GetClosestVehicleByClass("18"));
            Assert.Equal(-1, functions.GetClosestVehicleByClass("2"));
        }

        [Fact]
        public void GetClosestPedLeavesOutWhatEachFormExcludes()
        {
            // Along +x from the local ped: a player at 1, an animal (ped type 28) at 1.5, a ped in
            // a vehicle at 2, a dead ped at 2.5, a walker at 3 and a cop at 6.
            Host.Players[1] = Put("CPed", "a_m_y_hipster_01", 1f, 0f);
            Host.Entities[Put("CPed", "a_c_deer", 1.5f, 0f)].PedType = 28;
            int driver = Put("CPed", "a_m_y_hipster_01", 2f, 0f);
            Host.Entities[driver].InVehicle = true;
            Host.Entities[Put("CPed", "a_m_y_hipster_01", 2.5f, 0f)].Dead = true;
            int walker = Put("CPed", "a_m_y_hipster_01", 3f, 0f);
            int far = Put("CPed", "s_m_y_cop_01", 6f, 0f);

            Assert.Equal(driver, functions.GetClosestPed());
            Assert.Equal(-1, functions.GetClosestPed(1f));
            // With 0 and 10 the walker comes back ahead of the nearer driver and dead ped; with 4
            // and 10 the cop; with 7 and 10 none.
            Assert.Equal(walker, functions.GetClosestPed(0f, 10f));
            Assert.Equal(far, functions.GetClosestPed(4f, 10f));
            Assert.Equal(-1, functions.GetClosestPed(7f, 10f));
            Assert.Equal(driver, functions.GetClosestPed(0f, Vector3.Zero, Hash("a_m_y_hipster_01")));
            // From (3, 0) the walker is 0 away, the dead ped 0.5 and the driver 1.
            Assert.Equal(driver, functions.GetClosestPed(0.5f, new Vector3(3f, 0f, 0f), Hash("a_m_y_hipster_01")));
            Assert.Equal(far, functions.GetClosestPed(0f, Vector3.Zero, Hash("s_m_y_cop_01")));
            Assert.Equal(-1, functions.GetClosestPed(0f, Vector3.Zero, Hash("s_m_y_cop_01"), 5f));
        }

        [Fact]
        public void GetClosestPlayerLeavesOutTheLocalPlayer()
        {
            Assert.Equal(Tuple.Create<Player, double>(null, -1), functions.GetClosestPlayer(new PlayerList()));
            Host.Players[1] = Put("CPed", "a_m_y_hipster_01", 6f, 8f);
            Host.Players[2] = Put("CPed", "a_m_y_hipster_01", 3.5f, 0f);
            Tuple<Player, double> closest = functions.GetClosestPlayer(new PlayerList());
            Assert.Equal(2, closest.Item1.Handle);
            // The players are 10 m and 3.5 m away; the nearer comes back with a distance of 3.
            Assert.Equal(3d, closest.Item2);
        }

        [Fact]
        public void DistancesBetweenEntitiesAndPoints()
        {
            int a = Put("CVehicle", "adder", 1f, 1f, 1f), b = Put("CVehicle", "adder", 4f, 5f, 13f);
            // The difference (3, 4, 12) gives sqrt(9 + 16 + 144) = 13, and sqrt(9 + 16) = 5
            // without z.
            Assert.Equal(13f, functions.GetDistanceBetweenEntities(a, b), 3);
            Assert.Equal(13f, functions.GetDistanceBetweenEntities(new Vehicle(a), new Vehicle(b)), 3);
            Assert.Equal(13f, functions.GetDistanceBetweenPoints(new Vector3(1f, 1f, 1f), new Vector3(4f, 5f, 13f)), 3);
            Assert.Equal(5f, functions.GetDistanceBetweenPoints(new Vector3(1f, 1f, 1f), new Vector3(4f, 5f, 13f), false), 3);
        }

        [Fact]
        public async Task RayCastsHitTheEntityAheadOnly()
        {
            Host.ModelBoxes[Hash("prop_wall")] = new[] { new Vector3(-1f, -1f, -1f), new Vector3(1f, 1f, 1f) };
            // The local ped gets a box too, so a hit on the caster would show; the wall ahead
            // spans y 5 to 7.
            Host.ModelBoxes[Hash("mp_m_freemode_01")] = Host.ModelBoxes[Hash("prop_wall")];
            int ahead = Put("CObject", "prop_wall", 0f, 6f);
            Put("CObject", "prop_wall", 0f, -3f);
            Assert.Equal(ahead, functions.GetEntityInFrontOfYou(10f));
            Assert.Equal(0, functions.GetEntityInFrontOfYou(4f));

            // The camera, with zero rotation, looks along +y from y 2, so its ray meets the wall's
            // near face at y 5, at height 0.5.
            Host.CamPosition = new Vector3(0f, 2f, 0.5f);
            Client.Objects.RayCastObj cast = functions.RayCastGameplayCamera(20f);
            Assert.True(cast.hit);
            Assert.Equal(ahead, cast.entity);
            Near(0f, 5f, 0.5f, cast.hitPosition);
            Near(0f, 5f, 0.5f, await functions.RaycastFromCamera(-1));
            // The next poll answers pending, so the result must come from polling again.
            Host.PendingPolls = 1;
            Near(0f, 5f, 0.5f, await functions.RaycastFromCamera(-1));

            // Heading 90 turns forward to -x, missing every box, so the miss gives entity 0 and
            // the zero vector.
            Host.CamRotation = new Vector3(0f, 0f, 90f);
            cast = functions.RayCastGameplayCamera(20f);
            Assert.False(cast.hit);
            Assert.Equal(0, cast.entity);
            Near(0f, 0f, 0f, await functions.RaycastFromCamera(-1));
        }

        [Fact]
        public void GetCameraNormalIsTheCameraForwardDirection()
        {
            Host.CamRotation = new Vector3(30f, 0f, 90f);
            // The stub's Camera gives forward (-sin h cos p, cos h cos p, sin p), here (-cos 30,
            // 0, 0.5).
            Near(-(float)Math.Cos(Math.PI / 6), 0f, 0.5f, functions.GetCameraNormal());
        }

        [Fact]
        public void GetAngleGivesDriftAngleAndSpeed()
        {
            int car = Put("CVehicle", "adder", 0f, 0f);
            // Speed is sqrt(75 + 25) = 10, carried as the value; the angle key is expected as 30.
            Host.Entities[car].Velocity = new Vector3(10f * (float)Math.Sin(Math.PI / 3), 5f, 0f);
            KeyValuePair<float, float> drift = functions.GetAngle(new Vehicle(car)).Single();
            Assert.Equal(30f, drift.Key, 2);
            Assert.Equal(10f, drift.Value, 3);
            // A velocity of about 0.71 m/s and one straight along heading 0 both give null.
            Host.Entities[car].Velocity = new Vector3(0.5f, 0.5f, 0f);
            Assert.Null(functions.GetAngle(new Vehicle(car)));
            Host.Entities[car].Velocity = new Vector3(0f, 10f, 0f);
            Assert.Null(functions.GetAngle(new Vehicle(car)));
        }

        [Fact]
        public void FwvFollowsTheHeading()
        {
            Client.CommonFunctions.ForwardVelocity velocity = functions.Fwv(Put("CVehicle", "adder", 0f, 0f, 0f, 90f));
            // At heading 90 an entity faces -x in the stub's frame.
            Assert.Equal(-2f, velocity.x, 3);
            Assert.Equal(0f, velocity.y, 3);
        }

        [Fact]
        public void DrawText3DDrawsAtThePointOnTheScreen()
        {
            // The point is 10 ahead of the camera and 2 to its right, so x = 0.5 + 0.5 × 2 / 10 =
            // 0.6.
            functions.DrawText3D(new Vector3(2f, 10f, 1f), "Shop", 0.1f);
            Drawing text = Host.Drawn.Single();
            Assert.Equal("Shop", text.Text);
            Near(0.6f, 0.55f, 0f, text.Points[0]);
            // A point behind the camera is off screen, so nothing is drawn.
            functions.DrawText3D(new Vector3(0f, -10f, 0f), "Behind");
            Assert.Single(Host.Drawn);
        }

        [Fact]
        public void DrawEntityBoundingBoxDrawsFacesAndEdgesAtTheCorners()
        {
            Host.ModelBoxes[Hash("prop_crate")] = new[] { new Vector3(-1f, -2f, 0f), new Vector3(1f, 2f, 3f) };
            functions.DrawEntityBoundingBox(new Vehicle(Put("CObject", "prop_crate", 10f, 0f, 0f, 90f)), 255, 0, 0, 200);
            List<Drawing> faces = Host.Drawn.Where(d => d.Kind == "poly").ToList();
            List<Drawing> edges = Host.Drawn.Where(d => d.Kind == "line").ToList();
            Assert.Equal(12, faces.Count);
            Assert.Equal(12, edges.Count);
            // Faces take the given colour with alpha 50 instead of 200; edges are opaque white.
            Assert.All(faces, face => Assert.Equal(new[] { 255, 0, 0, 50 }, face.Colour));
            Assert.All(edges, edge => Assert.Equal(new[] { 255, 255, 255, 255 }, edge.Colour));
            // Turned by 90 degrees: the box's x runs along world y and its y along world -x.
            var corners = new HashSet<string>(from x in new[] { 7.999f, 12.001f } from y in new[] { -1.001f, 1.001f } from z in new[] { -0.001f, 3.001f } select $"{x:F3} {y:F3} {z:F3}");
            IEnumerable<Vector3> points = Host.Drawn.SelectMany(d => d.Points);
            Assert.True(corners.SetEquals(points.Select(p => $"{p.X:F3} {p.Y:F3} {p.Z:F3}")));
            // Every edge changes exactly one coordinate, running along a box axis, which at
            // heading 90 is also a world axis.
            Assert.All(edges, edge => Assert.Equal(1, new[] { edge.Points[0].X != edge.Points[1].X, edge.Points[0].Y != edge.Points[1].Y, edge.Points[0].Z != edge.Points[1].Z }.Count(changed => changed)));
        }
    }
}

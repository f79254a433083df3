// Stand-in for FiveM's CitizenFX client API (the natives of CitizenFX.Core.Native.API), written from what Client.cs calls.
// Each native answers from the game held in Host; the renderer's natives record what they draw in Host.Drawn.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

namespace CitizenFX.Core.Native
{
    public static class API
    {
        static readonly Stopwatch clock = Stopwatch.StartNew();
        static readonly Random random = new Random();
        static readonly Dictionary<int, Tuple<bool, Vector3, int>> shapeTests = new Dictionary<int, Tuple<bool, Vector3, int>>();
        static int lastShapeTest;

        static EntityData E(int entity) => Host.Entities[entity];

        /// <summary>
        /// Only started or missing come back here; FiveM also reports other states, such as stopped
        /// and starting.
        /// </summary>
        public static string GetResourceState(string resourceName) => Host.Resources.ContainsKey(resourceName) ? "started" : "missing";

        /// <summary>
        /// The entry name is ignored; the text is only what AddTextComponentString appends after
        /// this call.
        /// </summary>
        public static void SetNotificationTextEntry(string text) => Host.Text = "";

        public static void AddTextComponentString(string text) => Host.Text += text;

        /// <summary>
        /// Returns the number of drawings so far rather than a notification handle from the game,
        /// and blink and showInBrief are ignored.
        /// </summary>
        public static int DrawNotification(bool blink, bool showInBrief)
        {
            Host.Draw("notification", Host.Text, null);
            return Host.Drawn.Count;
        }

        public static int GetGameTimer() => (int)clock.ElapsedMilliseconds;

        public static void RequestAnimDict(string animDict)
        {
            if (Host.HeldAnims.Contains(animDict))
            {
                Host.LoadedAnims.Add(animDict);
            }
        }

        public static bool HasAnimDictLoaded(string animDict) => Host.LoadedAnims.Contains(animDict);

        /// <summary>
        /// A held model loads at once, inside this call, where the game loads asynchronously and
        /// HasModelLoaded can stay false for some frames.
        /// </summary>
        public static void RequestModel(uint model)
        {
            if (Host.HeldModels.Contains(model))
            {
                Host.LoadedModels.Add(model);
            }
        }

        public static bool HasModelLoaded(uint model) => Host.LoadedModels.Contains(model);

        // Jenkins one-at-a-time of the lower-cased name.
        public static int GetHashKey(string name)
        {
            uint hash = 0;
            foreach (char c in name.ToLowerInvariant())
            {
                hash += c;
                hash += hash << 10;
                hash ^= hash >> 6;
            }
            hash += hash << 3;
            hash ^= hash >> 11;
            hash += hash << 15;
            return (int)hash;
        }

        public static int[] GetGamePool(string poolName) => Host.Entities.Where(e => e.Value.Pool == poolName).Select(e => e.Key).ToArray();

        public static Vector3 GetEntityCoords(int entity, bool alive) => E(entity).Position;

        public static float GetEntityHeading(int entity) => E(entity).Heading;

        public static uint GetEntityModel(int entity) => E(entity).Model;

        // Offset x right, y forward, z up, turned with the entity's heading.
        public static Vector3 GetOffsetFromEntityInWorldCoords(int entity, float offsetX, float offsetY, float offsetZ)
        {
            EntityData e = E(entity);
            double h = e.Heading * Math.PI / 180;
            return new Vector3(e.Position.X + (float)(offsetX * Math.Cos(h) - offsetY * Math.Sin(h)), e.Position.Y + (float)(offsetX * Math.Sin(h) + offsetY * Math.Cos(h)), e.Position.Z + offsetZ);
        }

        public static void GetModelDimensions(uint modelHash, ref Vector3 minimum, ref Vector3 maximum)
        {
            if (Host.ModelBoxes.TryGetValue(modelHash, out Vector3[] box))
            {
                minimum = box[0];
                maximum = box[1];
            }
        }

        public static int GetVehicleClassFromName(uint modelHash) => Host.VehicleClasses.TryGetValue(modelHash, out int vehicleClass) ? vehicleClass : 0;

        /// <summary>
        /// The network and script-host flags are ignored, and the ped is made whether or not its
        /// model has loaded, where the game needs the model loaded first.
        /// </summary>
        public static int CreatePed(int pedType, uint modelHash, float x, float y, float z, float heading, bool isNetwork, bool bScriptHostPed)
        {
            return Host.Add(new EntityData { Pool = "CPed", Model = modelHash, Position = new Vector3(x, y, z), Heading = heading, PedType = pedType });
        }

        public static void ClonePedToTarget(int ped, int targetPed) => E(targetPed).Model = E(ped).Model;

        public static int PlayerPedId() => Host.Players[Host.LocalPlayer];

        public static bool NetworkIsPlayerActive(int player) => Host.Players.ContainsKey(player);

        public static bool IsPedAPlayer(int ped) => Host.Players.ContainsValue(ped);

        public static int GetPedType(int ped) => E(ped).PedType;

        public static bool IsPedInAnyVehicle(int ped, bool atGetIn) => E(ped).InVehicle;

        public static bool IsPedDeadOrDying(int ped, bool p1) => E(ped).Dead;

        public static bool IsPedModel(int ped, uint modelHash) => E(ped).Model == modelHash;

        public static int GetScriptTaskStatus(int ped, uint taskHash) => E(ped).TaskEnds.TryGetValue(taskHash, out int end) && GetGameTimer() < end ? 1 : 7;

        public static int GetRandomIntInRange(int startRange, int endRange) => random.Next(startRange, endRange);

        public static float GetDistanceBetweenCoords(float x1, float y1, float z1, float x2, float y2, float z2, bool useZ)
        {
            float dz = useZ ? z2 - z1 : 0f;
            return (float)Math.Sqrt((x2 - x1) * (x2 - x1) + (y2 - y1) * (y2 - y1) + dz * dz);
        }

        public static float GetHeadingFromVector_2d(float dx, float dy) => (float)((Math.Atan2(-dx, dy) * 180 / Math.PI + 360) % 360);

        public static Vector3 GetGameplayCamCoord() => Host.CamPosition;

        public static Vector3 GetGameplayCamRot(int rotationOrder) => Host.CamRotation;

        // Only the screen's centre is asked for: the camera's place and its forward direction.
        public static bool GetWorldCoordFromScreenCoord(float screenX, float screenY, ref Vector3 worldVector, ref Vector3 normalVector)
        {
            worldVector = Host.CamPosition;
            normalVector = Camera()[0];
            return true;
        }

        // A 90-degree view each way: the edges of the screen lie as far aside as the point lies ahead.
        public static bool World3dToScreen2d(float worldX, float worldY, float worldZ, ref float screenX, ref float screenY)
        {
            Vector3[] axes = Camera();
            float[] at = { worldX - Host.CamPosition.X, worldY - Host.CamPosition.Y, worldZ - Host.CamPosition.Z };
            float ahead = Dot(at, axes[0]), x = 0.5f + 0.5f * Dot(at, axes[1]) / ahead, y = 0.5f - 0.5f * Dot(at, axes[2]) / ahead;
            if (ahead <= 0f || x < 0f || x > 1f || y < 0f || y > 1f)
            {
                return false;
            }
            screenX = x;
            screenY = y;
            return true;
        }

        public static int CastRayPointToPoint(float x1, float y1, float z1, float x2, float y2, float z2, int flags, int ignoreEntity, int p8)
        {
            return StartShapeTestLosProbe(x1, y1, z1, x2, y2, z2, flags, ignoreEntity, p8);
        }

        public static int StartShapeTestRay(float x1, float y1, float z1, float x2, float y2, float z2, int flags, int entity, int p8)
        {
            return StartShapeTestLosProbe(x1, y1, z1, x2, y2, z2, flags, entity, p8);
        }

        // The segment against each entity's model box, in the entity's own frame; the nearest entry wins.
        public static int StartShapeTestLosProbe(float x1, float y1, float z1, float x2, float y2, float z2, int flags, int entity, int p8)
        {
            Tuple<bool, Vector3, int> nearest = Tuple.Create(false, Vector3.Zero, 0);
            float nearestAt = 2f;
            // flags and p8 are ignored, so any entity with a model box can be hit and map geometry
            // never is, whereas the game filters what a shape test hits by its flags.
            foreach (KeyValuePair<int, EntityData> pair in Host.Entities)
            {
                if (pair.Key == entity || !Host.ModelBoxes.TryGetValue(pair.Value.Model, out Vector3[] box))
                {
                    continue;
                }
                float[] from = Local(pair.Value, x1, y1, z1), to = Local(pair.Value, x2, y2, z2);
                float[] minimum = { box[0].X, box[0].Y, box[0].Z }, maximum = { box[1].X, box[1].Y, box[1].Z };
                float enter = 0f, leave = 1f;
                for (int i = 0; i < 3; i++)
                {
                    float d = to[i] - from[i];
                    if (d == 0f)
                    {
                        leave = from[i] < minimum[i] || from[i] > maximum[i] ? -1f : leave;
                        continue;
                    }
                    float t1 = (minimum[i] - from[i]) / d, t2 = (maximum[i] - from[i]) / d;
                    enter = Math.Max(enter, Math.Min(t1, t2));
                    leave = Math.Min(leave, Math.Max(t1, t2));
                }
                if (enter <= leave && enter < nearestAt)
                {
                    nearestAt = enter;
                    nearest = Tuple.Create(true, new Vector3(x1 + (x2 - x1) * enter, y1 + (y2 - y1) * enter, z1 + (z2 - z1) * enter), pair.Key);
                }
            }
            shapeTests[++lastShapeTest] = nearest;
            return lastShapeTest;
        }

        public static int GetRaycastResult(int rayHandle, ref bool hit, ref Vector3 endCoords, ref Vector3 surfaceNormal, ref int entityHit)
        {
            return GetShapeTestResult(rayHandle, ref hit, ref endCoords, ref surfaceNormal, ref entityHit);
        }

        // 1 (pending) while Host.PendingPolls counts down; then 2 with the outputs; 0, outputs left as they were, after that.
        public static int GetShapeTestResult(int shapeTestHandle, ref bool hit, ref Vector3 endCoords, ref Vector3 surfaceNormal, ref int entityHit)
        {
            if (!shapeTests.TryGetValue(shapeTestHandle, out Tuple<bool, Vector3, int> result))
            {
                return 0;
            }
            if (Host.PendingPolls > 0)
            {
                Host.PendingPolls--;
                return 1;
            }
            shapeTests.Remove(shapeTestHandle);
            // surfaceNormal is never written here, unlike the game, which fills it on a hit.
            hit = result.Item1;
            endCoords = result.Item2;
            entityHit = result.Item3;
            return 2;
        }

        /// <summary>
        /// These styling natives have empty bodies, so no scale, font or colour reaches Host.Drawn.
        /// </summary>
        public static void SetTextScale(float scale, float size) { }

        public static void SetTextFont(int fontType) { }

        public static void SetTextProportional(bool p0) { }

        public static void SetTextColour(int red, int green, int blue, int alpha) { }

        public static void SetTextDropshadow(int distance, int r, int g, int b, int a) { }

        public static void SetTextEdge(int p0, int r, int g, int b, int a) { }

        public static void SetTextDropShadow() { }

        public static void SetTextOutline() { }

        public static void SetTextEntry(string text) => Host.Text = "";

        public static void SetTextCentre(bool align) { }

        public static void DrawText(float x, float y) => Host.Draw("text", Host.Text, new[] { new Vector3(x, y, 0f) });

        public static void DrawPoly(float x1, float y1, float z1, float x2, float y2, float z2, float x3, float y3, float z3, int red, int green, int blue, int alpha)
        {
            Host.Draw("poly", null, new[] { new Vector3(x1, y1, z1), new Vector3(x2, y2, z2), new Vector3(x3, y3, z3) }, red, green, blue, alpha);
        }

        public static void DrawLine(float x1, float y1, float z1, float x2, float y2, float z2, int red, int green, int blue, int alpha)
        {
            Host.Draw("line", null, new[] { new Vector3(x1, y1, z1), new Vector3(x2, y2, z2) }, red, green, blue, alpha);
        }

        // The camera's forward, right and up directions, from its rotation (X pitch, Z heading).
        static Vector3[] Camera()
        {
            double pitch = Host.CamRotation.X * Math.PI / 180, heading = Host.CamRotation.Z * Math.PI / 180;
            float sx = (float)Math.Sin(pitch), cx = (float)Math.Cos(pitch), sz = (float)Math.Sin(heading), cz = (float)Math.Cos(heading);
            return new[] { new Vector3(-sz * cx, cz * cx, sx), new Vector3(cz, sz, 0f), new Vector3(sz * sx, -cz * sx, cx) };
        }

        static float Dot(float[] a, Vector3 b) => a[0] * b.X + a[1] * b.Y + a[2] * b.Z;

        // A world point in the entity's frame: x right, y forward, z up.
        static float[] Local(EntityData e, float x, float y, float z)
        {
            double h = e.Heading * Math.PI / 180;
            float dx = x - e.Position.X, dy = y - e.Position.Y;
            return new[] { (float)(dx * Math.Cos(h) + dy * Math.Sin(h)), (float)(-dx * Math.Sin(h) + dy * Math.Cos(h)), z - e.Position.Z };
        }
    }
}

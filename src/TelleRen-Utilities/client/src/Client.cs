/*
 * Client-side helpers for a CitizenFX game script: they route notifications, load animation
 * dictionaries and models with timeouts, find the nearest object, vehicle, ped or player, turn
 * peds, cast rays, do heading and direction math, and draw 3D text and entity bounding boxes. Most
 * work sits in the nested CommonFunctions class, which calls game natives through the alias C. Its
 * Notify methods create a Client to reach NotifyFunc. The loaders, waiters and camera raycast poll
 * by awaiting Delay, so callers must await them from async code. Box drawing runs
 * GetEntityBoundingBox, then DrawBoundingBox, which builds triangle and edge lists and draws each
 * one.
 */
using CitizenFX.Core;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using C = CitizenFX.Core.Native.API;

namespace TelleRen.Utilities
{
    /// <summary>
    /// Script entry type; it adds only NotifyFunc and holds the helper classes, and is the instance
    /// that Exports is read from.
    /// </summary>
    public class Client : BaseScript
    {
        public Client()
        {
            
        }

        /// <summary>
        /// Shows a message through the first available route: the TelleRen-Notify export if that
        /// resource is started, else the pNotify export, else the native feed. Both exports get an
        /// anonymous object whose property names come from the parameters (message, type, timeOut);
        /// only the first route adds queue = true. With the default, a call shows the message for
        /// 5000 ms on either export.
        /// </summary>
        public void NotifyFunc(string message, string type, int timeOut = 5000)
        {
            // A resource counts only when its state is exactly "started", so a resource that is
            // stopped or still starting falls through to the next branch.
            if(C.GetResourceState("TelleRen-Notify") == "started")
            {
                (Exports["TelleRen-Notify"] as dynamic).bdNotify(new { message, type, timeOut, queue = true });
            } else if(C.GetResourceState("pNotify") == "started")
            {
                (Exports["pNotify"] as dynamic).bdNotify(new { message, type, timeOut });
            } else
            {
                // The native fallback uses only message; type and timeOut are dropped. The entry,
                // text component and draw calls must come in this order.
                C.SetNotificationTextEntry("STRING");
                C.AddTextComponentString(message);
                C.DrawNotification(true, false);
            }

        }

        /// <summary>
        /// Container for small data types returned by the helpers; its constructor does nothing.
        /// </summary>
        public class Objects
        {
            public Objects()
            {

            }

            /// <summary>
            /// Result of RayCastGameplayCamera: whether the ray hit, where it ended and the entity
            /// handle the shape test reported.
            /// </summary>
            public class RayCastObj
            {
                public bool hit { get; set; }
                public Vector3 hitPosition { get; set; }
                public int entity { get; set; }
            }
        }

        /// <summary>
        /// Stateless helper methods; every search, distance and draw call asks the natives for live
        /// game state each time it runs.
        /// </summary>
        public class CommonFunctions
        {
            /// <summary>
            /// Requests the dictionary and polls until it reports loaded or 10 seconds pass. The
            /// task finishes either way, so a caller that needs the dictionary should check
            /// HasAnimDictLoaded afterwards.
            /// </summary>
            public async Task LoadAnim(string dictionary)
            {
                int t1 = C.GetGameTimer();
                C.RequestAnimDict(dictionary);
                // Because this is a do-while, the loop waits at least one Delay(1) even when the
                // dictionary was already loaded, and checks the timeout before each wait.
                do
                {
                    // Time is measured from t1, taken before the request. Past 10000 ms it logs
                    // the name and stops waiting, without an exception.
                    if (C.GetGameTimer() - t1 > 10000)
                    {
                        Debug.WriteLine("Animation load timed out: " + dictionary);
                        break;
                    }
                    await Delay(1);
                }
                while (!C.HasAnimDictLoaded(dictionary));
            }

            /// <summary>
            /// Requests a model by hash and polls each frame until it loads or 3000 ms pass, then
            /// always waits another 100 ms. A timeout only logs, so the model may still be missing
            /// when the task ends.
            /// </summary>
            public async Task LoadModel(int modelhash)
            {
                C.RequestModel((uint)modelhash);
                // Here the deadline is stored as an absolute game time, so the loop compares the
                // current timer against t instead of subtracting.
                int t = C.GetGameTimer() + 3000;
                while (!C.HasModelLoaded((uint)modelhash))
                {
                    if (C.GetGameTimer() > t)
                    {
                        Debug.WriteLine($"Model load timed out: {modelhash}");
                        break;
                    }
                    await Delay(0);
                }
                // This extra wait runs on success and on timeout alike, so every call takes at
                // least 100 ms.
                await Delay(100);
            }

            /// <summary>
            /// Same as the hash overload, but the name is hashed first and the name, not the hash,
            /// goes into the timeout log.
            /// </summary>
            public async Task LoadModel(string modelname)
            {
                // GetHashKey returns an int; casting it to uint keeps its bits, so negative hashes
                // become large unsigned values that the model natives take.
                uint modelhash = (uint)C.GetHashKey(modelname);
                C.RequestModel(modelhash);
                int t = C.GetGameTimer() + 3000;
                while (!C.HasModelLoaded(modelhash))
                {
                    if (C.GetGameTimer() > t)
                    {
                        Debug.WriteLine($"Model load timed out: {modelname}");
                        break;
                    }
                    await Delay(0);
                }
                await Delay(100);
            }

            /// <summary>
            /// Spawns a ped of the same model at Position with heading 0, then copies the source
            /// ped onto it and returns the new handle. It awaits nothing, so it completes at once.
            /// </summary>
            public async Task<int> ClonePed(int PedToCloneId, Vector3 Position)
            {
                var TempEntity = C.CreatePed(6, C.GetEntityModel(PedToCloneId), Position.X, Position.Y, Position.Z, 0.0f, true, false);

                // The copy runs after creation because it needs an existing target handle.
                C.ClonePedToTarget(PedToCloneId, TempEntity);

                return TempEntity;
            }

            /// <summary>
            /// Handle overload: wraps both handles in Ped objects and has ped1 turn toward ped2, or
            /// directly away when away is true. Only X and Y are used, so height differences do not
            /// affect the heading.
            /// </summary>
            public void EntityFaceEntity(int ped1, int ped2, bool away = false)
            {
                Ped p1 = new Ped(ped1);
                Ped p2 = new Ped(ped2);

                float dx = p2.Position.X - p1.Position.X;
                float dy = p2.Position.Y - p1.Position.Y;
                // dx and dy point from p1 to p2; for p2 due north of p1, dx = 0 and dy > 0.
                var heading = C.GetHeadingFromVector_2d(dx, dy);

                if (away)
                {
                    // Subtracting 180 turns the heading to the opposite direction; the result can
                    // be negative, for example 90 becomes -90.
                    heading -= 180f;
                }

                // The turn runs as a ped task, so it happens over time, not at once; -1 is passed
                // as the timeout.
                p1.Task.AchieveHeading(heading, -1);
            }

            public void EntityFaceEntity(Ped p1, Ped p2, bool away = false)
            {
                float dx = p2.Position.X - p1.Position.X;
                float dy = p2.Position.Y - p1.Position.Y;
                var heading = C.GetHeadingFromVector_2d(dx, dy);

                if (away)
                {
                    heading -= 180f;
                }

                p1.Task.AchieveHeading(heading, -1);
            }

            /// <summary>
            /// Sets p2's heading at once, with no task, to either currentheading or its opposite,
            /// whichever lies within 90 degrees of the direction from p2 to p1. p1 is not moved.
            /// </summary>
            public void EntityFaceEntity(Ped p1, Ped p2, float currentheading)
            {
                // Unlike the other overloads, this vector points from p2 to p1.
                float dx = p1.Position.X - p2.Position.X;
                float dy = p1.Position.Y - p2.Position.Y;
                var heading = C.GetHeadingFromVector_2d(dx, dy);

                // A positive cosine means the two headings differ by less than 90 degrees.
                // Example: heading 10 and currentheading 170 give cos(-160°) < 0, so p2 gets 350,
                // which is 20 degrees from 10.
                if (Math.Cos((heading - currentheading) * Math.PI / 180) > 0)
                {
                    p2.Heading = currentheading;
                }
                else
                {
                    p2.Heading = currentheading + 180;
                }
            }


            /// <summary>
            /// Same turn as the Ped overload without away, but passes 0 as the task timeout instead
            /// of -1.
            /// </summary>
            public void EntityFaceEntity(Ped p1, Ped p2)
            {
                float dx = p2.Position.X - p1.Position.X;
                float dy = p2.Position.Y - p1.Position.Y;
                var heading = C.GetHeadingFromVector_2d(dx, dy);
                p1.Task.AchieveHeading(heading, 0);
            }

            /// <summary>
            /// Polls the status of a script task on the player's character every 100 ms. It returns
            /// true once the status reaches 3 or more, and false once more than timeout ms have
            /// passed.
            /// </summary>
            public async Task<bool> WaitForScriptTask(Player player, uint task, int timeout)
            {
                int timer = C.GetGameTimer();
                // The status is checked before the first wait, so a task already at 3 or more
                // returns true with no delay.
                while (C.GetScriptTaskStatus(player.Character.Handle, task) < 3)
                {
                    await Delay(100);
                    // The timeout is checked only after a wait, so even timeout = 0 waits 100 ms
                    // before returning false.
                    if (C.GetGameTimer() - timer > timeout)
                    {
                        return false;
                    }
                }

                return true;
            }

            /// <summary>
            /// Passes ending + 1 to the native, so a call with (1, 6) asks it for the range 1 to 7.
            /// </summary>
            public int GetRandomIntInRange(int starting, int ending)
            {
                return C.GetRandomIntInRange(starting, ending + 1);
            }

            /// <summary>
            /// Scans every object in the game pool and returns the one nearest the player ped
            /// within radius, using 3D distance, or -1 if none qualifies.
            /// </summary>
            public int GetClosestObject(float radius = 10f)
            {
                // distance starts at radius and must be beaten strictly, so an object at exactly
                // radius never wins: with radius 10, an object at 10.0 passes the <= test but
                // fails the < test.
                float distance = radius;
                int returnint = -1;

                foreach (int entity in C.GetGamePool("CObject"))
                {
                    Vector3 entityCoords = C.GetEntityCoords(entity, false);
                    float dist = C.GetDistanceBetweenCoords(entityCoords.X, entityCoords.Y, entityCoords.Z, Game.PlayerPed.Position.X, Game.PlayerPed.Position.Y, Game.PlayerPed.Position.Z, true);

                    if (dist <= radius)
                    {
                        if (dist < distance)
                        {
                            distance = dist;
                            returnint = entity;
                        }
                    }
                }

                return returnint;
            }

            /// <summary>
            /// Nearest vehicle to the player ped within radius, skipping any whose class number, as
            /// a string, is in classBlacklist; -1 if none qualifies.
            /// </summary>
            public int GetClosestVehicle(float radius = 10f, string[] classBlacklist = null)
            {
                float distance = radius;
                int returnint = -1;

                foreach (int entity in C.GetGamePool("CVehicle"))
                {
                    // A null blacklist skips the model and class lookups entirely. Entries must be
                    // decimal strings such as "8", because the class int is turned into a string
                    // before the compare.
                    if (classBlacklist != null)
                    {
                        uint model = C.GetEntityModel(entity);
                        int entityClass = C.GetVehicleClassFromName(model);
                        if (classBlacklist.Contains(entityClass.ToString()))
                        {
                            continue;
                        }
                    }

                    Vector3 entityCoords = C.GetEntityCoords(entity, false);
                    float dist = C.GetDistanceBetweenCoords(entityCoords.X, entityCoords.Y, entityCoords.Z, Game.PlayerPed.Position.X, Game.PlayerPed.Position.Y, Game.PlayerPed.Position.Z, true);

                    if (dist <= radius)
                    {
                        if (dist < distance)
                        {
                            distance = dist;
                            returnint = entity;
                        }
                    }
                }

                return returnint;
            }

            /// <summary>
            /// Nearest vehicle within radius whose class number, as a string, equals vehclass
            /// exactly; -1 if none. "08" would never match class 8.
            /// </summary>
            public int GetClosestVehicleByClass(string vehclass, float radius = 10f)
            {
                float distance = radius;
                int returnint = -1;

                foreach (int entity in C.GetGamePool("CVehicle"))
                {
                    uint model = C.GetEntityModel(entity);
                    int entityClass = C.GetVehicleClassFromName(model);

                    if (vehclass != entityClass.ToString())
                    {
                        continue;
                    }

                    Vector3 entityCoords = C.GetEntityCoords(entity, false);
                    float dist = C.GetDistanceBetweenCoords(entityCoords.X, entityCoords.Y, entityCoords.Z, Game.PlayerPed.Position.X, Game.PlayerPed.Position.Y, Game.PlayerPed.Position.Z, true);

                    if (dist <= radius)
                    {
                        if (dist < distance)
                        {
                            distance = dist;
                            returnint = entity;
                        }
                    }
                }

                return returnint;
            }

            /// <summary>
            /// Finds the nearest other active, visible player. It returns that player with the
            /// distance rounded down, or (null, -1) when nobody qualifies.
            /// </summary>
            public Tuple<Player, double> GetClosestPlayer(PlayerList Players)
            {
                // This default is returned unchanged when no player passes the filters.
                Tuple<Player,double> returnValue = new Tuple<Player, double>(null, -1);
                double closestdistance = 10000;
                Player closestplayer = null;

                foreach (Player p in Players)
                {
                    Ped t = p.Character;
                    if (C.NetworkIsPlayerActive(p.Handle) && t.Handle != Game.PlayerPed.Handle)
                    {
                        // Rounding down means 12.7 m is stored as 12, so two players within the
                        // same whole metre tie and the first one found is kept, because the next
                        // test needs a strictly smaller value.
                        double distance = Math.Floor(GetDistanceBetweenEntities(Game.PlayerPed, t));

                        // Starting from 10000, any player closer than that can win. The player-ped
                        // check repeats the handle check done above.
                        if (distance < closestdistance && t.IsVisible == true && t != Game.PlayerPed)
                        {
                            closestdistance = distance;
                            closestplayer = p;
                        }
                    }
                }
                if (closestplayer != null)
                {
                    returnValue = new Tuple<Player, double>(closestplayer, closestdistance);
                }
                return returnValue;
            }

            /// <summary>
            /// Nearest non-player ped to the player ped within radius, skipping ped type 28; -1 if
            /// none.
            /// </summary>
            public int GetClosestPed(float radius = 10f)
            {
                float distance = radius;
                int returnint = -1;

                foreach (int entity in C.GetGamePool("CPed"))
                {
                    if (C.IsPedAPlayer(entity) || C.GetPedType(entity) == 28)
                    {
                        continue;
                    }

                    Vector3 entityCoords = C.GetEntityCoords(entity, false);
                    float dist = C.GetDistanceBetweenCoords(entityCoords.X, entityCoords.Y, entityCoords.Z, Game.PlayerPed.Position.X, Game.PlayerPed.Position.Y, Game.PlayerPed.Position.Z, true);

                    if (dist <= radius)
                    {
                        if (dist < distance)
                        {
                            distance = dist;
                            returnint = entity;
                        }
                    }
                }

                return returnint;
            }

            /// <summary>
            /// Like the one-argument overload, but it also skips peds in any vehicle and peds dead
            /// or dying, and keeps only distances between min and radius inclusive.
            /// </summary>
            public int GetClosestPed(float min, float radius = 10f)
            {
                float distance = radius;
                int returnint = -1;

                foreach (int entity in C.GetGamePool("CPed"))
                {
                    if (C.IsPedAPlayer(entity) || C.GetPedType(entity) == 28 || C.IsPedInAnyVehicle(entity, true) == true || C.IsPedDeadOrDying(entity, true))
                    {
                        continue;
                    }

                    Vector3 entityCoords = C.GetEntityCoords(entity, false);
                    float dist = C.GetDistanceBetweenCoords(entityCoords.X, entityCoords.Y, entityCoords.Z, Game.PlayerPed.Position.X, Game.PlayerPed.Position.Y, Game.PlayerPed.Position.Z, true);

                    // With min 2 and radius 10, a ped at 1.5 is ignored even if it is the closest
                    // one.
                    if(dist >= min && dist <= radius)
                    {
                        if (dist < distance)
                        {
                            distance = dist;
                            returnint = entity;
                        }
                    }
                }

                return returnint;
            }

            /// <summary>
            /// Nearest living non-player ped of model modelhash, measured from coords instead of
            /// the player, with distance between min and radius. Ped type and vehicle state are not
            /// filtered here.
            /// </summary>
            public int GetClosestPed(float min, Vector3 coords, uint modelhash, float radius = 10f)
            {
                float distance = radius;
                int returnint = -1;

                foreach (int entity in C.GetGamePool("CPed"))
                {
                    if (C.IsPedModel(entity, modelhash) == false || C.IsPedAPlayer(entity) || C.IsPedDeadOrDying(entity, true))
                    {
                        continue;
                    }

                    Vector3 entityCoords = C.GetEntityCoords(entity, false);
                    // Distance is taken from the given coords, so this works for points away from
                    // the player.
                    float dist = C.GetDistanceBetweenCoords(entityCoords.X, entityCoords.Y, entityCoords.Z, coords.X, coords.Y, coords.Z, true);

                    if (dist >= min && dist <= radius)
                    {
                        if (dist < distance)
                        {
                            distance = dist;
                            returnint = entity;
                        }
                    }
                }

                return returnint;
            }

            /// <summary>
            /// 3D distance between two entities' coordinates, given as Entity objects;
            /// GetClosestPlayer uses this overload.
            /// </summary>
            public float GetDistanceBetweenEntities(CitizenFX.Core.Entity entity1, CitizenFX.Core.Entity entity2)
            {
                Vector3 p1 = C.GetEntityCoords(entity1.Handle, true);
                Vector3 p2 = C.GetEntityCoords(entity2.Handle, true);
                return C.GetDistanceBetweenCoords(p1.X, p1.Y, p1.Z, p2.X, p2.Y, p2.Z, true);
            }

            public float GetDistanceBetweenEntities(int entity1, int entity2)
            {
                Vector3 p1 = C.GetEntityCoords(entity1, true);
                Vector3 p2 = C.GetEntityCoords(entity2, true);
                return C.GetDistanceBetweenCoords(p1.X, p1.Y, p1.Z, p2.X, p2.Y, p2.Z, true);
            }

            /// <summary>
            /// With useZ false the native ignores height and measures only the horizontal distance.
            /// </summary>
            public float GetDistanceBetweenPoints(Vector3 point1, Vector3 point2, bool useZ = true)
            {
                return C.GetDistanceBetweenCoords(point1.X, point1.Y, point1.Z, point2.X, point2.Y, point2.Z, useZ);
            }

            /// <summary>
            /// Casts a ray from the player ped's position to a point Distance units along the ped's
            /// local Y offset, excludes the ped itself, and returns the hit entity handle the
            /// result call gives back.
            /// </summary>
            public int GetEntityInFrontOfYou(float Distance)
            {
                Vector3 playerfront = C.GetOffsetFromEntityInWorldCoords(Game.PlayerPed.Handle, 0.0f, Distance, 0.0f);
                // The result is read right after the cast, with no waiting between the two calls.
                int playerfrontcast = C.CastRayPointToPoint(Game.PlayerPed.Position.X, Game.PlayerPed.Position.Y, Game.PlayerPed.Position.Z, playerfront.X, playerfront.Y, playerfront.Z, 1, Game.PlayerPed.Handle, 4);
                bool hit = false;
                Vector3 endCoords = Vector3.Zero;
                Vector3 surfaceNormal = Vector3.Zero;
                int hitEntity = -1;

                C.GetRaycastResult(playerfrontcast, ref hit, ref endCoords, ref surfaceNormal, ref hitEntity);
                return hitEntity;
            }

            /// <summary>
            /// Casts a ray from the world point under the centre of the screen, 10 units along the
            /// direction the native returns, waits for the result and returns the end point. The
            /// hit flag and hit entity are discarded.
            /// </summary>
            public async Task<Vector3> RaycastFromCamera(int flag)
            {
                Vector3 coords = new Vector3(0f,0f,0f);
                Vector3 normal = new Vector3(0f,0f,0f);
                C.GetWorldCoordFromScreenCoord(0.5f, 0.5f, ref coords, ref normal);

                bool hit = false;
                Vector3 endCoords = Vector3.Zero;
                Vector3 surfaceNormal = Vector3.Zero;
                int entityHit = -1;

                // The ray length is 10 only if normal has length 1; the vector is scaled as
                // returned.
                Vector3 destination = coords + (normal * 10f);

                int playerPed = C.PlayerPedId();

                int handle = C.StartShapeTestLosProbe(
                    coords.X,
                    coords.Y,
                    coords.Z,
                    destination.X,
                    destination.Y,
                    destination.Z,
                    flag,
                    playerPed,
                    4
                );

                // Waits one frame before each poll and stops on the first status other than 1, so
                // at least one frame always passes.
                while (true)
                {
                    await Delay(0);
                    int result = C.GetShapeTestResult(handle, ref hit, ref endCoords, ref surfaceNormal, ref entityHit);

                    if (result != 1) 
                    {
                        break;
                    }
                }

                return endCoords;
            }

            public Vector3 GetCameraNormal()
            {
                Vector3 coords = new Vector3(0f, 0f, 0f);
                Vector3 normal = new Vector3(0f, 0f, 0f);
                C.GetWorldCoordFromScreenCoord(0.5f, 0.5f, ref coords, ref normal);
                return normal;
            }

            /// <summary>
            /// Measures how far a vehicle's horizontal velocity points away from its forward
            /// direction. It returns a single-entry dictionary mapping half that angle, in degrees,
            /// to the horizontal speed, or null when the vehicle is slow or the angle is out of
            /// range.
            /// </summary>
            public Dictionary<float,float> GetAngle(Vehicle veh)
            {
                Vector3 velocity = veh.Velocity;
                float hip = (float)Math.Sqrt(velocity.X * velocity.X + velocity.Y * velocity.Y);

                // Vehicles below speed 1 return null before any angle math.
                if (veh.Speed < 1)
                {
                    return null;
                }

                Vector3 rotation = veh.Rotation;
                float rz = ((float)Math.PI * rotation.Z / 180);
                // (-sin, cos) of the Z rotation in radians is the vehicle's forward direction on
                // the ground plane; rotation Z = 0 gives (0, 1).
                float catetoopostoX = (float)-Math.Sin(rz);
                float catetoopostoY = (float)Math.Cos(rz);
                // Dot product of forward and velocity, divided by horizontal speed, gives the
                // cosine of the angle between them. Velocity 45 degrees off forward gives x ≈
                // 0.707.
                float x = ((catetoopostoX * velocity.X) + (catetoopostoY * velocity.Y)) / hip;
                // x above 0.966 or below 0 returns null, so keys range from about acos(0.966) ×
                // 0.5 ≈ 7.5 up to acos(0) × 0.5 = 45.
                if (x > 0.966f || x < 0f)
                {
                    return null;
                }

                Dictionary<float, float> data = new Dictionary<float, float>();
                // 57.2957764 converts radians to degrees; in the 45-degree example acos(0.707) ≈
                // 45, halved to a key of 22.5.
                data.Add((float)Math.Acos(x) * 0.5f * 57.2957764f, hip);
                return data;
            }

            /// <summary>
            /// Planar x and y pair returned by Fwv.
            /// </summary>
            public class ForwardVelocity
            {
                public float x { get; set; }

                public float y { get; set; }
            }

            /// <summary>
            /// Turns an entity's heading into a ground-plane vector of length 2. Heading 0 gives
            /// (0, 2); heading 90 gives (-2, 0).
            /// </summary>
            public ForwardVelocity Fwv(int entity)
            {
                // Adding 90 lines heading 0 up with the +Y axis once cos and sin are applied.
                float heading = C.GetEntityHeading(entity) + 90.0f;
                if (heading < 0.0)
                {
                    heading = 360.0f + heading;
                }
                // 0.0174533 is pi/180, which converts degrees to radians for Math.Cos and
                // Math.Sin.
                heading = heading * 0.0174533f;

                ForwardVelocity vel = new ForwardVelocity
                {
                    x = (float)Math.Cos(heading) * 2.0f,
                    y = (float)Math.Sin(heading) * 2.0f
                };

                return vel;
            }

            /// <summary>
            /// Projects a world point to the screen and draws centred white outlined text there,
            /// shifted by offsetY in screen units. It does nothing when the point does not project.
            /// </summary>
            public void DrawText3D(Vector3 coords, string text, float offsetY = 0.0f)
            {
                float _x = 0.0f;
                float _y = 0.0f;
                // The native reports false when the point cannot be put on screen; returning keeps
                // text from being drawn at stale coordinates.
                if (C.World3dToScreen2d(coords.X, coords.Y, coords.Z, ref _x, ref _y) == false)
                {
                    return;
                }

                // Every style setter and the entry must come before DrawText, because each draw
                // uses the text settings made before it.
                C.SetTextScale(0.3f, 0.3f);
                C.SetTextFont(0);
                C.SetTextProportional(true);
                C.SetTextColour(255, 255, 255, 255);
                C.SetTextDropshadow(0, 0, 0, 0, 255);
                C.SetTextEdge(2, 0, 0, 0, 150);
                C.SetTextDropShadow();
                C.SetTextOutline();
                C.SetTextEntry("STRING");
                C.SetTextCentre(true);
                C.AddTextComponentString(text);
                C.DrawText(_x, _y + offsetY);
            }

            /// <summary>
            /// Forwards to NotifyFunc with its default 5000 ms timeout and completes at once,
            /// without awaiting anything.
            /// </summary>
            public async Task Notify(string message, string type)
            {
                Client c = new Client();
                c.NotifyFunc(message, type);
            }

            /// <summary>
            /// Shows the notification, then waits timeOut ms, so an awaiting caller resumes about
            /// when it ends: 3000 gives a 3 second pause.
            /// </summary>
            public async Task Notify(string message, string type, int timeOut)
            {
                Client c = new Client();
                c.NotifyFunc(message, type, timeOut);
                await Delay(timeOut);
            }

            /// <summary>
            /// Turns a rotation in degrees into a unit direction. Z turns it around the vertical
            /// axis, X tilts it up or down, and Y is not used. (0,0,0) gives (0,1,0); X = 90 gives
            /// (0,0,1).
            /// </summary>
            public Vector3 RotationToDirection(Vector3 rotation)
            {
                Vector3 processed = new Vector3(0.0174532924f * rotation.X, 0.0174532924f * rotation.Y, 0.0174532924f * rotation.Z);
                // Horizontal parts are scaled by |cos X|, so the vector shrinks toward vertical as
                // pitch nears ±90 and keeps length 1.
                return new Vector3(-(float)Math.Sin(processed.Z) * Math.Abs((float)Math.Cos(processed.X)), (float)Math.Cos(processed.Z) * Math.Abs((float)Math.Cos(processed.X)), (float)Math.Sin(processed.X));
            }

            /// <summary>
            /// Casts a ray from the gameplay camera along its facing for distance units and packs
            /// the hit flag, end point and entity into a RayCastObj.
            /// </summary>
            public Objects.RayCastObj RayCastGameplayCamera(float distance)
            {
                // Rotation order 2 is requested so the X and Z values fit RotationToDirection.
                Vector3 cameraRotation = C.GetGameplayCamRot(2);
                Vector3 cameraCoord = C.GetGameplayCamCoord();
                Vector3 direction = RotationToDirection(cameraRotation);
                Vector3 destination = new Vector3
                {
                    X = cameraCoord.X + direction.X * distance,
                    Y = cameraCoord.Y + direction.Y * distance,
                    Z = cameraCoord.Z + direction.Z * distance
                };
                int handle = C.StartShapeTestRay(cameraCoord.X, cameraCoord.Y, cameraCoord.Z, destination.X, destination.Y, destination.Z, -1, -1, 1);
                bool hit = false;
                Vector3 endCoords = Vector3.Zero;
                Vector3 surfaceNormal = Vector3.Zero;
                int entityHit = -1;
                // The result is read once, straight after starting the test, and its status return
                // is not checked.
                C.GetShapeTestResult(handle, ref hit, ref endCoords, ref surfaceNormal, ref entityHit);

                Objects.RayCastObj obj = new Objects.RayCastObj();
                obj.hit = hit;
                obj.hitPosition = endCoords;
                obj.entity = entityHit;

                return obj;
            }

            /// <summary>
            /// Returns the eight world-space corners of the entity's model box, each pushed 0.001
            /// outward. Indices 0 to 3 are the bottom ring at min Z in the order (min X, min Y),
            /// (max X, min Y), (max X, max Y), (min X, max Y); 4 to 7 are the same ring at max Z.
            /// </summary>
            internal static Vector3[] GetEntityBoundingBox(int entity)
            {
                Vector3 min = Vector3.Zero;
                Vector3 max = Vector3.Zero;
                C.GetModelDimensions(C.GetEntityModel(entity), ref min, ref max);

                // The offsets are given in the entity's local space, so the box follows its
                // position and rotation.
                Vector3[] box = new Vector3[]
                {
                    C.GetOffsetFromEntityInWorldCoords(entity, min.X - 0.001f, min.Y - 0.001f, min.Z - 0.001f),
                    C.GetOffsetFromEntityInWorldCoords(entity, max.X + 0.001f, min.Y - 0.001f, min.Z - 0.001f),
                    C.GetOffsetFromEntityInWorldCoords(entity, max.X + 0.001f, max.Y + 0.001f, min.Z - 0.001f),
                    C.GetOffsetFromEntityInWorldCoords(entity, min.X - 0.001f, max.Y + 0.001f, min.Z - 0.001f),
                    C.GetOffsetFromEntityInWorldCoords(entity, min.X - 0.001f, min.Y - 0.001f, max.Z + 0.001f),
                    C.GetOffsetFromEntityInWorldCoords(entity, max.X + 0.001f, min.Y - 0.001f, max.Z + 0.001f),
                    C.GetOffsetFromEntityInWorldCoords(entity, max.X + 0.001f, max.Y + 0.001f, max.Z + 0.001f),
                    C.GetOffsetFromEntityInWorldCoords(entity, min.X - 0.001f, max.Y + 0.001f, max.Z + 0.001f),
                };

                return box;
            }

            public void DrawEntityBoundingBox(CitizenFX.Core.Entity ent, int r, int g, int b, int a)
            {
                var box = GetEntityBoundingBox(ent.Handle);
                DrawBoundingBox(box, r, g, b, a);
            }

            /// <summary>
            /// Faces take the caller's r, g and b with a fixed alpha of 50, and edges are drawn
            /// opaque white whatever colour is passed.
            /// </summary>
            private static void DrawBoundingBox(Vector3[] box, int r, int g, int b, int a)
            {
                Vector3[][] polyMatrix = GetBoundingBoxPolyMatrix(box);
                Vector3[][] lineMatrix = GetBoundingBoxEdgeMatrix(box);

                // Faces are drawn before edges, so the white lines are issued after the tinted
                // triangles.
                DrawPolyMatrix(polyMatrix,r,g,b,50);
                DrawEdgeMatrix(lineMatrix,255,255,255,255);
            }

            /// <summary>
            /// Splits the six faces into 12 triangles, two per face, indexing the corner order from
            /// GetEntityBoundingBox; reordering corners there breaks these faces.
            /// </summary>
            private static Vector3[][] GetBoundingBoxPolyMatrix(Vector3[] box)
            {
                return new Vector3[][] {
                            new Vector3[] {box[2], box[1], box[0]}, new Vector3[] {box[3], box[2], box[0]},
                            new Vector3[] {box[4], box[5], box[6]}, new Vector3[] {box[4], box[6], box[7]},
                            new Vector3[] {box[2], box[3], box[6]}, new Vector3[] {box[7], box[6], box[3]},
                            new Vector3[] {box[0], box[1], box[4]}, new Vector3[] {box[5], box[4], box[1]},
                            new Vector3[] {box[1], box[2], box[5]}, new Vector3[] {box[2], box[6], box[5]},
                            new Vector3[] {box[4], box[7], box[3]}, new Vector3[] {box[4], box[3], box[0]},
                        };
            }

            /// <summary>
            /// Twelve edges: four around the bottom ring (0-3), four around the top ring (4-7) and
            /// four verticals joining corner i to i + 4.
            /// </summary>
            private static Vector3[][] GetBoundingBoxEdgeMatrix(Vector3[] box)
            {
                return new Vector3[][] {
                    new Vector3[] {box[0], box[1]}, new Vector3[] {box[1], box[2]}, new Vector3[] {box[2], box[3]},
                    new Vector3[] {box[3], box[0]}, new Vector3[] {box[4], box[5]}, new Vector3[] {box[5], box[6]},
                    new Vector3[] {box[6], box[7]}, new Vector3[] {box[7], box[4]}, new Vector3[] {box[0], box[4]},
                    new Vector3[] {box[1], box[5]}, new Vector3[] {box[2], box[6]}, new Vector3[] {box[3], box[7]},
                };
            }

            /// <summary>
            /// Draws each three-point entry as one triangle, reading only the first three points of
            /// each array.
            /// </summary>
            private static void DrawPolyMatrix(Vector3[][] polyCollection, int r, int g, int b, int a)
            {
                foreach (Vector3[] poly in polyCollection)
                {
                    float p0x = poly[0].X;
                    float p0y = poly[0].Y;
                    float p0z = poly[0].Z;
                    float p1x = poly[1].X;
                    float p1y = poly[1].Y;
                    float p1z = poly[1].Z;
                    float p2x = poly[2].X;
                    float p2y = poly[2].Y;
                    float p2z = poly[2].Z;
                    C.DrawPoly(p0x, p0y, p0z, p1x, p1y, p1z, p2x, p2y, p2z, r, g, b, a);
                }
            }

            /// <summary>
            /// Draws each two-point entry as one line segment in the given colour.
            /// </summary>
            private static void DrawEdgeMatrix(Vector3[][] linesCollection, int r, int g, int b, int a)
            {
                foreach (Vector3[] line in linesCollection)
                {
                    float p0x = line[0].X;
                    float p0y = line[0].Y;
                    float p0z = line[0].Z;
                    float p1x = line[1].X;
                    float p1y = line[1].Y;
                    float p1z = line[1].Z;
                    C.DrawLine(p0x, p0y, p0z, p1x, p1y, p1z, r, g, b, a);
                }
            }

        }
    }
}

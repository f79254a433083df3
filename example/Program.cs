// Does the host's part: puts a small game into the CitizenFX stand-in, starts the resource as the host does,
// then calls it as another resource's script would.
using System;
using System.Collections.Generic;
using CitizenFX.Core;
using TelleRen.Utilities;
using C = CitizenFX.Core.Native.API;

// Gives the model a 2 m cube as its model box, so stub ray casts can hit it, then adds the entity
// at height 0.
int Put(string pool, string model, float x, float y, float heading = 0f)
{
    uint hash = (uint)C.GetHashKey(model);
    Host.ModelBoxes[hash] = new[] { new Vector3(-1f, -1f, -1f), new Vector3(1f, 1f, 1f) };
    return Host.Add(new EntityData { Pool = pool, Model = hash, Position = new Vector3(x, y, 0f), Heading = heading });
}

// Player 0 is the local player, as Host.LocalPlayer starts at 0, so distances below are measured
// from this ped at the origin.
Host.Players[0] = Put("CPed", "mp_m_freemode_01", 0f, 0f);
Host.Players[1] = Put("CPed", "mp_f_freemode_01", 7f, 7f);
int adder = Put("CVehicle", "adder", 0f, 6f);
Put("CVehicle", "police", -9f, 0f);
Put("CPed", "a_m_y_hipster_01", 3f, -4f);
Put("CObject", "prop_bench_01a", 2f, 2f);
// With class 7 excluded below, the adder 6 m away drops out and the police car 9 m away is next.
Host.VehicleClasses[(uint)C.GetHashKey("adder")] = 7;
Host.VehicleClasses[(uint)C.GetHashKey("police")] = 18;
// An entry here makes the stub's GetResourceState report the resource started and gives it a
// bdNotify export.
Host.Resources["TelleRen-Notify"] = new Dictionary<string, Delegate>
{
    ["bdNotify"] = (Action<object>)(options => Console.WriteLine($"TelleRen-Notify received {options}"))
};

Client client = new Client();
client.NotifyFunc("Welcome to the server", "success");

Client.CommonFunctions functions = new Client.CommonFunctions();
Console.WriteLine($"closest vehicle: {functions.GetClosestVehicle(10f)} (adder is {adder})");
Console.WriteLine($"closest vehicle that is no sports car: {functions.GetClosestVehicle(10f, new[] { "7" })}");
Console.WriteLine($"closest ped: {functions.GetClosestPed()}");
Console.WriteLine($"closest object: {functions.GetClosestObject()}");
var closestPlayer = functions.GetClosestPlayer(new PlayerList());
Console.WriteLine($"closest player: {closestPlayer.Item1?.Handle} at {closestPlayer.Item2} m");
Console.WriteLine($"distance to the adder: {functions.GetDistanceBetweenEntities(Game.PlayerPed.Handle, adder)} m");
// Heading 0 faces +y, so the adder 6 m along +y lies ahead.
Console.WriteLine($"entity in front of you: {functions.GetEntityInFrontOfYou(10f)}");

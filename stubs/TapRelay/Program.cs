// Stands in for the tap relay web service, which can't be had here: one tap slot a player, on the
// loopback address and port given on the command line. Routes match without regard to case.
using Microsoft.AspNetCore.Mvc;

string[] slots = { "0", "0", "0", "0" };
WebApplication relay = WebApplication.Create();
// A phone's tap is the JSON string "1"; the game clears a slot with "0".
relay.MapPut("api/tap/{player:int}", (int player, [FromBody] string tap) => slots[player - 1] = tap);
// Character i of the answer is player i's tap.
relay.MapGet("api/tap/{id}", () => string.Concat(slots));
relay.Run($"http://{args[0]}:{args[1]}");

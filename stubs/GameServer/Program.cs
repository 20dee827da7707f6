// The game server's stand-in: the command line. `--web 8080 --socket 9090 --asset 8081 [--assets DIR]`, binds
// 127.0.0.1 only, gives its new users the lottery's inbox banner, then reads console commands: send <userId> <json>, drop,
// expire, release <version> <force>, user <device>, as <userId> <METHOD> <route> [json], clock <hours>, quit.
using System;
using System.Globalization;
using System.Text.Json.Nodes;
using System.Threading.Tasks;

namespace GameServer
{
    public static class Program
    {
        public static async Task<int> Main(string[] args)
        {
            int web = 8080, socket = 9090, asset = 8081;
            string assets = null;
            for (int i = 0; i + 1 < args.Length; i += 2)
                switch (args[i])
                {
                    case "--web": web = int.Parse(args[i + 1]); break;
                    case "--socket": socket = int.Parse(args[i + 1]); break;
                    case "--asset": asset = int.Parse(args[i + 1]); break;
                    case "--assets": assets = args[i + 1]; break;
                    default: Console.Error.WriteLine("unknown option " + args[i]); return 2;
                }
            await using var server = await StandInServer.StartAsync(web, socket, asset, assets);
            Console.WriteLine($"listening web http://127.0.0.1:{server.WebApiPort}");
            Console.WriteLine($"listening socket ws://127.0.0.1:{server.SocketPort}/Echo");
            Console.WriteLine($"listening asset http://127.0.0.1:{server.AssetPort}" + (assets != null ? " from " + assets : ""));
            lock (server.State.Gate) server.State.NewUserInbox.Add((JsonObject)JsonNode.Parse(Seed.Banner));
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                var p = line.Trim().Split(' ', line.TrimStart().StartsWith("as ") ? 5 : 3, StringSplitOptions.RemoveEmptyEntries);
                if (p.Length == 0) continue;
                try
                {
                    switch (p[0])
                    {
                        case "send": await server.SendAsync(int.Parse(p[1]), p[2]); Console.WriteLine("sent"); break;
                        case "drop": server.DropConnections(); Console.WriteLine("dropped"); break;
                        case "expire": server.ExpireTokens(); Console.WriteLine("expired"); break;
                        case "release": server.SetRelease(p[1], p.Length > 2 && bool.Parse(p[2])); Console.WriteLine("release " + p[1]); break;
                        // Another player: a user signed in by a device of its own, and a request to a route as a user.
                        case "user": Console.WriteLine(await server.RequestAsync(0, "POST", "/api/v2/auth/authenticate", new JsonObject { ["deviceGuid"] = p[1] }.ToJsonString())); break;
                        case "as": Console.WriteLine(await server.RequestAsync(int.Parse(p[1]), p[2], p[3], p.Length > 4 ? p[4] : null)); break;
                        case "clock":
                            lock (server.State.Gate) server.State.ClockAhead += TimeSpan.FromHours(double.Parse(p[1], CultureInfo.InvariantCulture));
                            Console.WriteLine("clock " + server.State.UtcNow.ToString("o"));
                            break;
                        case "quit": return 0;
                        default: Console.WriteLine("commands: send <userId> <json> | drop | expire | release <version> <force> | user <device> | as <userId> <METHOD> <route> [json] | clock <hours> | quit"); break;
                    }
                }
                catch (Exception ex) { Console.WriteLine("error: " + ex.Message); }
            }
            // Without a console (stdin closed) the server runs until it is stopped.
            await Task.Delay(-1);
            return 0;
        }
    }
}

// Starts the stand-in for the switch's REST management API. Settings, from the environment:
// SWITCH_API_PORT, SWITCH_API_USER and SWITCH_API_PASSWORD; SWITCH_API_DATA names the data
// folder, by default the one beside this project.
using System;
using System.IO;
using System.Threading;

namespace SwitchRestApi
{
    static class Program
    {
        static int Main()
        {
            string port = Environment.GetEnvironmentVariable("SWITCH_API_PORT");
            string user = Environment.GetEnvironmentVariable("SWITCH_API_USER");
            string password = Environment.GetEnvironmentVariable("SWITCH_API_PASSWORD");
            string data = Environment.GetEnvironmentVariable("SWITCH_API_DATA") ?? Path.Combine(AppContext.BaseDirectory, "data");
            if (port == null || user == null || password == null)
            {
                Console.Error.WriteLine("Set SWITCH_API_PORT, SWITCH_API_USER and SWITCH_API_PASSWORD.");
                return 2;
            }
            using (var server = new SwitchApiServer(data, int.Parse(port), user, password))
            {
                server.Start();
                Console.WriteLine("Switch REST API stand-in listening on http://127.0.0.1:" + port + "/, data from " + data);
                Thread.Sleep(Timeout.Infinite);
            }
            return 0;
        }
    }
}

// Stand-in for the SCADA runtime's host: mono ScadaRuntime.exe 127.0.0.1:9100 runtime.json; runs until killed or Enter.
using System;
using System.IO;
using System.Threading;

namespace ScadaRuntime
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            var server = new RuntimeServer(args.Length > 0 ? args[0] : "127.0.0.1:9100",
                args.Length > 1 ? args[1] : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "runtime.json"));
            server.Start();
            Console.WriteLine("ScadaRuntime stand-in listening on port {0}", server.Port);
            if (Console.ReadLine() == null)
                Thread.Sleep(Timeout.Infinite); // no console (started in the background): run until killed
            server.Stop();
        }
    }
}

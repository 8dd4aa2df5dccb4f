/*
 * Runs the server as a Mono child process on a loopback port chosen once, gathers its standard
 * output lines and lets tests look for a line by prefix. The constructor picks the port and calls
 * Start; Dispose kills the process, after which Start can reuse the same port. Output arrives on
 * another thread, so every access to Lines is locked.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace KSoNivItBD.Tests
{
    /// <summary>Runs the stand-in application server under Mono on a free loopback port.</summary>
    public sealed class ServerFixture : IDisposable
    {
        public const string Name = "KSoNivIt";
        public readonly int Port;
        public readonly List<string> Lines = new List<string>();
        Process server;

        public ServerFixture()
        {
            // Port 0 lets the system pick a free port, and the listener stops at once so the
            // server can bind it.
            TcpListener free = new TcpListener(IPAddress.Loopback, 0);
            free.Start();
            Port = ((IPEndPoint)free.LocalEndpoint).Port;
            free.Stop();
            Start();
        }

        public void Start()
        {
            string configuration = new DirectoryInfo(AppContext.BaseDirectory).Parent.Name;
            string exe = Path.GetFullPath(Path.Combine(AppContext.BaseDirectory, "../../../../stubs/KSoNivItServer/bin", configuration, "net48/KSoNivItServer.exe"));
            // Clearing keeps a restart from matching the earlier process's "Listening on" line.
            lock (Lines)
                Lines.Clear();
            server = new Process { StartInfo = new ProcessStartInfo("mono", exe + " " + Port + " " + Name) { RedirectStandardOutput = true } };
            server.OutputDataReceived += (sender, e) => { lock (Lines) Lines.Add(e.Data); };
            server.Start();
            server.BeginOutputReadLine();
            SpinWait.SpinUntil(() => Printed("Listening on") || server.HasExited, TimeSpan.FromSeconds(60));
            if (!Printed("Listening on"))
                throw new TimeoutException("The stand-in server did not start: " + exe);
        }

        public bool Printed(string line)
        {
            lock (Lines)
                return Lines.Exists(l => l != null && l.StartsWith(line));
        }

        public void Dispose()
        {
            server.Kill();
            server.WaitForExit();
        }
    }
}

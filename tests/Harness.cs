using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using StandIn;
using StubServers;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>
    /// One app run: the stub servers in-process on free ports, STUB_HOSTS pointed at them, a fresh
    /// engine and data folder, and the app's own singletons forgotten, as in a new process.
    /// </summary>
    public sealed class Harness : IDisposable
    {
        public readonly StubServer Server;
        public readonly List<string> Logs = new List<string>();
        readonly string dataPath = Path.Combine(Path.GetTempPath(), "obvofen-tests", Guid.NewGuid().ToString("N"));

        public Harness(string serverConfig = "server-config.json")
        {
            Server = StubServer.Start(serverConfig: serverConfig);
            System.Environment.SetEnvironmentVariable("STUB_HOSTS", Server.HostsSetting);
            Engine.Reset(dataPath);
            foreach (var type in typeof(ObvoFen.LobbyCoreManager).Assembly.GetTypes())
            {
                type.GetField("mInstance", BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic)?.SetValue(null, null);
            }
            Engine.Logged += OnLogged;
        }

        void OnLogged(string level, string message)
        {
            lock (Logs) Logs.Add(level + ": " + message);
        }

        public bool Logged(string part)
        {
            lock (Logs) return Logs.Any(l => l.Contains(part));
        }

        /// <summary>
        /// Registers a program's scenes and loads its first scene.
        /// </summary>
        public Harness Start(Action register, string scene)
        {
            register();
            SceneManager.LoadScene(scene);
            return this;
        }

        /// <summary>
        /// Steps frames, 50 ms of game time each, until the condition holds; fails after the timeout.
        /// </summary>
        public void Until(Func<bool> condition, string what, float seconds = 20)
        {
            var watch = System.Diagnostics.Stopwatch.StartNew();
            while (!condition())
            {
                Assert.True(watch.Elapsed.TotalSeconds < seconds, "timed out waiting for " + what + "\n" + Player.Program.Show());
                Engine.Step(0.05f);
                Thread.Sleep(1);
            }
        }

        /// <summary>
        /// The lobby app started and a player logged in, on the ready web lobby page.
        /// </summary>
        public static Harness InLobby(string id = "demo01", string serverConfig = "server-config.json")
        {
            var app = new Harness(serverConfig).Start(Player.ObvoFenScenes.Register, "epic-start");
            app.LogIn(id);
            return app;
        }

        public void LogIn(string id)
        {
            Until(() => Scene == "epic-login", "the login scene");
            Do("type IF_Username " + id);
            Do("type IF_Password " + (id == "demo02" ? "pass5678" : "pass1234"));
            Frames(20);
            Do("tap BTN_Login");
            Until(() => Logged("obvofen://gameReady"), "the lobby page");
        }

        public void Frames(int count)
        {
            for (int i = 0; i < count; i++)
            {
                Engine.Step(0.05f);
                Thread.Sleep(1);
            }
        }

        public string Do(string command)
        {
            return Player.Program.Execute(command);
        }

        public bool Shows(string part)
        {
            return Player.Program.Show().Contains(part);
        }

        public string Scene => SceneManager.GetActiveScene().name;

        public void Dispose()
        {
            Engine.Logged -= OnLogged;
            Engine.Reset(dataPath);
            Server.Dispose();
            try { Directory.Delete(dataPath, true); } catch (IOException) { }
        }
    }
}

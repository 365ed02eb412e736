extern alias cloudserver;
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using cloudserver::Spellbook.Cloud.Server;
using CritterCatch.Managers;
using CritterCatchHost;
using NUtility.Shared;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Tests.Host
{
    /// <summary>
    /// The game's tests share the engine's static state, so they run in this one collection, alone.
    /// </summary>
    [CollectionDefinition("Host", DisableParallelization = true)]
    public class HostCollection : ICollectionFixture<CloudFixture>
    {
    }

    /// <summary>
    /// The cloud stand-in, started once, on a loopback address of its own (127.0.0.2, or the next free one when
    /// another test run has it; apart from a stand-in a person runs on 127.0.0.1): the game's port 26393 and a
    /// web page on a free port for the internet check. One start of the game warms the process up, so the first
    /// test's start-up load is not slowed past the loading panel's time-out (10 s of game time, well under a
    /// second of real time at 1 ms a frame).
    /// </summary>
    public sealed class CloudFixture : IDisposable
    {
        public static string Address { get; private set; }

        public SpellbookCloudServer Server { get; }

        public CloudFixture()
        {
            for (int last = 2; Server == null; last++)
            {
                var server = new SpellbookCloudServer(26393, 0, IPAddress.Parse("127.0.0." + last));
                try
                {
                    server.Start();
                }
                catch (SocketException) when (last < 20)
                {
                    continue;
                }
                Server = server;
                Address = "127.0.0." + last;
            }
            using (var device = new Device(this)) device.Start();
        }

        public string HostMap => "cloud.spellbook.com=" + Address + ",cloud.gameservice.example=" + Address +
                                 ",www.google.com=" + Address + ":" + Server.HttpPort;

        public void Dispose()
        {
            Server.Stop();
        }
    }

    /// <summary>
    /// A device of a test: its own data folder and device id (so its own player on the cloud). Start runs the
    /// game on it as a new process would and waits for the start-up load.
    /// </summary>
    public sealed class Device : IDisposable
    {
        private readonly CloudFixture _cloud;

        public Device(CloudFixture cloud, string id = null)
        {
            _cloud = cloud;
            Id = id ?? "dev" + Guid.NewGuid().ToString("N").Substring(0, 12);
            DataPath = Path.Combine(Path.GetTempPath(), "critter-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(DataPath);
        }

        public string Id { get; }
        public string DataPath { get; }
        public GameHost Host { get; private set; }

        public string SavePath => Path.Combine(DataPath, SaveManager.SaveFile);

        /// <summary>Starts the game on Main (and waits for its start-up load), or on the scene named.</summary>
        public GameHost Start(bool online = true, string scene = null)
        {
            Environment.SetEnvironmentVariable("UNITY_DATA_PATH", DataPath);
            Environment.SetEnvironmentVariable("UNITY_DEVICE_ID", Id);
            Environment.SetEnvironmentVariable("HOST_MAP", online ? _cloud.HostMap : null);
            Host = new GameHost(null, 1, scene);
            if (scene == null) Assert.True(Host.RunUntil(() => LoadManager.IsDoneLoading), "the start-up load ends");
            StartOutput = Host.TakeOutput();
            return Host;
        }

        /// <summary>What the last start printed.</summary>
        public string StartOutput { get; private set; }

        /// <summary>Runs the commands; gives what they printed.</summary>
        public string Do(params string[] commands)
        {
            foreach (string command in commands) Host.Do(command);
            return Host.TakeOutput();
        }

        /// <summary>Runs frames until the condition holds (10 s of real time at most); a condition that throws does not hold.</summary>
        public void Until(Func<bool> condition, string what)
        {
            Assert.True(Host.RunUntil(() =>
            {
                try
                {
                    return condition();
                }
                catch (Exception)
                {
                    return false;
                }
            }), what);
        }

        /// <summary>An object by name, or by a path down from a named object ("Button_Level2/Lock").</summary>
        public static GameObject At(string path)
        {
            string[] parts = path.Split(new[] { '/' }, 2);
            GameObject go = GameHost.Find(parts[0]);
            Assert.True(go != null, "no object " + parts[0]);
            if (parts.Length == 1) return go;
            Transform t = go.transform.Find(parts[1]);
            Assert.True(t != null, "no object " + path);
            return t.gameObject;
        }

        public static bool Active(string path)
        {
            return At(path).activeInHierarchy;
        }

        /// <summary>The text a label shows.</summary>
        public static string Text(string path)
        {
            GameObject go = At(path);
            return go.GetComponent<TextMeshProUGUI>()?.text ?? go.GetComponent<Text>().text;
        }

        public static bool Interactable(string path)
        {
            return At(path).GetComponent<Selectable>().interactable;
        }

        public static float Value(string path)
        {
            return At(path).GetComponent<Slider>().value;
        }

        /// <summary>Writes the device's save file, as an earlier run would have left it.</summary>
        public void WriteSave(SaveData save)
        {
            byte[] data;
            int length;
            new NBinarySerializer().Serialize(save, out data, out length);
            File.WriteAllBytes(SavePath, data.AsSpan(0, length).ToArray());
        }

        public SaveData ReadSave()
        {
            return (SaveData) new NBinarySerializer().Deserialize(File.ReadAllBytes(SavePath));
        }

        public void Dispose()
        {
            if (Host != null && !Host.HasQuit) Host.Do("quit");
            Environment.SetEnvironmentVariable("HOST_MAP", null);
            Environment.SetEnvironmentVariable("UNITY_DATA_PATH", null);
            Environment.SetEnvironmentVariable("UNITY_DEVICE_ID", null);
            try
            {
                Directory.Delete(DataPath, true);
            }
            catch (IOException)
            {
            }
        }
    }
}

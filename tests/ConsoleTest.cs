using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Microsoft.Extensions.Hosting;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Each test builds the console's scene as the example does. The server stand-in runs on a free loopback
// port, and config.txt points the console at it, as on a real console.
public abstract class ConsoleTest : IDisposable
{
    /// <summary>
    /// One server serves all tests and is started once by the static constructor, so tests share it
    /// and must run one at a time.
    /// </summary>
    protected static readonly string ServerUrl;
    protected readonly GameObject root = Scene.Build();

    static ConsoleTest() => ServerUrl = StartServer();

    /// <summary>
    /// Cleared for each test, so assertions see only what this test passed on.
    /// </summary>
    protected ConsoleTest() => VRServer.Passed.Clear();

    public void Dispose() => UnityEngine.Object.Destroy(root);

    static string StartServer()
    {
        // Port 0 asks for a free port; the bound address is read back after Start.
        var app = VRServer.Create(new[] { "--urls", "http://127.0.0.1:0" });
        app.Start();
        string url = app.Urls.First();
        // Written only once the port is known; the console reads its server address from this
        // file.
        File.WriteAllText(Application.streamingAssetsPath + "/config.txt", "{\"ServerUrl\": \"" + url + "\"}");
        return url;
    }

    // A loopback address that nothing listens on.
    protected static string ClosedUrl()
    {
        // Binding port 0 and stopping at once leaves a port the system just had free.
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        listener.Stop();
        return "http://127.0.0.1:" + ((IPEndPoint)listener.LocalEndpoint).Port;
    }

    protected void Do(string command) => Program.Do(root, command);
    protected GameObject Obj(string path) => root.transform.Find(path).gameObject;
    protected T Get<T>(string path) => Obj(path).GetComponent<T>();
    protected string ModeLine => Get<Text>("Nav/Mode").text;
    protected void Open(string view) => Get<Nav>("Nav").ViewChanged(Obj("ProjectMode"), Obj(view));
    protected List<Transform> Children(string path) => Obj(path).transform.Cast<Transform>().ToList();

    // Runs frames until done, for 10 s at most.
    protected void RunUntil(Func<bool> done)
    {
        // The limit is in wall-clock time, since answers come from the server in real time, not
        // game time.
        for (var clock = Stopwatch.StartNew(); !done() && clock.Elapsed.TotalSeconds < 10;) Frame();
        Assert.True(done(), "timed out");
    }

    // Runs frames for the given game time.
    protected void Run(float seconds)
    {
        // This counts game time: each frame adds 0.05 s, so Run(1) is 20 frames.
        for (float end = Time.time + seconds; Time.time < end;) Frame();
    }

    static void Frame()
    {
        Application.RunFrame(0.05f);
        // The sleep gives the network threads time to deliver answers between frames.
        Thread.Sleep(5);
    }

    // Opens the VR view from home and chooses a file of the server's list.
    protected MediaManagerLight Load(string file)
    {
        Do("click HomeBtn");
        Do("click VR");
        // The list is built only when the server's answer arrives, so the test waits for it.
        RunUntil(() => Children("VRTheme/Files").Count == 3);
        Children("VRTheme/Files").Single(t => t.GetComponent<Text>().text == file).GetComponent<Button>().onClick.Invoke();
        Run(1.2f);
        return Get<MediaManagerLight>("MediaManagerLight");
    }

    // Opens an info list, then lets the answers to polls sent before the first answer come in.
    protected void OpenInfos(string list, int rows)
    {
        Open("InfoMenu");
        Do("click " + list);
        RunUntil(() => Children("InfoClass/Table").Count == rows);
        Run(1);
    }

    protected void OpenLogin(string site)
    {
        Open("MonitorMenu");
        Do("click " + site);
        RunUntil(() => Obj("MonitorLogin").activeSelf);
    }

    protected void Login(string site, string password)
    {
        OpenLogin(site);
        Do("type Ac guide");
        Do("type Pw " + password);
        Do("type Ca 5678");
        Do("click Login");
    }
}

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using com.torvinex.rpc;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

class Game : MonoBehaviour, ICoroutineRunner { }

/// <summary>
/// A copy of sample/ served by the CMS server stand-in on a free loopback port, and a CMSManager
/// joined to it as the example joins them.
/// </summary>
sealed class Harness : IDisposable
{
    public readonly string Data, Cache;
    public readonly Game Game = new Game();
    public readonly CMSServer Server;
    public readonly CMSManager Manager;
    public readonly List<CMSError> Errors = new List<CMSError>();
    /// <summary>
    /// Each loader handed to onReadyToApply, in order.
    /// </summary>
    public readonly List<ConfigLoader> Ready = new List<ConfigLoader>();

    public Harness(Action<string> prepare = null, string serverUrl = null)
    {
        string root = Directory.CreateTempSubdirectory("cms").FullName;
        Data = Directory.CreateDirectory(Path.Combine(root, "data")).FullName;
        Cache = Directory.CreateDirectory(Path.Combine(root, "cache")).FullName;
        foreach (string file in Directory.GetFiles(Path.Combine(AppContext.BaseDirectory, "sample")))
        {
            File.Copy(file, Path.Combine(Data, Path.GetFileName(file)));
        }
        // prepare runs before the server starts, because the server reads manifest.json once, when
        // it is built.
        if (prepare != null)
        {
            prepare(Data);
        }
        Server = new CMSServer(Data, FreePort());
        // When serverUrl is given, it points the manager away from the server, which still runs
        // and is still disposed.
        Manager = new CMSManager(new CMSService { ServerUrl = serverUrl ?? Server.Url, Parent = Game });
    }

    /// <summary>
    /// A port that nothing listens on.
    /// </summary>
    public static int FreePort()
    {
        // Port 0 lets the system pick a free port, which is read back before the listener stops.
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        int port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        return port;
    }

    /// <summary>
    /// A handle whose cache file starts as a copy of the data file cachedFrom, when given.
    /// </summary>
    public ConfigHandleBase Handle(string type, string cachedFrom = null)
    {
        if (cachedFrom != null)
        {
            // The cache file is named after the type, and the ConfigHandleBase built below reads
            // it and applies it at once.
            File.Copy(Path.Combine(Data, cachedFrom), Path.Combine(Cache, type));
        }
        return new ConfigHandleBase(type, Path.Combine(Cache, type));
    }

    public void Fetch(ConfigHandleBase[] handles, bool applyImmediate = true, Func<ConfigLoader, bool> checkShouldAccept = null, bool withOnError = true)
    {
        Game.StartCoroutine(Manager.Fetch(Game, handles, applyImmediate, loader =>
        {
            Ready.Add(loader);
            // As in the example, the handle takes the server's version once its loader is ready.
            handles.First(h => h.Name == loader.ClientInfo.type).Version = loader.ServerInfo.version;
        }, withOnError ? Errors.Add : null, checkShouldAccept));
        // Returns only after every coroutine, the fetch included, has ended, so its results are in
        // place.
        MonoBehaviour.RunFrames();
    }

    public static string CaptureConsole(Action action)
    {
        TextWriter console = Console.Out;
        var output = new StringWriter();
        Console.SetOut(output);
        try
        {
            action();
        }
        finally
        {
            // Restored in finally, so a throwing action does not leave later output captured.
            Console.SetOut(console);
        }
        return output.ToString();
    }

    public void Dispose()
    {
        Server.Dispose();
        // The parent of Data is the temporary root, so this also removes the cache folder.
        Directory.Delete(Path.GetDirectoryName(Data), true);
    }
}

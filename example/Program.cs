// The library's start: serves a data folder with the CMS server stand-in, fetches the named
// content types into handles cached in a folder, then reads and allocates the A/B tests.
// Usage: dotnet run --project example -- DATA_FOLDER CACHE_FOLDER TYPE...
// The server listens on 127.0.0.1 at the port that CMS_PORT gives, 8471 when unset.
using System;
using System.IO;
using System.Linq;
using com.torvinex.rpc;
using UnityEngine;

/// <summary>
/// Plays Unity's part: the object that runs the coroutines.
/// </summary>
class Game : MonoBehaviour, ICoroutineRunner { }

static class Program
{
	static void Main(string[] args)
	{
		int port = int.Parse(Environment.GetEnvironmentVariable("CMS_PORT") ?? "8471");
		using (var server = new CMSServer(args[0], port))
		{
			var game = new Game();
			var manager = new CMSManager(new CMSService { ServerUrl = server.Url, Parent = game });
			Directory.CreateDirectory(args[1]);
			ConfigHandleBase[] handles = args.Skip(2).Select(type => new ConfigHandleBase(type, Path.Combine(args[1], type))).ToArray();

			game.StartCoroutine(manager.Fetch(game, handles,
				onReadyToApply: loader => handles.First(h => h.Name == loader.ClientInfo.type).Version = loader.ServerInfo.version,
				onError: error => Console.WriteLine("error " + error.Code + ": " + error.Message)));
			MonoBehaviour.RunFrames();
			foreach (ConfigHandleBase handle in handles)
			{
				byte[] bytes = handle.DataBytes();
				Console.WriteLine("content " + handle.Name + " version " + handle.Version + " checksum " + handle.Checksum + " size " + (bytes == null ? 0 : bytes.Length));
			}

			var allocations = handles.SelectMany(h => manager.ABTesting.GetAllocations(h.Version)).ToList();
			manager.ABTesting.AllocateForQA(allocations);
			MonoBehaviour.RunFrames();
			manager.ABTesting.GetTestsForQA(info =>
			{
				foreach (var test in info.abTests)
				{
					Console.WriteLine("running test " + test.id + " (" + test.description + ") variants " + string.Join(", ", test.variants.Select(v => v.id + " " + v.percent + "%")));
				}
				foreach (var allocation in info.existingAllocations)
				{
					Console.WriteLine("allocation " + allocation.abTestId + "=" + allocation.variantId);
				}
				Console.WriteLine("new user " + info.IsNewUser);
			});
			MonoBehaviour.RunFrames();
		}
	}
}

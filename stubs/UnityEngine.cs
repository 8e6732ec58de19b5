// Stand-in for the parts of the Unity engine that the CMS client uses: coroutines run one step a
// frame, the yield instructions they wait on, and WWW over a real HTTP client. Unity itself is not
// rebuilt; the host (the example or a test) plays the frame loop with MonoBehaviour.RunFrames.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine
{
	/// <summary>
	/// Waited on while keepWaiting is true, checked once a frame.
	/// </summary>
	public abstract class CustomYieldInstruction : IEnumerator
	{
		public abstract bool keepWaiting { get; }
		public object Current { get { return null; } }
		public bool MoveNext() { return keepWaiting; }
		public void Reset() { }
	}

	public class WaitForSeconds : CustomYieldInstruction
	{
		private readonly DateTime until;
		public WaitForSeconds(float seconds) { until = DateTime.UtcNow.AddSeconds(seconds); }
		public override bool keepWaiting { get { return DateTime.UtcNow < until; } }
	}

	public class WaitWhile : CustomYieldInstruction
	{
		private readonly Func<bool> predicate;
		public WaitWhile(Func<bool> predicate) { this.predicate = predicate; }
		public override bool keepWaiting { get { return predicate(); } }
	}

	/// <summary>
	/// A GET, or a POST when a body is given. error is set on a failed request or an HTTP error
	/// status.
	/// </summary>
	public class WWW : CustomYieldInstruction, IDisposable
	{
		private static readonly HttpClient client = new HttpClient();
		private readonly Task task;

		public WWW(string url) : this(url, null) { }

		public WWW(string url, byte[] postData)
		{
			task = Load(url, postData);
		}

		private async Task Load(string url, byte[] postData)
		{
			try
			{
				HttpResponseMessage response = postData == null
					? await client.GetAsync(url)
					: await client.PostAsync(url, new ByteArrayContent(postData));
				bytes = await response.Content.ReadAsByteArrayAsync();
				if (!response.IsSuccessStatusCode)
				{
					error = (int)response.StatusCode + " " + response.ReasonPhrase;
				}
			}
			catch (Exception e)
			{
				error = e.Message;
			}
		}

		public byte[] bytes { get; private set; }
		public string error { get; private set; }
		public override bool keepWaiting { get { return !task.IsCompleted; } }

		/// <summary>
		/// Releases the response's bytes.
		/// </summary>
		public void Dispose()
		{
			bytes = null;
		}
	}

	/// <summary>
	/// A running routine; a yielded IEnumerator runs nested inside it. Waiting on it lasts until
	/// the routine ends.
	/// </summary>
	public sealed class Coroutine : CustomYieldInstruction
	{
		private readonly Stack<IEnumerator> routines = new Stack<IEnumerator>();

		internal Coroutine(IEnumerator routine)
		{
			routines.Push(routine);
		}

		public override bool keepWaiting { get { return routines.Count > 0; } }

		/// <summary>
		/// Runs until something waits for a later frame. An exception is logged and ends the
		/// coroutine, as in Unity.
		/// </summary>
		internal void Step()
		{
			try
			{
				while (routines.Count > 0)
				{
					IEnumerator routine = routines.Peek();
					if (!routine.MoveNext())
					{
						routines.Pop();
					}
					else if (routine.Current is IEnumerator nested)
					{
						routines.Push(nested);
					}
					else
					{
						return;
					}
				}
			}
			catch (Exception e)
			{
				Logger.ErrorCh("unity", e);
				routines.Clear();
			}
		}
	}

	public class MonoBehaviour
	{
		private static readonly List<Coroutine> running = new List<Coroutine>();

		/// <summary>
		/// Runs the routine at once up to its first yield, then one step a frame.
		/// </summary>
		public Coroutine StartCoroutine(IEnumerator routine)
		{
			var coroutine = new Coroutine(routine);
			coroutine.Step();
			running.Add(coroutine);
			return coroutine;
		}

		/// <summary>
		/// The host's frame loop: runs frames until no coroutine is left.
		/// </summary>
		public static void RunFrames()
		{
			running.RemoveAll(c => !c.keepWaiting);
			while (running.Count > 0)
			{
				Thread.Sleep(10);
				foreach (Coroutine coroutine in running.ToArray())
				{
					coroutine.Step();
				}
				running.RemoveAll(c => !c.keepWaiting);
			}
		}
	}
}

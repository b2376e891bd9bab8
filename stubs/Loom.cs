// Stand-in for Frankfort.Threading, a Unity plug-in that no registry serves: runs calls from other threads
// on the main thread, in the Update of a dispatcher component.
using System;
using System.Collections.Concurrent;
using System.Threading;
using UnityEngine;

namespace Frankfort.Threading
{
	public static class Loom
	{
		/// <summary>On the main thread runs the call at once; from another thread queues it, and with waitForExecution
		/// waits until it has run.</summary>
		public static void DispatchToMainThread(Action call, bool waitForExecution = false)
		{
			if (Thread.CurrentThread.ManagedThreadId == Internal.MainThreadDispatcher.mainThread)
			{
				call();
				return;
			}
			if (!waitForExecution)
			{
				Internal.MainThreadDispatcher.calls.Enqueue(call);
				return;
			}
			using (var done = new ManualResetEventSlim())
			{
				Internal.MainThreadDispatcher.calls.Enqueue(() => { try { call(); } finally { done.Set(); } });
				done.Wait();
			}
		}
	}
}

namespace Frankfort.Threading.Internal
{
	public class MainThreadDispatcher : MonoBehaviour
	{
		internal static int mainThread;
		internal static readonly ConcurrentQueue<Action> calls = new ConcurrentQueue<Action>();

		public static void Init()
		{
			mainThread = Thread.CurrentThread.ManagedThreadId;
			if (!FindObjectOfType(typeof(MainThreadDispatcher))) new GameObject("MainThreadDispatcher").AddComponent<MainThreadDispatcher>();
		}

		void Update()
		{
			Action call;
			while (calls.TryDequeue(out call)) call();
		}
	}
}

// Stands in for the Cocoa main run loop: one main thread runs posted actions first, then the lines typed on
// standard input (read by a background thread), one at a time. Modal panels take their answer from the same lines.
using System;
using System.Collections.Generic;
using System.Threading;

namespace MonoMac.AppKit
{
	internal class RunLoop
	{
		readonly object gate = new object ();
		readonly Queue<Action> actions = new Queue<Action> ();
		readonly Queue<string> lines = new Queue<string> ();
		bool inputClosed, endOfInputHandled;
		Thread mainThread;

		internal void SetMainThread ()
		{
			mainThread = Thread.CurrentThread;
		}

		bool OnMainThread {
			get { return mainThread == null || Thread.CurrentThread == mainThread; }
		}

		internal void Post (Action action)
		{
			lock (gate) {
				actions.Enqueue (action);
				Monitor.PulseAll (gate);
			}
		}

		/// <summary>Runs the action on the main thread and waits for it; runs it at once when already there.</summary>
		internal void Invoke (Action action)
		{
			if (OnMainThread) {
				action ();
				return;
			}
			Exception error = null;
			using (var done = new ManualResetEventSlim ()) {
				Post (() => {
					try {
						action ();
					} catch (Exception e) {
						error = e;
					} finally {
						done.Set ();
					}
				});
				done.Wait ();
			}
			if (error != null)
				throw new InvalidOperationException ("Main-thread action failed", error);
		}

		internal void StartReadingInput ()
		{
			var reader = new Thread (() => {
				string line;
				while ((line = Console.In.ReadLine ()) != null) {
					lock (gate) {
						lines.Enqueue (line);
						Monitor.PulseAll (gate);
					}
				}
				lock (gate) {
					inputClosed = true;
					Monitor.PulseAll (gate);
				}
			}) { IsBackground = true, Name = "stdin" };
			reader.Start ();
		}

		/// <summary>The next typed line, for a modal panel; null once standard input has ended.</summary>
		internal string ReadLine ()
		{
			lock (gate) {
				while (lines.Count == 0 && !inputClosed)
					Monitor.Wait (gate);
				return lines.Count > 0 ? lines.Dequeue () : null;
			}
		}

		/// <summary>Runs forever: posted actions, then typed lines; the end of input is handed on once as null.</summary>
		internal void Run (Action<string> onLine, Action afterEach)
		{
			while (true) {
				Action next;
				lock (gate) {
					while (actions.Count == 0 && lines.Count == 0 && (!inputClosed || endOfInputHandled))
						Monitor.Wait (gate);
					if (actions.Count > 0) {
						next = actions.Dequeue ();
					} else if (lines.Count > 0) {
						var line = lines.Dequeue ();
						next = () => onLine (line);
					} else {
						endOfInputHandled = true;
						next = () => onLine (null);
					}
				}
				Dispatch (next, afterEach);
			}
		}

		internal static void Dispatch (Action action, Action afterEach)
		{
			try {
				action ();
			} catch (Exception e) {
				Console.WriteLine ("error: " + e);
			}
			afterEach ();
		}
	}
}

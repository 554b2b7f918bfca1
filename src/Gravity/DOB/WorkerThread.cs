/*
 * Runs one action on a background thread each time DoWork signals it, until Stop. Start must run
 * first, since it creates the events that DoWork and Stop use. Several DoWork calls before the
 * thread wakes collapse into one run because runEvent is an auto-reset event. Stop sets the quit
 * event and blocks until the thread exits; exceptions from the action are logged and the loop
 * continues.
 */
using System;
using System.Threading;
using UnityEngine;

namespace Gravity.DOB
{
	public class WorkerThread
	{
		private ManualResetEvent quitEvent;
		private AutoResetEvent runEvent;
		private Thread workThread;
		private Action action;
		private bool enableDebug;

		public WorkerThread(Action action)
		{
			this.action = action;
		}

		public void Start()
		{
			if (enableDebug)
				Debug.Log("Start BackgroundWorker");
			quitEvent = new ManualResetEvent(false);
			runEvent = new AutoResetEvent(false);

			workThread = new Thread(Proc);
			workThread.Name = "Worker";
			// A background thread does not keep the process alive if Stop is never called.
			workThread.IsBackground = true;
			workThread.Start();
		}

		public void Stop()
		{
			if (enableDebug)
				Debug.Log("Stop BackgroundWorker");
			quitEvent.Set();
			workThread.Join();
		}

		public void DoWork()
		{
			runEvent.Set();
		}

		private void Proc()
		{
			if (enableDebug)
				Debug.Log("Begin Proc");

			var events = new WaitHandle[2] { runEvent, quitEvent };
			while (true)
			{
				// WaitAny reports the run request first, so a pending run still happens after Stop
				// has been called, and Stop waits for it.
				if (WaitHandle.WaitAny(events) == 1)
				{
					break;
				}

				try
				{
					action();
				}
				catch (Exception e)
				{
					Debug.LogError(e);
				}
			}

			if (enableDebug)
				Debug.Log("End Proc");
		}
	}
}

/*
 * Runs scheduled ITimerSystemTask callbacks on one background thread started by the constructor.
 * schedule keeps tasks sorted by absolute due time in milliseconds and signals tasksChanged; Run
 * sleeps until the earliest deadline or a change, then removes the due task and runs it outside
 * the lock. cancel removes a task only while it is still queued, and stop ends the loop once the
 * current wait or task finishes.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using com.normenex.taldemex.client.sdk.common.oem.api;

namespace com.normenex.taldemex.client.sdk.oem
{
	
	class TimerSystemOEM : TimerSystem
	{
		/// <summary>
		/// Volatile so the flag set by stop on another thread is seen by the Run loop without
		/// taking the lock.
		/// </summary>
		private volatile bool stopping;
		/// <summary>
		/// Sorted by expirationTime, earliest first, and guarded by syncObj.
		/// </summary>
		private List<TimerTaskElement> tasks = new List<TimerTaskElement>();

		private Object syncObj = new Object();
        private AutoResetEvent tasksChanged = new AutoResetEvent(false);

		private class TimerTaskElement
		{
			/// <summary>
			/// Absolute due time in milliseconds derived from DateTime.Now ticks, not a relative
			/// delay.
			/// </summary>
			public long expirationTime;
			public ITimerSystemTask task;
			
			public TimerTaskElement(ITimerSystemTask task, long expirationTime)
			{
				this.expirationTime = expirationTime;
				this.task = task;
			}
		}

		public TimerSystemOEM()
		{
            new Thread(new ThreadStart(Run)).Start();
		}
		public void Run()
		{
			while (!stopping)
			{
				TimerTaskElement timerCallbackTask = null;
                System.Threading.Monitor.Enter(syncObj);

				if (tasks.Count > 0)
				{
					TimerTaskElement element = tasks[0];
					// The strict comparison means a task due at time t runs once the clock has
					// passed t.
					if (element.expirationTime < DateTime.Now.Ticks/TimeSpan.TicksPerMillisecond)
					{
						timerCallbackTask = element;

						tasks.RemoveAt(0);
					}
					else
					{
						try
						{							
							long waitTime = element.expirationTime - DateTime.Now.Ticks/TimeSpan.TicksPerMillisecond;
							if(waitTime > 0)
							{
								// Releases the lock before waiting so schedule and cancel can
								// proceed; a Set from schedule ends the wait early. With the head
								// due in 500 ms, scheduling a task with delay 100 wakes the loop,
								// and the next pass waits only 100 ms.
								Monitor.Exit(syncObj);
								tasksChanged.WaitOne((int) waitTime);
							}
							else
							{
                                System.Threading.Monitor.Exit(syncObj);
							}
						}
						catch(Exception ex)
						{
						}
						continue;
					}
				}
				else
				{
					
					try
					{
						System.Threading.Monitor.Exit(syncObj);
						tasksChanged.WaitOne();
					}
					catch(Exception e)
					{
					}
					continue;
				}   
                System.Threading.Monitor.Exit(syncObj);
				
				try
				{
					if (timerCallbackTask != null)
					{
						// Runs after the lock is released so other threads can schedule or cancel
						// meanwhile; any exception is swallowed so a failing task does not end the
						// thread.
						timerCallbackTask.task.Run();
					}
					else
					{
						System.Threading.Thread.Sleep(20);
					}
				}
				catch(Exception ex)
				{

				}
			}
		}

		public  void schedule(ITimerSystemTask task, int delay)
		{
			// DateTime.Now is the local wall clock, so a clock change shifts when pending tasks
			// actually fire.
			long expirationTime = DateTime.Now.Ticks/ TimeSpan.TicksPerMillisecond + delay;

			TimerTaskElement newTaskElement = new TimerTaskElement(task,expirationTime);

			lock (syncObj)
			{
				int count = tasks.Count;
				for(int i=0;i<count; i++)
				{
					TimerTaskElement element = tasks[i];

					// The strict comparison places a new task after existing ones with the same
					// due time, so equal deadlines run in scheduling order.
					if (element.expirationTime > newTaskElement.expirationTime)
					{
						tasks.Insert(i, newTaskElement);
					    tasksChanged.Set();

						return;
					}

				}
				tasks.Add(newTaskElement);
				tasksChanged.Set();
				
			}
		}
		/// <summary>
		/// Matches by reference and removes the first match only; returns false when the task is
		/// not queued, which includes one already taken for running.
		/// </summary>
		public  bool cancel(ITimerSystemTask task)
		{
			bool cancelled = false;
			lock (syncObj)
			{
				for(int i=0; i<tasks.Count; i++)
				{
					if (tasks[i].task == task)
					{
						cancelled = true;
						tasks.RemoveAt(i);
						break;
					}
				}
			}
			return cancelled;
		}
        /// <summary>
        /// Setting the event under the lock wakes a waiting Run so it re-checks stopping; a task
        /// already running completes first.
        /// </summary>
        public void stop()
        {
            stopping = true;

            lock(syncObj) {
                tasksChanged.Set();
            }
        }
    }
}

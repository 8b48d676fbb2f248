using System;
using System.Collections.Generic;
using System.Threading;
using com.normenex.taldemex.client.sdk.common.oem.api;

namespace com.normenex.taldemex.client.sdk.oem
{
	
	class TimerSystemOEM : TimerSystem
	{
		private volatile bool stopping;
		private List<TimerTaskElement> tasks = new List<TimerTaskElement>();

		private Object syncObj = new Object();
        private AutoResetEvent ar = new AutoResetEvent(false);

		private class TimerTaskElement
		{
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
					TimerTaskElement element = (TimerTaskElement)(tasks[0]);
					if (element.expirationTime < DateTime.Now.Ticks/10000)
					{
						timerCallbackTask = element;

						tasks.RemoveAt(0);
					}
					else
					{
						try
						{							
							long waitTime = element.expirationTime - DateTime.Now.Ticks/10000;
							if(waitTime > 0)
							{
								Monitor.Exit(syncObj);
								ar.WaitOne((int) waitTime);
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
						ar.WaitOne();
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
			DateTime d = DateTime.Now;
			long expirationTime = d.Ticks/ 10000 + delay;

			TimerTaskElement newTaskElement = new TimerTaskElement(task,expirationTime);

			lock (syncObj)
			{
				int count = tasks.Count;
				for(int i=0;i<count; i++)
				{
					TimerTaskElement element = (TimerTaskElement)(tasks[i]);

					if (element.expirationTime > newTaskElement.expirationTime)
					{
						tasks.Insert(i, newTaskElement);
					    ar.Set();

						return;
					}

				}
				tasks.Add(newTaskElement);
				ar.Set();
				
			}
		}
		public  bool cancel(ITimerSystemTask task)
		{
			bool cancelled = false;
			lock (syncObj)
			{
				for(int i=0; i<tasks.Count; i++)
				{
					if (((TimerTaskElement)tasks[i]).task == task)
					{
						cancelled = true;
						tasks.RemoveAt(i);
						break;
					}
				}
			}
			return cancelled;
		}
        public void stop()
        {
            stopping = true;

            lock(syncObj) {
                ar.Set();
            }
        }
    }
}

using System;
using System.Collections.Concurrent;
using System.Timers;
using Timer = System.Timers.Timer;

namespace AlroVik
{
	internal class ScheduledTask
	{
		internal readonly Action Action;
		internal Timer Timer;
		internal EventHandler TaskComplete;

		public ScheduledTask(Action action, int timeoutMs)
		{
			Action = action;
			Timer = new Timer { Interval = timeoutMs, AutoReset = false };
			Timer.Elapsed += TimerElapsed;
		}

		private void TimerElapsed(object sender, ElapsedEventArgs e)
		{
			// AutoReset is off, so the timer ticks once and the action runs once. This handler runs
			// on a thread-pool thread, not the UI thread.
			Timer.Stop();
			Timer.Elapsed -= TimerElapsed;
			Timer = null;
			try
			{
				Action();
			}
			finally
			{
				// The timer swallows an exception from the action; the task is still removed.
				TaskComplete(this, EventArgs.Empty);
			}
		}
	}
	internal class Scheduler
	{
		private readonly ConcurrentDictionary<Action, ScheduledTask> _scheduledTasks = new ConcurrentDictionary<Action, ScheduledTask>();
		protected void Execute(Action action, int timeoutMs)
		{
			var task = new ScheduledTask(action, timeoutMs);
			task.TaskComplete += RemoveTask;
			// TryAdd fails for an action that is already scheduled; the new task still runs but is
			// not tracked.
			_scheduledTasks.TryAdd(action, task);
			task.Timer.Start();
		}

		private void RemoveTask(object sender, EventArgs e)
		{
			var task = (ScheduledTask)sender;
			task.TaskComplete -= RemoveTask;
			ScheduledTask ignored;
			_scheduledTasks.TryRemove(task.Action, out ignored);
		}
	}
}

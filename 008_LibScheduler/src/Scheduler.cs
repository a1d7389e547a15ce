using System;
using System.Collections;
using System.Threading;

namespace LibScheduler
{
	/// <summary>
	/// All list changes and timer rearming happen under lock(this). Run takes the same lock.
	/// </summary>
	public class Scheduler
	{
		public ArrayList taskList = new ArrayList();
		
		public Scheduler()
		{
		} // public Scheduler()
		
		public void Add(LibScheduler.Schedulable obj)
		{
			lock(this)
			{
				taskList.Add(obj);
				CalculateNextTop();
			}
		} // void Add(Schedulable obj)
		
		public void Remove(LibScheduler.Schedulable obj)
		{
			lock(this)
			{
				taskList.Remove(obj);
				CalculateNextTop();
			}
		} // void Remove(Schedulable obj)
		
		~Scheduler()
		{
			Stop();
		} // ~Scheduler()
		
		public void CalculateNextTop()
		{
			// With an empty list the old timer is kept but fires nothing: its item was removed.
			if (taskList.Count == 0) { m_state.obj = null; return; }
			
			m_state.scheduler = this;
			m_state.m_stop = false;
			
			if (m_state.m_timer != null)
			{
				m_state.m_timer.Dispose();
				m_state.m_timer = null;
			}
			
			DateTime best = DateTime.MaxValue;
			m_state.obj = null;
			foreach (Schedulable i in taskList)
			{
				DateTime tmp = i.Next(false);
				// The <= means that on ties the later item in the list wins. An undated item
				// returns tick zero, so it wins and fires at once.
				if (tmp <= best)
				{
					best = tmp;
					m_state.obj = i;
				}
			}
			
			TimerCallback TimerCB = new TimerCallback(Run);
			TimeSpan span = best - DateTime.Now;
			// Past-due items fire immediately instead of getting a negative due time.
			if (span.TotalMilliseconds <= 0)
			{
				m_state.m_timer = new Timer(TimerCB, m_state, 0, Timeout.Infinite);
			}
			else
			{
				// A delay longer than about 24.8 days is armed for that long; Run then finds the
				// item not yet due and rearms.
				m_state.m_timer = new Timer(
					TimerCB,
					m_state,
					(Int32)Math.Min(span.TotalMilliseconds, Int32.MaxValue),
					Timeout.Infinite
				);
			}
		} // void CalculateNextTop()
		
		public void Stop()
		{
			lock (this)
			{
				taskList.Clear();
				// A pending callback sees this flag and returns without firing or rearming.
				m_state.m_stop = true;
			}
		} // void Stop()
		

		volatile TimerState m_state = new TimerState();
		
		private class TimerState
		{
			public Scheduler scheduler = null;
			public Boolean m_stop = false;
			public Timer m_timer = null;
			public Schedulable obj = null;
		}
		
		private void Run(Object state)
		{
			TimerState _state = (TimerState) state;
			lock(this)
			{
				if (_state.m_timer != null)
				{
					_state.m_timer.Dispose();
					_state.m_timer = null;
				}
				if (_state.m_stop)
				{
					return;
				}
				// An Add made from OnTop selects anew, so the item that fires is kept here; a timer
				// left over from such an Add finds its item not yet due and only rearms.
				Schedulable obj = _state.obj;
				if (obj != null && obj.Next(false) <= DateTime.Now)
				{
					// The item fires while the lock is held, so a slow OnTop delays Add, Remove
					// and Stop.
					obj.Throw();
					
					if (obj.IsRemovable())
					{
						_state.scheduler.taskList.Remove(obj);
					}
					else
					{
						obj.Next(true);
					}
				}
				if (_state.scheduler != null)
				{
					_state.scheduler.CalculateNextTop();
				}
			}
		}
	} // public class Scheduler
} // namespace LibScheduler

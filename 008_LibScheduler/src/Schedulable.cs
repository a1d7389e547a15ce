/*
 * Stores when an item is next due and how often it repeats, and raises its OnTop when Throw is
 * called. A zero date means no date is set, and a zero frequency means the item fires once.
 */
using System;

namespace LibScheduler
{
	public class Schedulable
	{
		private static DateTime dateNoDate = new DateTime(0);
		private static TimeSpan timeNoTime = new TimeSpan(0);

		protected DateTime date = dateNoDate;
		protected TimeSpan frequency = timeNoTime;
		
		protected String name = null;

		public Schedulable()
		{
			// Subscribing the virtual OnTop to the private event makes Throw reach any override.
			m_top += new OnTopDelegate(OnTop);
			name = "";
		} // public Schedulable()
		
		public void SetDate(DateTime time)
		{
			date = time;
			frequency = timeNoTime;
		} // void SetDate(DateTime time)
		
		public void SetDelay(TimeSpan delay)
		{
			date = DateTime.Now + delay;
			frequency = timeNoTime;
		} // void SetDelay(TimeSpan delay)
		
		public void SetFrequency(TimeSpan freq)
		{
			date = DateTime.Now;
			frequency = freq;
		}
		
		public void SetFrequency(DateTime time, TimeSpan freq)
		{
			date = time;
			frequency = freq;
		}
		
		/// <summary>
		/// With date 10:00 and frequency 5 minutes, Next(true) moves the date to 10:05 and returns
		/// it, while Next(false) returns 10:00 unchanged.
		/// </summary>
		public DateTime Next(Boolean update)
		{
			if (date != dateNoDate)
			{
				if (update && frequency != timeNoTime)
				{
					date += frequency;
				} // if (update)
				return date;
			} // if (date != dateNoDate)
			return dateNoDate;
		} // DateTime Next(Boolean update)
		
		public Boolean IsRemovable()
		{
			// Any set frequency makes the item repeat, so only one-shot items are removable.
			return frequency == timeNoTime;
		} // Boolean IsRemovable()
		
		delegate void OnTopDelegate();
		
		private event OnTopDelegate m_top = null;
		
		public void Throw()
		{
			if (m_top != null) m_top();
		} // void Throw()
		
		public virtual void OnTop()
		{
		} // void OnTop()
		
		public String Name
		{
			get { return this.name; }
			set { this.name = value; }
		}
	} // public class Schedulable
} // namespace LibScheduler

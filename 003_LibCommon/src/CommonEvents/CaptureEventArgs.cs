/*
 * Holds one captured event: the module it came from, an integer id, a name, a timestamp and an
 * argument array. All of these are set once in the constructor and exposed through read-only
 * properties. CaptureEventHandler is the delegate shape that subscribers use.
 */
using System;
using System.Reflection;

namespace CommonEvents
{
	public delegate void CaptureEventHandler(
		object s, CaptureEventArgs e
		);
	
	public sealed class CaptureEventArgs : EventArgs
	{
		private Module module;
		private int id;
		private string name;
		private System.DateTime date;
		private object[] args;

		public CaptureEventArgs(
			Module module,
			int id,
			string name,
			System.DateTime date,
			object[] args
			)
		{
			this.module = module;
			this.id = id;
			this.name = name;
			this.date = date;	//all time done coming as parameter to ensure global identity
			this.args = args;
		}

		public string Name
		{
			get {
				return name;
			}
		}

		public System.DateTime Date
		{
			get {
				return date;
			}
		}

		public Module Module
		{
			get {
				return module;
			}
		}

		public int Id
		{
			get {
				return id;
			}
		}

		public object[] Args
		{
			// Returns the stored array itself, so a caller that changes its elements changes them
			// for every holder of this event.
			get {
				return args;
			}
		}
	}
}

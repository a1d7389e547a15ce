using System;
using System.IO;
using System.Windows.Forms;

namespace Capturer
{
	public sealed class Program
	{
		[STAThread]
		public static void Main()
		{
			// TestExplorer.Build hands the compiler the script libraries by bare name
			// ("LibWeb.dll"), which it looks for in the current folder: the program's own.
			Directory.SetCurrentDirectory(Path.GetDirectoryName(Application.ExecutablePath));
			Application.Run(new MainForm());
		}
	}
}

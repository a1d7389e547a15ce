using System;
using System.Runtime.InteropServices;

namespace LibWeb
{
	/// <summary>
	/// Wininetwrapper for Http options.
	/// </summary>
	internal sealed class Wininetwrapper
	{
		// The following are some of the more common options you can set/query:

		/// <summary>
		/// This value tells Wininet to refresh the currently displayed page
		/// </summary>
		public const int INTERNET_OPTION_REFRESH = 37;

		/// <summary>
		/// This value tells Wininet to reload its internet settings from the registry
		/// </summary>
		public const int INTERNET_OPTION_SETTINGS_CHANGED = 39;

		/// <summary>
		/// This value tells Wininet that the application is terminating a connection to the browser
		/// </summary>
		public const int INTERNET_OPTION_END_BROWSER_SESSION = 42;

		/// <summary>
		/// BYPASS_EDITED_ENTRY determines the way WinInet caches POST results. If this option is set to TRUE then WinInet always sends a POST request if POST results need to be cached.
		/// </summary>
		public const int INTERNET_OPTION_BYPASS_EDITED_ENTRY = 64;

		// DLL to be called
		[DllImport("Wininet.dll")]
		public extern static int InternetQueryOption(IntPtr hInternet, int dwOption, IntPtr buffer, ref int dwBufferLength);

		/// <summary>
		/// hInternet IntPtr.Zero applies the option process-wide rather than to one handle.
		/// </summary>
		[DllImport("Wininet.dll")]
		public extern static int InternetSetOption(IntPtr hInternet, int dwOption, IntPtr buffer, int dwBufferLength);

		public Wininetwrapper()
		{
		}

		public static bool InternetSetOption(int dwOption, int option)
		{
			// Allocate memory
			IntPtr ipb = IntPtr.Zero;
			// Options set through this overload are 32-bit values, so a 4-byte buffer is used.
			int dwLen = 4;
			ipb = Marshal.AllocHGlobal(dwLen);
			Marshal.WriteInt32(ipb, option);

			// Call DLL
			int returnValue = InternetSetOption(IntPtr.Zero, dwOption, ipb, dwLen);

			// The buffer is freed right after the call; an exception from the call would leak it.
			Marshal.FreeHGlobal(ipb);

			return Convert.ToBoolean(returnValue);
		}

		/// <summary>
		/// Used for notification options such as SETTINGS_CHANGED and REFRESH that take no buffer.
		/// </summary>
		public static bool InternetSetOption(int dwOption)
		{
			// Call DLL
			int returnValue = InternetSetOption(IntPtr.Zero, dwOption, IntPtr.Zero, 0);

			return Convert.ToBoolean(returnValue);
		}

		public static bool InternetQueryOption(int dwOption, ref int option)
		{
			// Allocate memory
			IntPtr ipb = IntPtr.Zero;
			// The first call with a zero length only reports the required size in dwLen.
			int dwLen = 0;

			// The caller of the InternetQueryOption function does not allocate the buffer
			// for the return data associated with dwOption until this function returns the size,
			// in bytes, of the required buffer.
			// This is done with a very special call to InternetQueryOption, where the dwBufferLength
			// parameter is equal to NULL (well, 0 really).
			InternetQueryOption(IntPtr.Zero, dwOption, ipb, ref dwLen);

			// dwLen now holds the size from the first call; ReadInt32 below assumes it is at least
			// 4 bytes.
			ipb = Marshal.AllocHGlobal(dwLen);

			// Call DLL
			int returnValue = InternetQueryOption(IntPtr.Zero, dwOption, ipb, ref dwLen);
			// The value is read even if the call failed; the return value only reports success.
			option = Marshal.ReadInt32(ipb);

			Marshal.FreeHGlobal(ipb);

			return Convert.ToBoolean(returnValue);
		}
	}
}

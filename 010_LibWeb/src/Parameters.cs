using System;
using Microsoft.Win32;

namespace LibWeb
{
	/// <summary>
	/// Parameters class members need to be modified for navigating  in silent model 
	/// and a POST Method. SetParameters and UnSetParameters must be used in pair.
	/// </summary>
	internal sealed class Parameters
	{
		/// <summary>
		/// Reference count shared by all WebPlayer instances; settings are restored only when the
		/// last one unsets.
		/// </summary>
		static int m_counter = 0;

		static bool m_bBypassEditedEntry = false;
		static string m_strDisableScriptDebugger = String.Empty;

		public Parameters()
		{
		}

		public static void SetParameters()
		{
			// Only the first instance saves the settings and changes them, so the values restored
			// by the last UnSetParameters are the ones found before any instance.
			if (++m_counter > 1)
				return;
			SetBypassEditedEntry();
			SetDisableScriptDebugger();
			// WinInet reads the changed settings only after it is told they changed and refreshed.
			OptionsChanged();
		}

		public static void UnSetParameters()
		{
			--m_counter;

			// A count that drops below zero never restores, so each SetParameters needs exactly
			// one matching UnSetParameters.
			if (m_counter == 0)
			{
				RestoreBypassEditedEntry();
				RestoreDisableScriptDebugger();
				OptionsChanged();
			}
		}

		private static void SetBypassEditedEntry()
		{
			// Get Current BypassEditedEntry info.
			int option = 0;
			Wininetwrapper.InternetQueryOption(Wininetwrapper.INTERNET_OPTION_BYPASS_EDITED_ENTRY, ref option);
			// The saved value is what RestoreBypassEditedEntry writes back, turning the option off
			// again if it was off.
			m_bBypassEditedEntry = Convert.ToBoolean(option);

			// Set BypassEditedEntry.
			if (!m_bBypassEditedEntry)
			{
				// With the option on, WinInet resends a POST instead of prompting about cached
				// POST results.
				Wininetwrapper.InternetSetOption(Wininetwrapper.INTERNET_OPTION_BYPASS_EDITED_ENTRY, 1);
			}
		}

		private static void RestoreBypassEditedEntry()
		{
			// Restore BypassEditedEntry.
			int option = Convert.ToInt32(m_bBypassEditedEntry);
			Wininetwrapper.InternetSetOption(Wininetwrapper.INTERNET_OPTION_BYPASS_EDITED_ENTRY, option);
		}

		private static void OptionsChanged()
		{
			// Notify of option changes
			Wininetwrapper.InternetSetOption(Wininetwrapper.INTERNET_OPTION_SETTINGS_CHANGED);
			Wininetwrapper.InternetSetOption(Wininetwrapper.INTERNET_OPTION_REFRESH);
		}

		private static void SetDisableScriptDebugger()
		{
			// Get current DisableScriptDebugger info.
			RegistryKey regCU = Registry.CurrentUser;
			if (regCU != null)
			{
				RegistryKey regSoftware = regCU.OpenSubKey("Software");
			
				if (regSoftware != null)
				{
					RegistryKey regMicrosoft = regSoftware.OpenSubKey("Microsoft");
					
					if (regMicrosoft != null)
					{
						RegistryKey regIE = regMicrosoft.OpenSubKey(@"Internet Explorer");

						if (regIE != null)
						{
							RegistryKey regMain = regIE.OpenSubKey("Main", true);
						
							if (regMain != null)
							{
								// The previous value is saved as a string; null means the value
								// did not exist.
								m_strDisableScriptDebugger = (string)regMain.GetValue("Disable Script Debugger");

								// Set DisableScriptDebugger option.
								regMain.SetValue("Disable Script Debugger", "yes");
							}
						}
					}
				}
			}
		}

		private static void RestoreDisableScriptDebugger()
		{
			// If no value existed before, nothing is restored and "yes" stays in the registry.
			if (!String.IsNullOrEmpty(m_strDisableScriptDebugger))
			{
				// Restore DisableScriptDebugger option.
				RegistryKey regCU = Registry.CurrentUser;
				if (regCU != null)
				{
					RegistryKey regSoftware = regCU.OpenSubKey("Software");
			
					if (regSoftware != null)
					{
						RegistryKey regMicrosoft = regSoftware.OpenSubKey("Microsoft");
					
						if (regMicrosoft != null)
						{
							RegistryKey regIE = regMicrosoft.OpenSubKey(@"Internet Explorer");

							if (regIE != null)
							{
								RegistryKey regMain = regIE.OpenSubKey("Main", true);
						
								if (regMain != null)
								{
									regMain.SetValue("Disable Script Debugger", m_strDisableScriptDebugger);
								}
							}
						}
					}
				}
			}
		}
	}
}

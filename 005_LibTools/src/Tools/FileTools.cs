using System;
using System.Diagnostics;
using System.IO;

namespace Tools
{
	/// <summary>
	/// Classe permettant diverses tâches liées aux fichiers
	/// </summary>
	public sealed class FileTools
	{
		/// <summary>
		/// The switch level comes from the "AppSwitch" entry in the application configuration; when
		/// that entry is absent the level is Off and no trace message here is written.
		/// </summary>
		private static TraceSwitch mySwitch = new TraceSwitch("AppSwitch", "Injector");

		/// <summary>
		/// Constructeur
		/// </summary>
		public FileTools()
		{
		}

		/// <summary>
		/// Méthode permettant de récupèrer le contenu d'un fichier
		/// </summary>
		/// <param name="fileName">Nom du fichier</param>
		/// <returns>Contenu du fichier</returns>
		public static string GetFileContent(string fileName)		
		{
			// A null fileName throws here, before any trace, while an empty name or a missing file
			// returns an empty string.
			if (fileName.Length > 0 && File.Exists(fileName))			
			{
				StreamReader streamReader	= null;
				string contents = string.Empty;
				try
				{
					streamReader = new StreamReader(fileName);
					// Reading errors are caught and traced, so the caller gets an empty string and
					// cannot tell an unreadable file from an empty one.
					contents = streamReader.ReadToEnd().Trim();
				}
				catch(Exception ex)
				{					
					Trace.WriteLineIf(mySwitch.TraceError, "An exception occurred while reading the code from the script file: "+ex.Message);
				}
				finally
				{
					if (streamReader != null)
						streamReader.Close();
				}
				if (contents.Length == 0)				
				{					
					Trace.WriteLineIf(mySwitch.TraceInfo, "Script file "+fileName+" is empty.");
				}					
				return contents;
			}			
			Trace.WriteLineIf(mySwitch.TraceInfo, "Script file "+fileName+" does not exist.");
			return string.Empty;
		}
	}
}

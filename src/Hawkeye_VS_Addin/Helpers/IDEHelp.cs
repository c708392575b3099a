/*
 * Static helpers that link the Visual Studio extension to the IDE and to the external Hawkeye
 * program. They open a file at a line through the DTE automation model, show a file in Explorer,
 * read Hawkeye's install folder from the registry, check for the install and the running process
 * with Yes/No prompts, and read the active editor's selection and file path. The methods share no
 * state; each one fetches the services it needs. GetAppPath returns an empty string when nothing
 * is found, and ValidateInstall and ValidateProcess treat that as "not installed".
 */
using CommandCodeWindowContextMenu;
using EnvDTE;
using EnvDTE80;
using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.Shell.Interop;
using Microsoft.VisualStudio.TextManager.Interop;
using System;
using System.Diagnostics;
using System.IO;
using System.Windows;
using Process = System.Diagnostics.Process;

namespace Microsoft.Hawkeye_VS_Addin
{
	public class IDEHelp
	{
		/// <summary>
		/// Opens the file and moves the caret to the given line. It returns silently when DTE is
		/// unavailable or filename is null. Forward slashes become the platform separator, so
		/// "C:/src/a.cs" is checked as "C:\src\a.cs".
		/// </summary>
		public static void OpenFileInProject(string filename, int line)
		{
			DTE DTE = Package.GetGlobalService(typeof(SDTE)) as DTE;
			if (DTE == null)
			{
				return;
			}

			if (filename == null)
			{
				return;				
			}

			char directorySeparatorChar = Path.DirectorySeparatorChar;
			char altDirectorySeparatorChar = Path.AltDirectorySeparatorChar;

			String convertedFileName = filename;
			if (filename.IndexOf(altDirectorySeparatorChar, 0) != -1)
			{
				convertedFileName = filename.Replace(altDirectorySeparatorChar, directorySeparatorChar);
			}

			if (!System.IO.File.Exists(convertedFileName))
			{
				MessageBox.Show("File does not exist anymore on disc, run reload to remove it");
				return;
			}
			try
			{
				if (DTE.Solution.FindProjectItem(convertedFileName) != null)
				{
					DTE.ItemOperations.OpenFile(convertedFileName, EnvDTE.Constants.vsViewKindPrimary);
					// A line of 0 for a solution item means the caret's current line, so GotoLine
					// then selects that line in place.
					if (line == 0)
					{
						line = ((TextSelection)DTE.ActiveDocument.Selection).CurrentLine;
					}

					((TextSelection)DTE.ActiveDocument.Selection).GotoLine(line, true);
				}
				else
				{
					// Files outside the solution are opened too, but here line is passed on
					// unchanged, including 0.
					DTE.ItemOperations.OpenFile(convertedFileName, EnvDTE.Constants.vsViewKindPrimary);
					if (DTE.ActiveDocument.Selection != null)
					{						
						((TextSelection)DTE.ActiveDocument.Selection).GotoLine(line, true);
					}
				}
			}
			catch (Exception exception)
			{
				// Failures from opening or navigating are written to the Application event log as
				// Information with event id 11, category 1, and are not rethrown.
				using (EventLog eventLog = new EventLog("Application"))
				{
					eventLog.Source = "Application";
					eventLog.WriteEntry("String existed for exist check but has since been removed -" + exception.ToString(),
						EventLogEntryType.Information, 11, 1);
				}
			}
		}

		public static void OpenFileLocation(string filename)
		{
			// The path goes through Uri, so Explorer receives the Uri's string form; a relative
			// path makes this constructor throw.
			var fileuri = new Uri(filename);
			var cmd = string.Format("/select, \"{0}\"", fileuri);
			System.Diagnostics.Process.Start(new ProcessStartInfo
			{
				FileName = "explorer",
				Arguments = cmd
			});
		}

		public static string GetAppPath(string productName)
		{
			// Opens the 64-bit view but reads under Wow6432Node. It returns an empty string when
			// the key or its Install_Dir value is missing.
			Microsoft.Win32.RegistryView registryView = Microsoft.Win32.RegistryView.Registry64;
			using (Microsoft.Win32.RegistryKey? hklm = Microsoft.Win32.RegistryKey.OpenBaseKey(Microsoft.Win32.RegistryHive.LocalMachine, registryView))
			using (Microsoft.Win32.RegistryKey? subkey = hklm.OpenSubKey("SOFTWARE\\Wow6432Node\\" + productName))
			{
				if (subkey == null)
				{
					return "";
				}
				else
				{					
					return subkey.GetValue("Install_Dir")?.ToString() ?? "";
				}
			}
		}

		/// <summary>
		/// An empty path counts as not installed. The user is offered the download, and the method
		/// returns false whatever the answer.
		/// </summary>
		public static bool ValidateInstall(string installPath)
		{
			if (installPath.Length == 0)
			{
				if (MessageBox.Show(
					"Hawkeye is not installed on the system, do you want to download it from the site?",
					"Information",
					MessageBoxButton.YesNo,
					MessageBoxImage.Information) == MessageBoxResult.Yes)
				{
					System.Diagnostics.Process.Start(Hawkeye_Viewer.DownloadHawkeyeLink);
				}
				return false;
			}

			return true;
		}

		/// <summary>
		/// Returns true only while a process named Hawkeye runs. It stays silent when
		/// allowErrorMessage is false, and returns false even after starting Hawkeye, so callers
		/// must check again.
		/// </summary>
		public static bool ValidateProcess(string installPath, bool allowErrorMessage)
		{
			Process[] processes = Process.GetProcessesByName("Hawkeye");
			if (processes.Length == 0)
			{				
				if (allowErrorMessage == false) {
					return false;
				}

				if (installPath.Length == 0)
				{
					if (MessageBox.Show(
						"Hawkeye is not installed on the system, do you want to download it from the site?",
						"Information",
						MessageBoxButton.YesNo,
						MessageBoxImage.Information) == MessageBoxResult.Yes)
					{
						System.Diagnostics.Process.Start(Hawkeye_Viewer.DownloadHawkeyeLink);
					}
				}
				else if (MessageBox.Show(
					"Hawkeye is not started on the system, do you want us to start it for you?",
					"Error",
					MessageBoxButton.YesNo,
					MessageBoxImage.Error) == MessageBoxResult.Yes)
				{
					ProcessHelper.StartProcessWithParameters(installPath, "", true);
				}				
				return false;
			}

			return true;
		}

		public static TextViewSelection GetSelection(IServiceProvider serviceProvider)
		{
			IVsTextManager textManager = serviceProvider.GetService(typeof(SVsTextManager)) as IVsTextManager;
			IVsTextView view;
			textManager.GetActiveView(1, null, out view);

			// Start and end come straight from the view; the text is whatever the view reports as
			// selected.
			view.GetSelection(out int startLine, out int startColumn, out int endLine, out int endColumn);
			var start = new TextViewPosition(startLine, startColumn);
			var end = new TextViewPosition(endLine, endColumn);

			view.GetSelectedText(out string text);

			return new TextViewSelection(start, end, text);
		}
		public static string GetActiveFilePath(IServiceProvider serviceProvider)
		{
			// The DTE service is cast to DTE2, and the active document's full path is returned.
			DTE2? dte = serviceProvider.GetService(typeof(DTE)) as DTE2;
			return dte.ActiveDocument.FullName;
		}
	}

}

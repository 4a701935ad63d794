/*
 * Records unhandled exceptions as text log files in a folder under the app's personal storage and
 * posts them to an upload endpoint. Init stores the package name, makes sure the folder exists,
 * uploads any logs left from earlier runs, and then subscribes to the AppDomain
 * unhandled-exception event. On a crash, the exception chain is formatted with a UTC timestamp,
 * written to a uniquely named .log file, and another upload pass is started. A file is deleted
 * only after its upload completes, so logs whose upload fails stay on disk for a later pass. Init
 * must run first, because the package name it stores feeds both the version lookup and the upload
 * query.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;
using System.Net;
using Android.Content.PM;
using System.Threading.Tasks;
using Android.OS;
using Java.Util;
using Java.Util.Regex;
using Android.App;

namespace lansavik.WorkshopAssistant.Droid.Platform
{
	internal class CrashManager
	{
		private const String CRASH_LOG_PATH = "CrashLogs";

		private static string CrashLogPath
		{
			get
			{
				return Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal), CRASH_LOG_PATH);
			}
		}

		/// <summary>
		/// Set only by Init. HandleCrashDumpUpload reads it for the package-info lookup and for the
		/// query string.
		/// </summary>
		private static string m_strPackageName;

		public static void Init(string strPackageName)
		{
			m_strPackageName = strPackageName;

			try
			{
				// If the crash reporting folder doesn't exist then create it
				if (!System.IO.Directory.Exists(CrashLogPath))
				{
					// Failures here are swallowed. Later writes and reads against the folder then
					// fail inside their own catch blocks.
					System.IO.Directory.CreateDirectory(CrashLogPath);
				}
			}
			catch
			{
			}

			// Upload any logs we already have stored
			UploadLogs();

			// Set up the global unhandled expection event
			System.AppDomain.CurrentDomain.UnhandledException += HandleExceptions;
		}

		private static void HandleExceptions(object sender, UnhandledExceptionEventArgs e)
		{
			// The log goes to disk before the upload starts, so the report still exists if the
			// upload never finishes.
			WriteCrashLog(FormatException(e.ExceptionObject));

			UploadLogs();
		}

		private static string FormatException(Object objException)
		{
			StringBuilder sbLog = new StringBuilder();
			sbLog.AppendLine("Timestamp: " + System.DateTime.UtcNow.ToString("yyyy/MM/dd HH:mm:ss.fffff"));

			FormatException(0, sbLog, objException);

			return sbLog.ToString();
		}

		/// <summary>
		/// Recursive: each inner exception is indented four more spaces, so the outer is at 0, the
		/// first inner at 4 and the next at 8. An object that is neither a .NET nor a Java
		/// exception gets only its Type line.
		/// </summary>
		private static void FormatException(int intIndent, StringBuilder sbLog, Object objException)
		{
			sbLog.AppendLine(new String(' ', intIndent) + "Type: " + objException.GetType().Name);

			if (objException is System.Exception)
			{
				// Normal exception so just extract what we need
				sbLog.AppendLine(new String(' ', intIndent) + "Message: " + ((Exception)objException).Message);
				if (((Exception)objException).StackTrace != null)
				{
					sbLog.AppendLine(new String(' ', intIndent) + "Stack Trace:");
					// The trace is appended as-is, with no added line break after it.
					sbLog.Append(((Exception)objException).StackTrace);
				}

				// If there is an inner exception then handle that as well
				if (((Exception)objException).InnerException != null)
				{
					sbLog.AppendLine(new String(' ', intIndent) + "Inner Exception:");
					FormatException(intIndent + 4, sbLog, ((Exception)objException).InnerException);
				}
			}
			else if (objException is Java.Lang.Exception)
			{
				// Need to use Java handling to get stack trace and inner exception
				sbLog.AppendLine(new String(' ', intIndent) + "Message: " + ((Java.Lang.Exception)objException).Message);
				if (((Java.Lang.Exception)objException).StackTrace != null)
				{
					sbLog.AppendLine(new String(' ', intIndent) + "Stack Trace:");
					sbLog.Append(((Java.Lang.Exception)objException).StackTrace);
				}

				// If there is an inner exception then handle that as well
				if (((Java.Lang.Exception)objException).InnerException != null)
				{
					sbLog.AppendLine(new String(' ', intIndent) + "Inner Exception:");
					FormatException(intIndent + 4, sbLog, ((Java.Lang.Exception)objException).InnerException);
				}
			}
		}

		private static void WriteCrashLog(string strLines)
		{
			try
			{
				// Always write a crash log file
				System.IO.File.WriteAllText(Path.Combine(CrashLogPath, Guid.NewGuid().ToString().Replace("{", "").Replace("}", "").Replace("-", "")) + ".log", strLines);
			}
			catch
			{
			}
		}

		private static async void UploadLogs()
		{
			try
			{
				// Picks up every .log file in the folder, including files from earlier runs.
				string[] strFiles = Directory.GetFiles(CrashLogPath, "*.log");

				if (strFiles != null && strFiles.Length > 0)
				{
					List<Task> lstTasks = new List<Task>();

					foreach (string strFile in strFiles)
					{
						// All uploads start at once and run concurrently, and WhenAll waits for
						// every one of them.
						lstTasks.Add(HandleCrashDumpUpload(strFile));
					}

					await Task.WhenAll(lstTasks);
				}
			}
			catch
			{
			}
		}

		private static async Task HandleCrashDumpUpload(string strFile)
		{
			try
			{
				PackageInfo pPackageInfo = Application.Context.PackageManager.GetPackageInfo(m_strPackageName, 0);

				// The query carries the package name, the LongVersionCode, and the manufacturer
				// and model joined by a space, each one escaped.
				Uri uriUpload = new Uri(new Uri("http://www.updates.example/AndroidUpdate/"), string.Format("UploadLog.ashx?package={0}&version={1}&type={2}", Uri.EscapeDataString(m_strPackageName), Uri.EscapeDataString(pPackageInfo.LongVersionCode + ""), Uri.EscapeDataString(Build.Manufacturer + " " + Build.Model)));

				string strLog = FormatForUpload(File.ReadAllText(strFile));

				using (WebClient wcClient = new WebClient())
				{
					wcClient.Encoding = Encoding.UTF8;

					await wcClient.UploadStringTaskAsync(uriUpload, strLog);
				}

				// Reached only after the awaited upload returns. Any exception before this point
				// skips the delete and keeps the file.
				File.Delete(strFile);
			}
			catch
			{
			}
		}

		private static string FormatForUpload(string strInput)
		{
			// Normalises line endings by dropping every CR and turning each LF into CRLF, so
			// "a\r\nb\nc" becomes "a\r\nb\r\nc".
			return strInput.Replace("\r", "").Replace("\n", "\r\n");
		}
	}
}

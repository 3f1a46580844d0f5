/*
 * Starts the Windows Forms application as a single instance guarded by a mutex named after the
 * product. Only the process that takes the mutex runs MainForm. Passing /dbg sends Trace output to
 * debug.log in the application data folder. Settings are saved only after the form loop ends
 * without an exception.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using ClipClop.Model;
using ClipClop.View;

namespace ClipClop
{
	internal static class Program
	{
		/// <summary>
		/// アプリケーションのメイン エントリ ポイントです。
		/// </summary>
		[STAThread]
		private static void Main()
		{
			Mutex mutex = new Mutex(false, Application.ProductName);
			// A zero timeout returns at once, so a second instance skips straight to closing its
			// handle.
			if (mutex.WaitOne(0, false))
			{
				Application.EnableVisualStyles();
				Application.SetCompatibleTextRenderingDefault(false);
				StreamWriter streamWriter = null;
				string[] commandLineArgs = Environment.GetCommandLineArgs();
				foreach (string s in commandLineArgs)
				{
					if (s.Equals("/dbg"))
					{
						Directory.CreateDirectory(AplSetting.APP_DATA_FOLDER_);
						streamWriter = new StreamWriter(Path.Combine(AplSetting.APP_DATA_FOLDER_, "debug.log"));
						streamWriter.AutoFlush = true;
						Trace.Listeners.Add(new TextWriterTraceListener(TextWriter.Synchronized(streamWriter), "LogFile"));
						Trace.WriteLine($"{DateTime.Now} {Application.ProductName} ver={Application.ProductVersion} start");
					}
				}
				try
				{
					Application.Run(new MainForm());
				}
				catch (Exception ex)
				{
					// The exception message is also written to the debug log before the writer
					// closes and the exception propagates.
					if (streamWriter != null)
					{
						streamWriter.WriteLine(ex.Message);
						streamWriter.Close();
					}
					throw ex;
				}
				Properties.Settings.Default.Save();
			}
			// Keeps the mutex reachable, so it is not collected while the form runs.
			GC.KeepAlive(mutex);
			mutex.Close();
		}
	}
}

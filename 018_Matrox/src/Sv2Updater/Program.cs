/*
 * Runs two MatroxCommon setup calls, then loads the Windows Forms UI, and writes any exception to
 * a log file next to the executable and to the console.
 */
using log4net;
using Matrox;
using System;
using System.IO;
using System.Windows.Forms;

namespace Sv2Updater
{
	static class Program
	{
		/// <summary>
		/// The main entry point for the application.
		/// </summary>
		[STAThread]
		private static void Main(string[] commandLine)
		{
			try
			{
				MatroxCommon.FixCurrentDirectory();
				MatroxCommon.UnblockFiles();
				WindowsFormsLoader.Load(commandLine);
			}
			catch (Exception ex)
			{
				// The log path swaps ".exe" for ".log", so "Sv2Updater.exe" gives
				// "Sv2Updater.log", and each failure is appended.
				StreamWriter sw = File.AppendText(Application.ExecutablePath.Replace(".exe", ".log"));
				sw.WriteLine(ex.ToString());
				sw.Close();
				Console.WriteLine("");
				Console.WriteLine("An error occurred while attempting to load the user interface:" + ex.ToString());
				Console.WriteLine("");
			}
		}
	}
}

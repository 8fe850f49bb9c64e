using System;
using System.Windows.Forms;

namespace Sv2Updater
{
	public static class WindowsFormsLoader
	{
		public static void Load(string[] commandLine)
		{
			Application.EnableVisualStyles();
			Application.SetCompatibleTextRenderingDefault(false);
			var updaterUI = new FirmwareUpdaterUI();
			foreach (var argument in commandLine)
			{
				// If we find the silent switch, hide the main UI from the taskbar.
				if (argument.StartsWith("/s"))
				{
					updaterUI.ShowInTaskbar = false;
					break;
				}
			}
			Application.Run(updaterUI);
		}
	}
}

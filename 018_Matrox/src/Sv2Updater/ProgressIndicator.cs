using log4net;
using System;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;

namespace Sv2Updater
{
	public class ProgressIndicator
	{
		public enum ProgressBarState
		{
			Normal = 1,
			Error = 2,
			Paused = 3
		}
		/// <summary>
		/// Sent as the bar colour, this restores the theme's default colour.
		/// </summary>
		const uint CLR_DEFAULT = 0xFF000000;
		const int WM_USER = 0x0400;
		// messages added in Windows Vista
		const int PBM_SETSTATE = WM_USER + 16;	// Set the current state of the progress bar
		const int PBM_SETBARCOLOR = WM_USER + 9;

		ProgressBar progressBar;

		public ProgressIndicator(ProgressBar bar)
		{
			progressBar = bar;
		}

		private ProgressIndicator()
		{
		}

		public int PercentComplete
		{ 
			get
			{
				int value = 0;
				try
				{
					value = progressBar.Value;
				}
				catch(Exception ex)
				{
					Log.Debug("Get PercentComplete threw an exception:", ex);
				}
				return value;
			}
			set
			{
				// The compare reads Value off the UI thread; equal values skip posting any update.
				if (value != progressBar.Value)
				{
					// Using Invoke can cause deadlocks, so use BeginInvoke.
					try
					{
						// BeginInvoke throws if the bar has no handle yet or is disposed; the
						// failure is only logged and the value is lost.
						progressBar.BeginInvoke(new MethodInvoker(() =>
						{
							SetProgressBarValue(value);
						}));
					}
					catch (Exception ex)
					{
						Log.Debug("Invoking SetProgressBarValue threw an exception:", ex);
					}
				}
			}
		}

		private void SetProgressBarValue(int value)
		{
			progressBar.Value = value;
			// Refresh and Update repaint at once instead of waiting for the message queue.
			progressBar.Refresh();
			progressBar.Update();
		}

		public void SetProgressBarState(ProgressBarState state)
		{
			// Using Invoke can cause deadlocks, so use BeginInvoke.
			try
			{
				progressBar.BeginInvoke(new MethodInvoker(() =>
				{
					SetState(state);
				}));
			}
			catch (Exception ex)
			{
				Log.Debug("Invoking SetState threw an exception:", ex);
			}
		}
		public void SetProgressBarColor(Color newColor)
		{
			// Using Invoke can cause deadlocks, so use BeginInvoke.
			try
			{
				progressBar.BeginInvoke(new MethodInvoker(() =>
				{
					SetColor(newColor);
				}));
			}
			catch (Exception ex)
			{
				Log.Debug("Invoking SetColor threw an exception:", ex);
			}
		}
		private void SetColor(Color newColor)
		{
			/*
			 * Setting progressbar's forecolor will not change the color of the old XP progressBar so
			 * use progressBar.ForeColor = System.Drawing.Color.SlateBlue; to change it on Visual Studio
			 */
			progressBar.ForeColor = newColor;
			// Under visual styles ForeColor is ignored, so the colour is also sent directly to the
			// native control.
			NativeMethods.SendMessage(progressBar.Handle, PBM_SETBARCOLOR, IntPtr.Zero, (IntPtr)unchecked((int)DotNetColorToProgressBarColor(newColor)));
		}
		uint DotNetColorToProgressBarColor(Color color)
		{
			// Transparent has no Win32 equivalent, so it maps to the default bar colour.
			if (color == Color.Transparent)
			{
				return CLR_DEFAULT;
			}
			return (uint)ColorTranslator.ToWin32(color);
		}

		private void SetState(ProgressBarState state)
		{
			// Don't use SetProgressBarState on the main bar because it won't work if we're not compiled in Windows 7.0 SDK.
			NativeMethods.SendMessage(progressBar.Handle, PBM_SETSTATE, (IntPtr)(int)state, (IntPtr)0);
		}

		protected static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
	}
}

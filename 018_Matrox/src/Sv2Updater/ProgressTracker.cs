using log4net;
using System;
using System.Windows.Forms;
using System.Collections.Generic;
using System.Threading;
using Matrox;
using static Matrox.MatroxSv2FirmwareComponents;
using System.Reflection;
using System.Drawing;

namespace Sv2Updater
{
	public class ProgressTracker
	{
		ProgressIndicator mainProgressIndicator;
		FlowLayoutPanel progressListContainer;
		int percentComplete = 0;
		List<DeviceProgressIndicatorControl> deviceProgressIndicatorControlList = new List<DeviceProgressIndicatorControl>();
		/// <summary>
		/// Static, so every tracker shares one lock; recursion is allowed so a thread holding it
		/// can enter again.
		/// </summary>
		static ReaderWriterLockSlim deviceProgressIndicatorControlListLocker = new ReaderWriterLockSlim(LockRecursionPolicy.SupportsRecursion);

		public ProgressTracker(ProgressBar mainProgressBar, FlowLayoutPanel container)
		{
			mainProgressIndicator = new ProgressIndicator(mainProgressBar);
			progressListContainer = container;
			Initialize();
		}

		private ProgressTracker()
		{
		}
		
		public void Initialize()
		{
			percentComplete = 0;
			mainProgressIndicator.PercentComplete = 0;
			// The container is the FlowLayoutPanel control in the UI.  We don't want to remove the controls from the
			// UI until the operation is finished, and we are ready to redraw the progress bars with new data.  This
			// function is called at the start of an operation (e.g. Perform Update), therefore we will wait until the
			// end of the operation (PerformWindowUpdate_FinishUpdate), and then redraw the progress bars with new strings
			// (e.g. from Update to Update OK).  Therefore this will drop all the controls.
			progressListContainer.Controls.Clear();
			// The list is cleared under the write lock so readers never iterate it mid-change.
			deviceProgressIndicatorControlListLocker.EnterWriteLock();
			deviceProgressIndicatorControlList.Clear();
			deviceProgressIndicatorControlListLocker.ExitWriteLock();
		}

		public void SelectItem(string identifier, bool selected)
		{
			deviceProgressIndicatorControlListLocker.EnterReadLock();
			foreach (DeviceProgressIndicatorControl control in deviceProgressIndicatorControlList)
			{
				if (control.Identifier == identifier)
				{
					control.IsSelected = selected;
					break;
				}
			}
			deviceProgressIndicatorControlListLocker.ExitReadLock();
		}

		public void ChangeIdentifier(string identifier, string newIdentifier)
		{
			deviceProgressIndicatorControlListLocker.EnterReadLock();
			foreach (DeviceProgressIndicatorControl control in deviceProgressIndicatorControlList)
			{
				if (control.Identifier == identifier)
				{
					control.Identifier = newIdentifier;
					break;
				}
			}
			deviceProgressIndicatorControlListLocker.ExitReadLock();
		}

		public int SelectedCount
		{
			get
			{
				int count = 0;
				deviceProgressIndicatorControlListLocker.EnterReadLock();
				foreach (DeviceProgressIndicatorControl control in deviceProgressIndicatorControlList)
				{
					if (control.IsSelected)
					{
						count++;
					}
				}
				deviceProgressIndicatorControlListLocker.ExitReadLock();
				return count;
			}
		}

		public void SetVersion(string identifier, string version)
		{
			deviceProgressIndicatorControlListLocker.EnterReadLock();
			foreach (DeviceProgressIndicatorControl control in deviceProgressIndicatorControlList)
			{
				if (control.Identifier == identifier)
				{
					control.Version = version;
					break;
				}
			}
			deviceProgressIndicatorControlListLocker.ExitReadLock();
		}

		public bool AddItem(string identifier, MatroxSv2Device device = null, UpdatePackageContents fileContents = null)
		{
			bool doAdd = true;

			// A read lock suffices because only fields of existing controls change; the list
			// itself is modified under the write lock.
			deviceProgressIndicatorControlListLocker.EnterReadLock();
			// See if we already have a bar with the specified identifier.
			foreach (DeviceProgressIndicatorControl control in deviceProgressIndicatorControlList)
			{
				if (control.Identifier == identifier)
				{
					// We already have a bar with the specified identifier.
					// Take this opportunity to update the device and file contents.
					control.Device = device;
					control.FileContents = fileContents;
					doAdd = false;
					break;
				}
			}
			deviceProgressIndicatorControlListLocker.ExitReadLock();

			if (doAdd)
			{
				// Controls must be created on the UI thread; Invoke blocks until the bar is in the
				// list, so a later UpdateItem finds it.
				progressListContainer.Invoke(new MethodInvoker(() =>
				{
					AddControlToContainer(identifier, device, fileContents);
				}));
			}

			return doAdd;
		}

		public void Update()
		{
			// An empty identifier matches no bar normally, so this only recomputes the overall
			// bar.
			UpdateItem(string.Empty, 0, string.Empty);
		}

		public void UpdateItem(string identifier, int percentComplete, string statusText)
		{
			// The count is read without the lock, so an empty list skips the division below.
			if (deviceProgressIndicatorControlList.Count > 0)
			{
				int count = 0;
				deviceProgressIndicatorControlListLocker.EnterReadLock();
				foreach (DeviceProgressIndicatorControl control in deviceProgressIndicatorControlList)
				{
					if (control.Identifier == identifier)
					{
						Color barColor = Color.FromArgb(0xc1,0xa3,0x00);		// Darker yellow
						// -1 leaves the bar's value and colour untouched, so only the status text
						// can change.
						if (percentComplete != -1)
						{
							if (percentComplete < -100)
							{
								// Sentinel value to specify a gray progress bar (while keeping a yellow label).
								barColor = Color.FromArgb(0x8d, 0x8f, 0x8d);
								// Values below -100 encode gray: -150 becomes Abs(-150 + 100) = 50
								// percent on a gray bar.
								percentComplete = Math.Abs(percentComplete + 100);
							}
							else if (percentComplete < 0)
							{
								// Values from -99 to -2 (and below -100's range boundary) mean
								// failure: -40 shows a red bar at 40 percent.
								barColor = Color.FromArgb(255, 0, 0);
								percentComplete = Math.Abs(percentComplete);
							}
							else if (percentComplete == 100)
							{
								barColor = Color.Green;
							}

							// Anything at or past 100 shows the status label and is clamped to 100
							// before it reaches the bar.
							if (percentComplete >= 100)
							{
								control.ShowStatusLabel(barColor, statusText);
								percentComplete = 100;
							}
							else
							{
								control.HideStatusLabel();
							}

							control.ProgressIndicator.PercentComplete = percentComplete;
							control.ProgressIndicator.SetProgressBarColor(barColor);
						}

						if (!String.IsNullOrWhiteSpace(statusText))
						{
							if (percentComplete == 100)
							{
								control.StatusText = statusText;
							}
						}
					}
					// Every bar counts toward the total, not only the one whose identifier
					// matched.
					if (control.ProgressIndicator != null)
					{
						count += control.ProgressIndicator.PercentComplete;
					}
				}
				int itemCount = deviceProgressIndicatorControlList.Count;
				deviceProgressIndicatorControlListLocker.ExitReadLock();
				if (itemCount == 0)
					return;

				// The overall bar is the integer mean of all bars: bars at 100, 50 and 0 give 150
				// / 3 = 50.
				count /= itemCount;
				if (count > 99)
				{
					// Avoid updaing the main progress indicator at 100%.  Set it to 99.
					// SetUpdateResult will do that when it is appropriate.
					count = 99;
				}
				this.percentComplete = count;
				mainProgressIndicator.PercentComplete = count;
			}
		}

		private void AddControlToContainer(string identifier, MatroxSv2Device device, UpdatePackageContents fileContents)
		{
			deviceProgressIndicatorControlListLocker.EnterWriteLock();
			DeviceProgressIndicatorControl control = new DeviceProgressIndicatorControl(identifier, false);
			control.Device = device;
			control.FileContents = fileContents;
			deviceProgressIndicatorControlList.Add(control);
			try
			{
				progressListContainer.Controls.Add(control);
			}
			catch (Exception ex)
			{
				Log.Debug("Invoking AddControlToContainer threw an exception:", ex);
			}
			deviceProgressIndicatorControlListLocker.ExitWriteLock();
		}
		protected static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
	}
}

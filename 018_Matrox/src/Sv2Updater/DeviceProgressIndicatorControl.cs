using System;
using System.ComponentModel;
using System.Drawing;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using System.IO;
using static Matrox.MatroxSv2FirmwareComponents;
using Matrox;
using log4net;

namespace Sv2Updater
{
	public partial class DeviceProgressIndicatorControl : UserControl
	{
		private string statusText;

		private bool enableVisualStyles;
		private bool selected;
		private MatroxSv2Device device;
		private string identifier;
		private string version;
		private ToolTip toolTip = new ToolTip();

        protected static readonly ILog Log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

		#region UIInteraction handlers

		/// <summary>
		///  constructor
		/// </summary>
		/// <param name="identifier"></param>
		/// <param name="enableVisualStyles"></param>
		public DeviceProgressIndicatorControl(string identifier, bool enableVisualStyles = false)
		{
			// This call is required by the Windows Form Designer.
			InitializeComponent();

			this.identifier = identifier;
			labelIdentifier.Text = identifier;
			this.enableVisualStyles = enableVisualStyles;
			ProgressIndicator = new ProgressIndicator(progressBar);
		}

		/// <summary>
		/// default constructor
		/// </summary>
		private DeviceProgressIndicatorControl()
		{
		}

		/// <summary>
		/// Progress bar handler, hides and updates progress bars for devices
		/// </summary>
		public ProgressIndicator ProgressIndicator { get; set; } 

		/// <summary>
		/// Gets or sets a value that represent's the control's identifier
		/// </summary>
		public string Identifier
		{
			get
			{
				return identifier;
			}
			set
			{ 
                identifier = value;
                // BeginInvoke queues the label update on the UI thread so the setter can be called
                // from worker threads; it needs the window handle to exist.
                this.BeginInvoke((MethodInvoker)
                    delegate
                    {
					    SetLabelText(labelIdentifier, identifier);
				    });
			}
		}


		/// <summary>
		/// Gets or sets a value that represents the control's version
		/// </summary>
		public string Version
		{
			get
			{
				return version;
			}
			set
			{
				version = value;
                this.BeginInvoke((MethodInvoker)
                    delegate
                    {
					    SetLabelText(labelVersion, version);
                    });
			}
		}

		/// <summary>
		/// Gets or sets the control's status text
		/// </summary>
		public string StatusText
		{
			get
			{
				return statusText;
			}
			set
			{
				if (this.statusText != value)
				{
					this.statusText = value;
				}
			}
		}

        /// <summary>
        /// Gets or sets a value indicating whether the control is selected
        /// </summary>
        public bool IsSelected
		{
			get
			{
				return selected;
			}
			set
			{
				// Selection only changes while an update package is loaded; with FileContents null
				// the set is ignored, so a click leaves the row as it was.
				if (FileContents != null)
				{
					// A device that cannot be locked is never selected; instead its bar is filled
					// to 100 and greyed so the row reads as unavailable.
					if (device.Lock())
					{
						if (value) //user selected progress bar
						{
							// Selecting asks the device whether it can take the loaded package
							// with default parameters; only Success or StagingRequired let the row
							// become selected, any other answer leaves it unselected.
							UpdateReturnState response = device.CanUpdate(FileContents, UpdateParameters.Default, null);
							if (response == UpdateReturnState.Success || response == UpdateReturnState.StagingRequired)
							{
								MatroxSv2FirmwareComponents components = new MatroxSv2FirmwareComponents();
                                selected = true;
							}
						}
						else //user unselected progress bar
						{
							// Deselecting needs no package check, but it still only happens after
							// a successful Lock, because the lock is taken before the value is
							// looked at.
							this.selected = value;
						}
					}
					else
					{
						// ProgressIndicator is created with the control, before it loads.
						this.ProgressIndicator.PercentComplete = 100;
						this.ProgressIndicator.SetProgressBarColor(System.Drawing.Color.FromArgb(85, 85, 85));
					}
				}
			}
		}

		/// <summary>
		/// Gets or sets a value indicating the control's device
		/// </summary>
		public MatroxSv2Device Device
		{
			get
			{
				return device;
			}
			set
			{
				// The device can be set only once; later assignments are ignored while a device is
				// already held.
				if (device == null)
				{
					device = value;
				}
			}
		}

		/// <summary>
		/// Sv2 component File holder
		/// </summary>
		public MatroxSv2FirmwareComponents.UpdatePackageContents FileContents
		{
			get;
			set;
		}

		/// <summary>
		/// Error holder
		/// </summary>
		public bool UpdateError
		{
			get;
			set;
		}

		/// <summary>
		/// Hides's the status label ("ready/updating/updated") for the user to see
		/// </summary>
		public void HideStatusLabel()
		{
			// Errors raised while queuing, such as when the handle is not yet created or is
			// already gone, are swallowed, and the label is left unchanged.
			try
			{
                this.BeginInvoke((MethodInvoker)delegate             
                    {
                       SetStatusLabelVisibility(false);
                    });
			}
			catch
			{
			}
		}

		/// <summary>
		/// Shows the status label ("ready/updating/updated") for the user to see
		/// </summary>
		/// <param name="newColor"></param>
		/// <param name="statusText"></param>
		public void ShowStatusLabel(Color newColor, string statusText)
		{
			try
			{
				// The three updates are queued in this order, so colour and text are in place
				// before the label is made visible.
				this.BeginInvoke((MethodInvoker)
					delegate
					{
						SetStatusLabelColor(newColor);
				    });

                this.BeginInvoke((MethodInvoker)
					delegate
					{
						SetStatusLabelText(statusText);
				    });

                this.BeginInvoke((MethodInvoker)
					delegate
					{
						SetStatusLabelVisibility(true);
				    });
			}
			catch
			{
			}
		}

		/// <summary>
		/// Sets status label's text
		/// </summary>
		/// <param name="text"></param>
		private void SetStatusLabelText(string text)
		{
			labelUpdateStatus.Text = text;
		}

		/// <summary>
		/// Sets status label's visibility
		/// </summary>
		/// <param name="visible"></param>
		private void SetStatusLabelVisibility(bool visible)
		{
			labelUpdateStatus.Visible = visible;
		}

		/// <summary>
		/// Sets status label's color
		/// </summary>
		/// <param name="newColor"></param>
		private void SetStatusLabelColor(Color newColor)
		{
			labelUpdateStatus.BackColor = newColor;
		}

		/// <summary>
		/// Turns off visual styles to allow background color change of progress bar, creates the progress indicator and sets up the tooltip
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void DeviceProgressIndicator_Load(object sender, EventArgs e)
		{
			if (!enableVisualStyles)
			{
				try
				{
					// Clearing the window theme turns off visual styles for this bar so that its
					// colour can be changed; if the call fails the bar keeps its themed look.
					NativeMethods.SetWindowTheme(progressBar.Handle, string.Empty, string.Empty);
				}
				catch
				{
				}
			}

			// The tooltip stays up for 10000 ms after a 500 ms delay, and ShowAlways lets it show
			// even when the form is not active.
			toolTip.AutoPopDelay = 10000;
			toolTip.InitialDelay = 500;
			toolTip.ReshowDelay = 500;
			toolTip.ShowAlways = true;
		}

		/// <summary>
		/// Sets whole control's background color
		/// </summary>
		/// <param name="color"></param>
		private void SetBackColor(Color color)
		{
			BackColor = color;
		}

		/// <summary>
		/// Handler for when progress bar is clicked, selects progressbar
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void progressBar_Click(object sender, EventArgs e)
		{
			// This toggles the selection, going through the IsSelected rules above, so a click may
			// leave the state unchanged.
			IsSelected = !IsSelected;
		}

		/// <summary>
		/// Label's text setter
		/// </summary>
		/// <param name="label"></param>
		/// <param name="text"></param>
		private void SetLabelText(Label label, string text)
		{
			label.Text = text;
		}

		/// <summary>
		/// string representing the device's serial number label
		/// </summary>
		public static string LabelSerialNumber
		{ 
			// These label strings are static, so they are shared by every row.
			get; 
			set; 
		}

		/// <summary>
		/// string representing the device's i2c address label
		/// </summary>
		public static string LabelAddress
		{ 
			get; 
			set; 
		}

		/// <summary>
		/// string representing the device's firmware version label
		/// </summary>
		public static string LabelVersion
		{ 
			get; 
			set; 
		}

		#endregion // UIInteraction handlers
	}
}

// Stands in for NationalInstruments.X3.LauncherService: the events through which the editor talks to the launcher.
using System;
using NationalInstruments.X3.ClientInterfaces;
using NationalInstruments.X3.LauncherShared;

namespace NationalInstruments.X3.LauncherService
{
	public class PromptForStorageNameEventArgs : EventArgs
	{
		public X3StartPromptForStorageNameRequest X3StartPromptForStorageNameRequest { get; set; }
	}

	public class DeliverInitialSilverlightSuppliedInfoEventArgs : EventArgs
	{
		public DeliverInitialSilverlightSuppliedInfoRequest DeliverInitialSilverlightSuppliedInfoRequest { get; set; }
	}

	public class BatchUpdateMenuItemEventArgs : EventArgs
	{
		public BatchUpdateMenuItemRequest BatchUpdateMenuItemRequest { get; set; }
	}

	public class ShutdownEventArgs : EventArgs
	{
		/// <summary>True when the editor went away unexpectedly rather than on request.</summary>
		public bool EditorCrashed { get; set; }
	}

	public class X3LauncherService
	{
		public event EventHandler AppFullyLoadedEvent;

		public event EventHandler<DeliverInitialSilverlightSuppliedInfoEventArgs> OnDeliverInitialSilverlightSuppliedInfoCallback;

		public event EventHandler<BatchUpdateMenuItemEventArgs> OnBatchUpdateMenuItemCallback;

		public event EventHandler<PromptForStorageNameEventArgs> PromptForStorageNameEvent;

		internal void AppFullyLoaded ()
		{
			if (AppFullyLoadedEvent != null)
				AppFullyLoadedEvent (this, EventArgs.Empty);
		}

		internal void DeliverInitialInfo (DeliverInitialSilverlightSuppliedInfoRequest request)
		{
			if (OnDeliverInitialSilverlightSuppliedInfoCallback != null)
				OnDeliverInitialSilverlightSuppliedInfoCallback (this, new DeliverInitialSilverlightSuppliedInfoEventArgs { DeliverInitialSilverlightSuppliedInfoRequest = request });
		}

		internal void BatchUpdateMenuItems (BatchUpdateMenuItemRequest request)
		{
			if (OnBatchUpdateMenuItemCallback != null)
				OnBatchUpdateMenuItemCallback (this, new BatchUpdateMenuItemEventArgs { BatchUpdateMenuItemRequest = request });
		}

		internal void PromptForStorageName (X3PromptForStorageNameOptions options)
		{
			if (PromptForStorageNameEvent != null)
				PromptForStorageNameEvent (this, new PromptForStorageNameEventArgs { X3StartPromptForStorageNameRequest = new X3StartPromptForStorageNameRequest { Options = options } });
		}
	}
}

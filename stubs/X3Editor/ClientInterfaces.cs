// Stands in for NationalInstruments.X3.ClientInterfaces: the editor's request for a file name.
namespace NationalInstruments.X3.ClientInterfaces
{
	public class X3PromptForStorageNameOptions
	{
		public bool PromptForOpen { get; set; }

		public bool Multiselect { get; set; }

		/// <summary>Pairs of "description|patterns", patterns separated by ';', e.g. "Projects|*.ev3".</summary>
		public string Filter { get; set; }

		public string InitialDirectory { get; set; }

		public string Title { get; set; }

		public string DefaultFileName { get; set; }
	}

	public class X3StartPromptForStorageNameRequest
	{
		public X3PromptForStorageNameOptions Options { get; set; }
	}
}

namespace MISADEX.SM
{
	/// <summary>
	/// Defines how the headroom is set, using full source loading
	/// or using a specific value in dBu input
	/// </summary>
	public enum DumpingMode
	{
		/// <summary>
		/// The underlying numbers are passed to the native engine, so they must not be renumbered.
		/// </summary>
		DumpingSpectrum = 1,
		IntensityValue = 2
	}

	/// <summary>
	/// Define the response used as frequency response target.
	/// </summary>
	public enum FRTargetMode
	{
		/// <summary>
		/// Values start at 1. Keep them stable because they are exchanged as numbers.
		/// </summary>
		OnAxisResponse = 1,
		AverageResponse = 2,
		TargetAsInput = 3,
	}

	/// <summary>
	/// Used to know how the filter has to be amplified.
	/// </summary>
	public enum FiltersWeightingMode
	{
		/// <summary>
		/// Values start at 1. Keep them stable because they are exchanged as numbers.
		/// </summary>
		KeepAsIs = 1,
		OverallGain = 2,
		MaximizedWithEq = 3,
		MivMaintain = 4
	}

	/// <summary>
	/// Selects whether the input level comes from the cluster maximum or a dBu value entered by the
	/// user. Unlike the other modes, values start at 0.
	/// </summary>
	public enum InputLevelMode
	{
		ClusterMax = 0,
		DbuUserInput = 1
	}

	/// <summary>
	/// One element of the frequency response of "Frequency Shape multi-ch" blocks.
	/// </summary>
	public struct MultiChannelTarget
	{
		public double Frequency;
		public double dB;
	}

	/// <summary>
	/// One element of the frequency response of the "Frequency Shape" block.
	/// </summary>
	public struct SignalShape
	{
		public double Frequency;
		public double dB;
	}

	/// <summary>
	/// To inform how the SPL is calculated.
	/// </summary>
	public enum SplTargetMode
	{
		DecayLaw = 1,
		NaturalDecay = 2
	}

	/// <summary>
	/// To inform which weighting curve to be used to weight each frequency
	/// </summary>
	public enum WeightingCurveMode
	{
		/// <summary>
		/// Values run from 0 to 4 and start at Z weighting.
		/// </summary>
		ZWeighting = 0,
		AWeighting = 1,
		BWeighting = 2,
		CWeighting = 3,
		DWeighting = 4
	}
}

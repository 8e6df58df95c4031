/*
 * Holds one measurement cycle's interpreted data as a tree of field containers, and gives each
 * level a Clone method so a copy's lists can be changed without touching the source. MeasCycleData
 * sits at the top with its Chips. Each MeasChipData holds targets and per-channel noise, level
 * offset, bias and PLL records. Each MeasTargetData holds per-frequency spectrum data and
 * per-antenna data. Copying runs top-down: each Clone starts with MemberwiseClone and then
 * replaces every list with a fresh list of element clones. SpecMeasFreqData also derives amplitude
 * ratios and phase differences from exactly four channels, computing them lazily on first read.
 */
using System;
using System.Collections.Generic;

namespace SmartFrame.Modules.DataPro.Interpretation
{
	/// <summary>
	/// Top-level container for one cycle; Clone copies Chips and most sub-objects, while the
	/// members it does not reassign stay shared with the source.
	/// </summary>
	public class MeasCycleData : ICloneable
	{
		/// <summary>
		/// Chip records; Clone keeps their order and replaces each one with its own clone.
		/// </summary>
		public List<MeasChipData> Chips = new List<MeasChipData>();
		public ACCC ACCC = new ACCC();
		public GeneralPLLInterpretedparsetClass GeneralPLL = new GeneralPLLInterpretedparsetClass();
		public GeneralDiagErrorInterpretedparsetClass GeneralDiagError = new GeneralDiagErrorInterpretedparsetClass();
		public GeneralSWVersionTagInterpretedparsetClass GeneralSWVersionTag = new GeneralSWVersionTagInterpretedparsetClass();
		public GeneralSWConfigInterpretedparsetClass GeneralSWConfig = new GeneralSWConfigInterpretedparsetClass();
		public SmartcoreVersionTagInterpretedparsetClass SmartcoreVersionTag = new SmartcoreVersionTagInterpretedparsetClass();
		public GeneralPDITableInterpretedparsetClass GeneralPDITable = new GeneralPDITableInterpretedparsetClass();
		public FreqRangeSet FreqRangeSet = new FreqRangeSet();
		public FreqRangeSetData2 FreqRangeSet2 = new FreqRangeSetData2();
		public CalMeasData32Bit Cal32BitMeasData = new CalMeasData32Bit();
		public GeneralStellarisTaskStatusClass GeneralStellarisTaskStatus = new GeneralStellarisTaskStatusClass();
		public TMIBStatusInterpretedParsetClass TMIBStatus = new TMIBStatusInterpretedParsetClass();
		public AdditionalWorkparsetClass AdditionalWorkparset = new AdditionalWorkparsetClass();
		public StellarisTagInterpretedparsetClass StellarisTag = new StellarisTagInterpretedparsetClass();
		public StellarisErrorFrequencyClass StellarisErrorFrequency = new StellarisErrorFrequencyClass();
		public TSDGStatusClass TSDGStatus = new TSDGStatusClass();
		public DopplerLockDetectClass DopplerLockDetect = new DopplerLockDetectClass();
		public GyroSensorDataClass GyroSensorData = new GyroSensorDataClass();
		public AccSensorDataClass AccSensorData = new AccSensorDataClass();
		public CompassDataClass CompassData = new CompassDataClass();

		#region ICloneable Members

		public object Clone()
		{
			// MemberwiseClone copies every field reference, so GeneralSWVersionTag,
			// GeneralSWConfig, SmartcoreVersionTag, TMIBStatus, AdditionalWorkparset and
			// TSDGStatus end up as the same instances in source and copy, and changes through
			// either show in both.
			var clone = MemberwiseClone() as MeasCycleData;

			// Building the list from the source and then clearing it leaves an empty list whose
			// capacity already fits Chips.Count, so adding the clones does not regrow it.
			clone.Chips = new List<MeasChipData>(Chips);
			clone.Chips.Clear();
			foreach (MeasChipData chip in Chips)
			{
				// Each chip must be non-null, because calling Clone on a null element throws and
				// aborts the whole copy.
				clone.Chips.Add(chip.Clone() as MeasChipData);
			}

			// Every member cloned from here on must be non-null when Clone runs.
			clone.ACCC = ACCC.Clone() as ACCC;
			// The same reference is stored, so GeneralPLL and GeneralDiagError remain shared
			// between source and clone.
			clone.GeneralPLL = GeneralPLL;
			clone.GeneralDiagError = GeneralDiagError;
			clone.FreqRangeSet = FreqRangeSet.Clone() as FreqRangeSet;
			// CloneSpecific is assigned without a cast, so its result is already typed for the
			// field.
			clone.GeneralPDITable = GeneralPDITable.CloneSpecific();
			clone.Cal32BitMeasData = Cal32BitMeasData.CloneSpecific();
			clone.FreqRangeSet2 = FreqRangeSet2.CloneSpecific();
			clone.GeneralStellarisTaskStatus = GeneralStellarisTaskStatus.CloneSpecific();
			clone.StellarisTag = StellarisTag.Clone() as StellarisTagInterpretedparsetClass;
			clone.StellarisErrorFrequency = StellarisErrorFrequency.Clone() as StellarisErrorFrequencyClass;
			clone.DopplerLockDetect = DopplerLockDetect.Clone() as DopplerLockDetectClass;
			clone.AccSensorData = AccSensorData.Clone() as AccSensorDataClass;
			clone.CompassData = CompassData.Clone() as CompassDataClass;
			clone.GyroSensorData = GyroSensorData.Clone() as GyroSensorDataClass;

			return clone;
		}

		#endregion
	}


	#region Freqrangesets

	/// <summary>
	/// Calibration and frequency-range header values held as untyped Objects; each Description
	/// attribute gives a readable label that differs from the field name.
	/// </summary>
	public class FreqRangeSet : ICloneable
	{
		[System.ComponentModel.Description("Year")]
		public Object i16_cal_year = null;
		[System.ComponentModel.Description("Month")]
		public Object i16_cal_month = null;
		[System.ComponentModel.Description("Day")]
		public Object i16_cal_day = null;
		[System.ComponentModel.Description("CenterFrequency")]
		public Object i32_center_frequency = null;
		[System.ComponentModel.Description("CenterPseudoDAC")]
		public Object u32_center_pseudodac = null;
		[System.ComponentModel.Description("CTapFrequency")]
		public Object i32_ctap_frequency = null;
		[System.ComponentModel.Description("RawFrequencySelect")]
		public Object u16_raw_frequency_select = null;
		[System.ComponentModel.Description("OptTXPowerSelector")]
		public Object u16_opt_tx_power_selector = null;
		[System.ComponentModel.Description("CTapDACValue")]
		public Object u16_ctap_dacvalue = null;
		[System.ComponentModel.Description("NrOfRXAntennas")]
		public Object u16_nof_rx_antennas = null;
		[System.ComponentModel.Description("NrOfRXChannels")]
		public Object u16_nof_rx_channels = null;
		[System.ComponentModel.Description("NrOfTXPowerMeasures")]
		public Object u16_nof_tx_power_measures = null;
		[System.ComponentModel.Description("NrOfPLLMeasurements")]
		public Object u16_nof_pll_measurements = null;
		[System.ComponentModel.Description("NrOfFreqMeasurements")]
		public Object u16_nof_freq_measurements = null;
		[System.ComponentModel.Description("NrOfObjects")]
		public Object Nof_Obj = null;

		/// <summary>
		/// Raw frequency points; Clone rebuilds this list element by element.
		/// </summary>
		public List<RawFreqPoint> RawFreqPoints = new List<RawFreqPoint>();

		public object Clone()
		{
			// MemberwiseClone leaves every Object header field shared; only RawFreqPoints is
			// replaced below.
			FreqRangeSet clone = MemberwiseClone() as FreqRangeSet;
			//unroll list
			clone.RawFreqPoints = new List<RawFreqPoint>();

			foreach (RawFreqPoint point in RawFreqPoints)
			{
				clone.RawFreqPoints.Add(point.Clone() as RawFreqPoint);
			}

			return clone;
		}
	}

	/// <summary>
	/// One raw frequency point: Object header fields plus three short lists that Clone copies value
	/// by value.
	/// </summary>
	public class RawFreqPoint : ICloneable
	{
		public Object i32_raw_frequency = null;
		public Object u16_raw_freq_select = null;
		public Object u16_dac_value = null;
		public Object i16_measured_power = null;
		public List<short> ChannelAmplitudes = new List<short>();
		public List<short> ChannelPower = new List<short>();
		public List<short> ChannelDiffPhase = new List<short>();

		public object Clone()
		{
			// The four Object fields remain shared references after MemberwiseClone; the short
			// lists are rebuilt, so the copy's lists can be edited independently.
			RawFreqPoint clone = MemberwiseClone() as RawFreqPoint;

			//unroll lists
			clone.ChannelAmplitudes = new List<short>();
			foreach (short value in ChannelAmplitudes)
			{
				clone.ChannelAmplitudes.Add(value);
			}

			clone.ChannelPower = new List<short>();
			foreach (short value in ChannelPower)
			{
				clone.ChannelPower.Add(value);
			}

			clone.ChannelDiffPhase = new List<short>();
			foreach (short value in ChannelDiffPhase)
			{
				clone.ChannelDiffPhase.Add(value);
			}


			return clone;
		}
	}
	#endregion

	/// <summary>
	/// Per-chip measurement records; Clone gives the copy new lists holding cloned elements, plus
	/// its own PLLMeasData.
	/// </summary>
	public class MeasChipData : ICloneable
	{
		public List<MeasTargetData> Targets = new List<MeasTargetData>();
		public List<NoiseMeasChannelData> NoiseChannelData = new List<NoiseMeasChannelData>();
		public List<LevelOffsetMeasChannelData> LevelOffsetChannelData = new List<LevelOffsetMeasChannelData>();
		public List<BiasMeasChannelData> BiasChannelData = new List<BiasMeasChannelData>();
		public PLLMeasData PLLMeasData = new PLLMeasData();

		/// <summary>
		/// try to clone a little bit deeper and unroll list (for better performance)
		/// </summary>
		/// <returns></returns>
		public Object Clone()
		{
			// Every list below is rebuilt with the same capacity-then-clear pattern, and source
			// order is preserved.
			MeasChipData clone = MemberwiseClone() as MeasChipData;

			//unroll list
			clone.Targets = new List<MeasTargetData>(Targets);
			clone.Targets.Clear();
			foreach (MeasTargetData target in Targets)
			{
				clone.Targets.Add(target.Clone() as MeasTargetData);
			}

			//unroll list
			clone.NoiseChannelData = new List<NoiseMeasChannelData>(NoiseChannelData);
			clone.NoiseChannelData.Clear();
			foreach (NoiseMeasChannelData measData in NoiseChannelData)
			{
				clone.NoiseChannelData.Add(measData.Clone() as NoiseMeasChannelData);
			}

			//unroll list
			clone.LevelOffsetChannelData = new List<LevelOffsetMeasChannelData>(LevelOffsetChannelData);
			clone.LevelOffsetChannelData.Clear();
			foreach (LevelOffsetMeasChannelData measData in LevelOffsetChannelData)
			{
				clone.LevelOffsetChannelData.Add(measData.Clone() as LevelOffsetMeasChannelData);
			}

			//unroll list
			clone.BiasChannelData = new List<BiasMeasChannelData>(BiasChannelData);
			clone.BiasChannelData.Clear();
			foreach (BiasMeasChannelData measData in BiasChannelData)
			{
				clone.BiasChannelData.Add(measData.Clone() as BiasMeasChannelData);
			}

			// PLLMeasData holds only Int32 fields, so its MemberwiseClone is a full copy.
			clone.PLLMeasData = PLLMeasData.Clone() as PLLMeasData;

			return clone;
		}
	}

	/// <summary>
	/// One target's spectrum and antenna data; the three int fields are copied by value through
	/// MemberwiseClone.
	/// </summary>
	public class MeasTargetData : ICloneable
	{
		public List<SpecMeasFreqData> Freqs = new List<SpecMeasFreqData>();
		public List<MeasAntData> Antennas = new List<MeasAntData>();
		public int ValidTarget = 0;
		public int TargetPreAbsBinPos = 0;
		public int TargetAbsBinPos = 0;

		/// <summary>
		/// try to clone a little bit deeper and unroll list (for better performance)
		/// </summary>
		/// <returns></returns>
		public Object Clone()
		{
			MeasTargetData clone = MemberwiseClone() as MeasTargetData;

			//unroll list
			clone.Freqs = new List<SpecMeasFreqData>(Freqs);
			clone.Freqs.Clear();
			foreach (SpecMeasFreqData data in Freqs)
			{
				clone.Freqs.Add(data.Clone() as SpecMeasFreqData);
			}

			//unroll list
			clone.Antennas = new List<MeasAntData>(Antennas);
			clone.Antennas.Clear();
			foreach (MeasAntData data in Antennas)
			{
				clone.Antennas.Add(data.Clone() as MeasAntData);
			}

			return clone;
		}
	}

	/// <summary>
	/// Raw channel amplitudes and phases for one frequency, plus derived pair values that are
	/// computed on first read of CalcChannelData.
	/// </summary>
	public class SpecMeasFreqData : ICloneable
	{
		public List<SpecMeasChannelData> Channels = new List<SpecMeasChannelData>();
		/// <summary>
		/// Written only by DoChannelDataCalculations through the CalcPhaseRelation and
		/// CalcAmplitudeRelation calls.
		/// </summary>
		private SpecCalcChannelData calcChannelData;
		public SpecCalcChannelData CalcChannelData
		{
			get
			{
				// The calculation runs once, so channels added or changed after the first read are
				// not reflected in the returned data.
				if (!calculateChannelDataDone)
				{
					DoChannelDataCalculations();
					calculateChannelDataDone = true;
				}
				return calcChannelData;
			}
		}
		/// <summary>
		/// MemberwiseClone copies this flag, so a clone made after the first read returns the
		/// copied results instead of recomputing from its own channels.
		/// </summary>
		private bool calculateChannelDataDone = false;

		private void DoChannelDataCalculations()
		{
			// The pair values are computed only when there are exactly four channels; for any
			// other count nothing is written, and the done flag is still set by the getter.
			if (Channels.Count == 4)
			{
				// Amplitude ratios are channel 0 over channel 1 and channel 2 over channel 3.
				CalcAmplitudeRelation(Channels[0].Amplitude, Channels[1].Amplitude, ref calcChannelData.AmpCh0Ch1);
				CalcAmplitudeRelation(Channels[2].Amplitude, Channels[3].Amplitude, ref calcChannelData.AmpCh2Ch3);
				// Phase differences cover the pairs 0-1 and 2-3, and also 2-0 and 3-1 across the
				// two pairs.
				CalcPhaseRelation(Channels[0].Phase, Channels[1].Phase, ref calcChannelData.PhaCh0Ch1);
				CalcPhaseRelation(Channels[2].Phase, Channels[3].Phase, ref calcChannelData.PhaCh2Ch3);
				CalcPhaseRelation(Channels[2].Phase, Channels[0].Phase, ref calcChannelData.PhaCh2Ch0);
				CalcPhaseRelation(Channels[3].Phase, Channels[1].Phase, ref calcChannelData.PhaCh3Ch1);
			}
		}

		/// <summary>
		/// Computes (9000 - phase1 + phase2) / 100 and wraps it into -180 to 180. Example: phase1
		/// 30000 and phase2 1000 give -20000, which divides to -200, and adding 360 gives 160.
		/// </summary>
		private void CalcPhaseRelation(int phase1, int phase2, ref float result)
		{
			result = 9000;
			result -= phase1;
			result += phase2;
			result /= 100;
			// Both endpoints are kept: 180 and -180 pass through unchanged.
			while (result > 180)
			{
				result -= 360;
			}
			while (result < -180)
			{
				result += 360;
			}
		}

		/// <summary>
		/// Stores dividend divided by divisor as a float; for example, 300 and 200 give 1.5.
		/// </summary>
		private void CalcAmplitudeRelation(int dividend, int divisor, ref float result)
		{
			// A zero divisor leaves the result field untouched, so it keeps whatever value it had
			// before.
			if (divisor == 0)
				return;
			result = (float)dividend / (float)divisor;
		}

		#region ICloneable Members

		public object Clone()
		{
			// calcChannelData and the done flag are carried over by MemberwiseClone; only Channels
			// is rebuilt.
			var clone = MemberwiseClone() as SpecMeasFreqData;

			//unroll lists
			clone.Channels = new List<SpecMeasChannelData>(Channels);
			clone.Channels.Clear();
			foreach (SpecMeasChannelData data in Channels)
			{
				clone.Channels.Add(data.Clone() as SpecMeasChannelData);
			}

			return clone;
		}

		#endregion
	}

	/// <summary>
	/// Both fields are ints, so MemberwiseClone alone makes an independent copy.
	/// </summary>
	public class SpecMeasChannelData : ICloneable
	{
		public int Amplitude = 0;
		public int Phase = 0;

		#region ICloneable Members

		public object Clone()
		{
			return MemberwiseClone() as SpecMeasChannelData;
		}

		#endregion
	}

	/// <summary>
	/// All three fields are value types, so the shallow clone is a complete copy.
	/// </summary>
	public class LevelOffsetMeasChannelData : ICloneable
	{
		public int LevelOffset;
		public int LevelOffsetDeviation;
		public int LevelOffsetSdtDeviation;
		#region ICloneable Members

		public object Clone()
		{
			return MemberwiseClone() as LevelOffsetMeasChannelData;
		}

		#endregion
	}

	/// <summary>
	/// Only int fields, so the returned copy shares nothing with the source.
	/// </summary>
	public class NoiseMeasChannelData : ICloneable
	{
		public int NoiseMax = 0;
		public int Noise = 0;

		#region ICloneable Members

		public object Clone()
		{
			return MemberwiseClone() as NoiseMeasChannelData;
		}

		#endregion
	}

	/// <summary>
	/// Value-type fields only, so cloning needs nothing beyond MemberwiseClone.
	/// </summary>
	public class BiasMeasChannelData : ICloneable
	{
		public int Bias = 0;
		public int BiasRMS = 0;
		#region ICloneable Members

		public object Clone()
		{
			return MemberwiseClone() as BiasMeasChannelData;
		}

		#endregion
	}

	/// <summary>
	/// Fifteen Int32 PLL measurement values, each starting at zero; the shallow clone fully copies
	/// them.
	/// </summary>
	public class PLLMeasData : ICloneable
	{
		public Int32 rawfreq = 0;
		public Int32 nofmeasurements = 0;
		public Int32 succmeasurements = 0;
		public Int32 pllcenterdacpos = 0;
		public Int32 pllmidcorroffset = 0;
		public Int32 aktdacpos = 0;
		public Int32 aktdacposm1 = 0;
		public Int32 aktdacposm2 = 0;
		public Int32 maxposdiff = 0;
		public Int32 filtdacposm1 = 0;
		public Int32 filtdacposm2 = 0;
		public Int32 diffaktdacfilterdac = 0;
		public Int32 filtdacposchange = 0;
		public Int32 pllfreq = 0;
		public Int32 filtdacpos = 0;

		#region ICloneable Members

		public object Clone()
		{
			return MemberwiseClone() as PLLMeasData;
		}

		#endregion
	}

	/// <summary>
	/// Per-antenna level and difference values, all ints, copied completely by the shallow clone.
	/// </summary>
	public class MeasAntData : ICloneable
	{
		public int LevelAntenna = 0;
		public int DiffPhase = 0;
		public int DiffLevel = 0;

		#region ICloneable Members

		public object Clone()
		{
			return MemberwiseClone() as MeasAntData;
		}

		#endregion
	}
}

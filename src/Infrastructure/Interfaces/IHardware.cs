/*
 * Declares the contract for a capture device. It exposes channel counts, per-channel gains and
 * saturation limits, starts, stops and force-triggers captures through a HardwareContext, and
 * turns raw integer buffers into Measure objects. Device settings move as OptionBag collections,
 * with defaults, decoding, list lookups and file-version upgrades.
 */
using System.Collections.Generic;
using Infrastructure.Calculations;

namespace Infrastructure.Interfaces
{
	public interface IHardware
	{
		void AddMeasurementFromSession(int measurementNumber, Measure hist, HardwareContext hwc);
		
		double[] SaturationHigh { get; }
		double[] SaturationLow { get; }
		double[] Gain { get; }
		int MeasurementNumber { get; }
		List<double[]> AnalogBuffer { get; }

		int DigitalBufferLength { get; }

		int AnalogChannelCount { get; }
		OptionBag FrozenOptions { get; set; }
		int PGchannelCount { get; }
		int DigitalChannelCount { get; }
		int BufferSize { get; set; }

		List<Measure> History { get; }
		bool IsCaptureRunning { get; }
		bool IsCaptureRunningThread { get; }
		bool IsCaptureAborting { get; }
		bool IsForceTriggerRequested { get; }

		bool StopCapture(HardwareContext hc);
		bool MeasurementCapture(HardwareContext hc);
		bool ForceTrigger(HardwareContext hc);
		void SetTriggerLevel(HardwareContext hc,int TriggerLevel);
		
		OptionBag GetDefaultOptions();
		/// <summary>
		/// arg defaults to null, so callers can omit it for keys that need no argument.
		/// </summary>
		object GetOption(OptionKey hok, object arg = null);
		OptionList GetOptionList(OptionListKey holk, object arg, bool forceclone = false);
		bool DecodeOptions(OptionBag bag);
		int GetOptionListWorkMode(OptionListKey holk, object arg);

		bool UpgradeOptionsOk(OptionBag bag, int filever, int currentver);

		LoggerState GetLoggerState();

		void ConvertBuffer(OptionBag opts, int[] rawData, int ramSize, double gain0, double gain1, bool isDemo, int devMode, bool logview, Measure measure);

		/// <summary>
		/// TestInfo is passed by ref, so an implementation can replace the caller's string, while
		/// progress text goes out through the callback.
		/// </summary>
		bool RunTest(System.Action<string> progress, ref string TestInfo, params object[] TestParameters);

        Measure GetMeasure();
    }

}

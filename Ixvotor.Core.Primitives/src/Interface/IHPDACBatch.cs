using Ixvotor.Core.Model.MixSignal;

namespace Ixvotor.Core.Primitives.Interface
{
	/// <summary>
	/// Fluent builder for the high-precision DAC waveform settings; every setter returns the same
	/// batch so calls can be chained. The numeric setters take raw integers whose meaning depends
	/// on the matching unit setter, so each value and its unit should be set together.
	/// </summary>
	public interface IHPDACBatch : IBatch<IHPDACBatch>
	{
		/// <summary>
		/// 设置波表采样频率。取值范围firstfrequency, sampleFrequency, deepthFrequency
		/// 9:5:750MHz,1
		/// </summary>
		/// <param name="sampleFrequency"></param>
		/// <returns></returns>
		IHPDACBatch SetSampleFrequency(int sampleFrequency);

		/// <summary>
		/// 设置波表频率范围（1:5;2:1）。
		/// </summary>
		/// <param name="sampleUnit"></param>
		/// <returns></returns>
		IHPDACBatch SetSampleUnit(FrequencyUnit sampleUnit);

		/// <summary>
		/// 设置波表波形频率。取值范围firstfrequency, sampleFrequency, deepthFrequency
		/// 9:5:750MHz,1
		/// </summary>
		/// <param name="romWaveFrequency"></param>
		/// <returns></returns>
		IHPDACBatch SetRomWaveFrequency(int romWaveFrequency);

		/// <summary>
		/// 设置波表波形频率范围（1:8;2:5）
		/// </summary>
		/// <param name="unit"></param>
		/// <returns></returns>
		IHPDACBatch SetRomWaveFrequencyUnit(RomWaveFrequencyUnit unit);

		/// <summary>
		/// 设置共模电压,取值范围commonVoltage:-10000~10000 步数20
		/// </summary>
		/// <param name="commonVoltage"></param>
		/// <returns></returns>
		IHPDACBatch SetCommonVoltage(int commonVoltage);

		/// <summary>
		/// 设置共模电压单位(1:10uv;2:1mv)
		/// </summary>
		/// <param name="unit"></param>
		/// <returns></returns>
		IHPDACBatch SetCommonVoltageUnit(VoltageUnit unit);

		/// <summary>
		/// 出波波表触发模式(1:out_trig;2:High,3:low)
		/// </summary>
		/// <param name="hpTriggerMode"></param>
		/// <returns></returns>
		IHPDACBatch SetHPTriggerMode(TriggerMode_HP hpTriggerMode);

		/// <summary>
		/// Wave类型。(1:sin;2:fixedValue):
		/// </summary>
		/// <param name="waveformType"></param>
		/// <returns></returns>
		IHPDACBatch SetWaveformType(WaveformType waveformType);

		/// <summary>
		/// 波表固定电压/WaveType==1, commonVoltage, 取值范围commonVoltage:-10000~10000 步数20
		/// </summary>
		/// <param name="StaticVoltageOrRomSinAmplitude"></param>
		/// <returns></returns>
		IHPDACBatch SetStaticVoltageOrRomSinAmplitude(int StaticVoltageOrRomSinAmplitude);

		/// <summary>
		/// 波表固定电压单位范围(1:10uv;2:1mv)/WaveType==1
		/// </summary>
		/// <param name="unit"></param>
		/// <returns></returns>
		IHPDACBatch SetStaticVoltageOrRomSinAmplitudeUnit(VoltageUnit unit);

		/// <summary>
		/// 波表增益(1:2;2:1).
		/// </summary>
		/// <param name="hpDACGainRange"></param>
		/// <returns></returns>
		IHPDACBatch SetHPDACGainRange(DACGainRange_HP hpDACGainRange);

		/// <summary>
		/// 波表滤波器(1:off;2:20;3:30;4:50;5:20k;6:1M;7:on;8:10k;9:24MHZ)
		/// </summary>
		/// <param name="DACFilterRange_HP"></param>
		/// <returns></returns>
		IHPDACBatch SetHPDACFilterRange(DACFilterRange_HP DACFilterRange_HP);

		/// <summary>
		/// Set Pins
		/// </summary>
		/// <param name="pins"></param>
		/// <returns></returns>
		IHPDACBatch SetPins(string[] pins);
	}
}

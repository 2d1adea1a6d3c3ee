/*
 * Two data classes for analog waves. WaveDefinitionInfo is a storable definition with copy
 * support, and WaveformConfigInfo is a plain configuration carrying default values.
 * WaveDefinitionInfo gets a new Guid on construction. Guid and Comment are left out of JSON, so a
 * deserialized definition keeps the fresh Guid from its constructor.
 */
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Ixvotor.Core.Common.Attributes;
using Ixvotor.Core.Model.Flow;

namespace Ixvotor.Core.Model.MixSignal
{
    [Storable]
    public class WaveDefinitionInfo : ICopiable<WaveDefinitionInfo>
    {
        /// <summary>
        /// Not serialized, so each load produces a new identity unless CopyFrom or UpdateFrom
        /// assigns one.
        /// </summary>
        [JsonIgnore]
        public Guid Guid
        {
            get;
            set;
        }

        public int Index
        {
            get;
            set;
        }

        public string Name
        {
            get;
            set;
        }

        /// <summary>
        /// Written to JSON as the enum member name, so renaming a member stops stored data from
        /// reading back.
        /// </summary>
        [JsonConverter(typeof(StringEnumConverter))]
        public WaveType WaveDefType { get; set; }

        /// <summary>
        /// FPGAComponent原型实例
        /// </summary>
        /// <returns>The wave definition component.</returns>
        public string WaveDefComponent { get; set; }

        public int RepeatCount { get; set; }

        public AxisType AxisType { get; set; }

        /// <summary>
        /// 级间精度
        /// </summary>
        /// <returns>The interval.</returns>
        public double Interval { get; set; }

        /// <summary>
        /// 基准电平倍数
        /// </summary>
        /// <returns>The battery multiple.</returns>
        public double RelativeAmplitude { get; set; }

        /// <summary>
        /// 相对偏置
        /// </summary>
        /// <returns>The relative bias.</returns>
        public double RelativeOffset { get; set; }

        public string PrimitiveParameters
        {
            get;
            set;
        }

        /// <summary>
        /// Neither serialized nor copied by CopyFrom or UpdateFrom.
        /// </summary>
        [JsonIgnore]
        public string Comment { get; set; }

        public WaveDefinitionInfo()
        {
            Guid = Guid.NewGuid();
        }

        public void CopyFrom(WaveDefinitionInfo source)
        {
            UpdatePayloadFieldsFrom(source);
        }

        public void UpdateFrom(WaveDefinitionInfo source)
        {
            UpdatePayloadFieldsFrom(source);
        }

        /// <summary>
        /// The Guid is copied too, so the target takes the source's identity; Comment is not
        /// copied.
        /// </summary>
        private void UpdatePayloadFieldsFrom(WaveDefinitionInfo source)
        {
            Guid = source.Guid;
            Index = source.Index;
            Name = source.Name;
            WaveDefType = source.WaveDefType;
            WaveDefComponent = source.WaveDefComponent;
            RepeatCount = source.RepeatCount;
            AxisType = source.AxisType;
            Interval = source.Interval;
            RelativeAmplitude = source.RelativeAmplitude;
            RelativeOffset = source.RelativeOffset;
            PrimitiveParameters = source.PrimitiveParameters;
        }

        public override string ToString()
        {
            return $"WaveDefinition: {Name}";
        }
    }
	/// <summary>
	/// 描述WaveCondition.
	/// </summary>
    public class WaveformConfigInfo
    {
        /// <summary>
        /// Only Name is set here; the other properties keep their defaults, and Index is 0.
        /// </summary>
        public WaveformConfigInfo(string waveName)
        {
            Name = waveName;
        }
        /// <summary>
        /// Gets or sets the name.
        /// </summary>
        /// <value>The name.</value>
        public string Name { get; set; }

        public int Index { get; set; }

        public AnalogMode AnalogMode { get; set; }

        public WaveMode WaveMode { get; set; }

        /// <summary>
        /// 波形源
        /// </summary>
        public WaveSource WaveSource { get; set; }

        /// <summary>
        /// 波形装载类型 
        /// </summary>
        public WaveformLoadType WaveformLoadType { get; set; }

        public VoltageUnit AmplitudeUnit { get; set; } = VoltageUnit.mV;
        /// <summary>
        /// With AmplitudeUnit, the default amplitude is 2000 mV.
        /// </summary>
        public int Amplitude { get;set;} = 2000;

        public FrequencyUnit WaveFrequencyUnit { get; set; } = FrequencyUnit.KHz;
        /// <summary>
        /// With WaveFrequencyUnit, the default is 1 kHz.
        /// </summary>
        public int WaveFrequncy { get; set; } = 1;

        /// <summary>
        /// A public field rather than a property, defaulting to 1.
        /// </summary>
        public int Phase = 1;
    }
}

/*
 * Describes one named AC timing set. It holds a period, drive and compare edge positions as
 * Expressionable values, a format, a compare mode, and a signal group whose pins are the signals
 * the timing covers. The constructor gives each instance a fresh Guid, an empty signal group and
 * default edges: DriveOff 1 and the rest 0. CopyFrom and UpdateFrom both run the same field copy.
 * That copy assigns the edge values directly, while Patterns and SignalGroup go through CopyArray
 * and Copy.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using Ixvotor.Core.Model.ChannelMap;
using Ixvotor.Core.Model.Pattern;
using Ixvotor.Core.Model.Validation;

namespace Ixvotor.Core.Model.ACTiming {
    [Storable]
    public sealed class ACTimingInfo : ICopiable<ACTimingInfo> {
        #region Properties

        public Guid Guid { get; set; } // Optional, Just for TestBC

        public string Name { get; set; }

        /// <summary>
        /// The interval is inclusive at both ends, so a period from 12.5 to 16000000 passes.
        /// </summary>
        [Range("[12.5, 16000000]")]
        public Expressionable<double> Period { get; set; }

        [Obsolete]
        [JsonIgnore]
        public Expressionable<double> Cpp { get; set; }       

        [Obsolete]
        [JsonIgnore]
        public string Setup { get; set; }

        [Obsolete]
        [JsonIgnore]
        public string Scr { get; set; }

        public FmtMode Format { get; set; }

        /// <summary>
        /// DriveOn runs from 0 up to but not including 1. Unlike DriveData, DriveReturn and
        /// DriveOff, it is not marked AllowNaN.
        /// </summary>
        [Range("[0, 1)")]
        public Expressionable<float> DriveOn { get; set; }

        [Range("[0, 1)", AllowNaN = true)]
        public Expressionable<float> DriveData { get; set; }

        [Range("[0, 1)", AllowNaN = true)]
        public Expressionable<float> DriveReturn { get; set; }

        /// <summary>
        /// DriveOff is the only edge whose range includes 1, which matches its constructor default.
        /// </summary>
        [Range("[0, 1]", AllowNaN = true)]
        public Expressionable<float> DriveOff { get; set; }

        public CompareMode EdgeMode { get; set; }

        public Expressionable<float> Open { get; set; }

        public Expressionable<float> Close { get; set; }

        [Obsolete]
        [JsonIgnore]
        public string Comment { get; set; }

        [Obsolete]
        [JsonIgnore]
        public string[] Patterns { get; set; }

        /// <summary>
        /// Excluded from JSON, so Newtonsoft serialization does not store signal membership with
        /// the timing.
        /// </summary>
        [JsonIgnore]
        public DummySignalGroupInfo SignalGroup { get; set; }

        /// <summary>
        /// Builds a new list from SignalGroup.AllPins on every read, so changing the returned list
        /// leaves the group untouched. It throws if SignalGroup is null.
        /// </summary>
        [JsonIgnore]
        public List<SignalInfo> Signals { get { return SignalGroup.AllPins.ToList(); } }

        #endregion Properties

        public ACTimingInfo() {
            Guid = Guid.NewGuid();

            // Patterns starts empty rather than null, because UpdatePayloadFieldsFrom calls
            // CopyArray on the source's Patterns.
            Patterns = new string[] {};

            Period = new Expressionable<double>(0.0);
            Cpp = new Expressionable<double>(0.0);        

            DriveOn = new Expressionable<float>(0);
            DriveData = new Expressionable<float>(0);
            DriveReturn = new Expressionable<float>(0);
            DriveOff = new Expressionable<float>(1);
            Open = new Expressionable<float>(0);
            Close = new Expressionable<float>(0);

            SignalGroup = new DummySignalGroupInfo();
        }

        #region Others

        /// <summary>
        /// Names come back in AllPins order, and each call rebuilds the Signals list first.
        /// </summary>
        public string[] GetSignalNames() {
            var names = Signals.Select(x => x.Name).ToArray();
            return names;
        }

        #endregion

        #region Update Methods

        private void UpdatePayloadFieldsFrom(ACTimingInfo source) {
            // The Guid is copied as well, so after CopyFrom both objects carry the same
            // identifier.
            Guid = source.Guid;
            Name = source.Name;
            Period = source.Period;
            Cpp = source.Cpp;
            Setup = source.Setup;
            Scr = source.Scr;
            Format = source.Format;
            DriveOn = source.DriveOn;
            DriveData = source.DriveData;
            DriveReturn = source.DriveReturn;
            DriveOff = source.DriveOff;
            EdgeMode = source.EdgeMode;
            Open = source.Open;
            Close = source.Close;
            Comment = source.Comment;
            // The obsolete fields Cpp, Setup, Scr, Comment and Patterns are still carried across,
            // even though JSON ignores them.
            Patterns = source.Patterns.CopyArray();

            SignalGroup = source.SignalGroup.Copy();
        }

        #endregion Update Methods

        #region ICopiable<ACTimingInfo> Support

        public void CopyFrom(ACTimingInfo source) {
            UpdatePayloadFieldsFrom(source);
        }

        #endregion ICopiable<ACTimingInfo> Support

        #region IUpdatable<ACTimingInfo> Support

        public void UpdateFrom(ACTimingInfo source) {
            UpdatePayloadFieldsFrom(source);
        }

        #endregion IUpdatable<ACTimingInfo> Support

        public override string ToString() {
            return "AC Timing: " + Name;
        }
    }
}

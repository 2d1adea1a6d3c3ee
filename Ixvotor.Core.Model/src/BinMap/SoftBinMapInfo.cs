/*
 * Maps a soft bin number to the hard bin it falls into. IsMatch compares two maps only by soft
 * number, hard number and hard bin type, ignoring names, Guid and colour. The three-argument
 * constructor keeps the caller's HardBinInfo reference, while CopyFrom and UpdateFrom replace
 * HardBin with a copy from HardBin.Copy.
 */
using System;

namespace Ixvotor.Core.Model.BinMap {
    [Storable]
    public class SoftBinMapInfo : ICopiable<SoftBinMapInfo> {
        #region Constants

        /// <summary>
        /// The default soft pass bin is number 1 and the default soft fail bin is number 0.
        /// </summary>
        internal const string DEFAULT_PASS_BIN_NAME = "DEFAULT_SOFT_PASS_BIN";
        internal const ushort DEFAULT_PASS_BIN_NUMBER = 1;

        internal const string DEFAULT_FAIL_BIN_NAME = "DEFAULT_SOFT_FAIL_BIN";
        internal const ushort DEFAULT_FAIL_BIN_NUMBER = 0;

        #endregion Constants

        #region Properties

        public Guid Guid { get; set; } // Optional, Just for TestBC

        public string Name { get; set; }

        public ushort Number { get; set; }

        public HardBinInfo HardBin { get; set; }

        #endregion Properties

        public SoftBinMapInfo() {
            Guid = Guid.NewGuid();
            // When the three-argument constructor chains here, this HardBinInfo is replaced
            // straight away by the one it was given.
            HardBin = new HardBinInfo();
        }

        public SoftBinMapInfo(string softName, ushort softBinNumber, HardBinInfo hardBinInfo) : this() {
            Name = softName;
            Number = softBinNumber;
            // Stored as given, not copied, so the caller and this map share the HardBinInfo until
            // CopyFrom or UpdateFrom replaces it.
            HardBin = hardBinInfo;
        }

        public bool IsMatch(SoftBinMapInfo second) {
            // For example, soft 5 mapped to hard 2 matches another soft 5 mapped to hard 2 of the
            // same BinType, even with different names. It throws if either HardBin is null.
            return Number == second.Number && HardBin.Number == second.HardBin.Number && HardBin.BinType == second.HardBin.BinType;
        }

        #region Update Methods

        public SoftBinMapInfo Clone() {
            var theNew = this.Copy();
            return theNew;
        }

        protected void UpdatePayloadFieldsFrom(SoftBinMapInfo source) {
            Guid = source.Guid;
            Name = source.Name;
            Number = source.Number;
            // Copying the hard bin keeps this map from sharing the source's HardBinInfo.
            HardBin = source.HardBin.Copy();
        }

        #endregion Update Methods

        #region ICloneable<SoftBinMapInfo> Support

        public void CopyFrom(SoftBinMapInfo source) {
            UpdatePayloadFieldsFrom(source);
        }

        #endregion ICloneable<SoftBinMapInfo> Support

        #region IUpdatable<SoftBinMapInfo> Support

        public void UpdateFrom(SoftBinMapInfo source) {
            UpdatePayloadFieldsFrom(source);
        }

        #endregion IUpdatable<SoftBinMapInfo> Support

        public override string ToString() {
            return string.Format("Soft Bin: {0}, Number: {1}=>{2}", Name, Number, HardBin);
        }
    }
}

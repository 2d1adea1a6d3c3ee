/*
 * Describes a hard bin: its name, number, pass or fail type, and a colour kept as text. CopyFrom
 * and UpdateFrom both copy every field, Guid included, so the target ends up with the source's
 * identifier. The internal constants give default pass and fail bins for use inside this assembly.
 */
using System;

namespace Ixvotor.Core.Model.BinMap {
    [Storable]
    public sealed class HardBinInfo : ICopiable<HardBinInfo> {
        #region Constants

        /// <summary>
        /// The default pass hard bin is number 1 and the default fail hard bin is number 0. The
        /// same numbers appear in SoftBinMapInfo.
        /// </summary>
        internal const string DEFAULT_PASS_BIN_NAME = "DEFAULT_HARD_PASS_BIN";
        internal const ushort DEFAULT_PASS_BIN_NUMBER = 1;

        internal const string DEFAULT_FAIL_BIN_NAME = "DEFAULT_HARD_FAIL_BIN";
        internal const ushort DEFAULT_FAIL_BIN_NUMBER = 0;

        #endregion Constants

        #region Properties

        public Guid Guid { get; set; } // Optional, Just for TestBC

        public string Name { get; set; }

        public ushort Number { get; set; }

        public BinType BinType { get; set; }
     
        public string Color { get; set; }

        #endregion Properties

        public HardBinInfo() {
            // Each new instance gets its own Guid until a copy overwrites it.
            Guid = Guid.NewGuid();
        }

        public HardBinInfo(string name, ushort number, BinType binType, BinMapColor color) : this() {
            Name = name;
            Number = number;
            BinType = binType;
            // Stores the text of the BinMapColor value's ToString, normally its member name,
            // rather than the enum itself.
            Color = color.ToString();
        }

        /// <summary>
        /// Delegates to the Copy extension rather than calling CopyFrom directly.
        /// </summary>
        public HardBinInfo Clone() {         
            return this.Copy();
        }

        #region Update Methods

        /// <summary>
        /// Copies all five fields by plain assignment, with no checks on the source.
        /// </summary>
        private void UpdatePayloadFieldsFrom(HardBinInfo source) {
            Guid = source.Guid;
            Name = source.Name;
            Number = source.Number;
            BinType = source.BinType;
            Color = source.Color;
        }

        #endregion Update Methods

        #region IUpdatable<HardBinInfo> Support

        public void UpdateFrom(HardBinInfo source) {
            UpdatePayloadFieldsFrom(source);
        }

        #endregion IUpdatable<HardBinInfo> Support

        #region ICopiable<HardBinInfo> Support

        public void CopyFrom(HardBinInfo source) {
            UpdatePayloadFieldsFrom(source);
        }

        #endregion ICopiable<HardBinInfo> Support

        public override string ToString() {
            return string.Format("Hard Bin: {0}, Bin: {1}, PassOrFail: {2}, Color: {3}", Name, Number, BinType, Color);
        }
    }
}

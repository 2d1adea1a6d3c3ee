/*
 * Represents the default bin: a name and number tied to a hard bin whose BinType supplies Type.
 * Create builds one from a soft bin map, copying its Guid, name and number and updating the owned
 * HardBin in place. CopyFrom and UpdateFrom from another default bin instead replace HardBin with
 * a copy.
 */
using System;

namespace Ixvotor.Core.Model.BinMap {
    [Storable]
    public sealed class DefaultBinMapInfo : ICopiable<DefaultBinMapInfo> {

        #region Properties

        public Guid Guid { get; set; } // Optional, Just for TestBC

        public string Name { get; set; }

        public ushort Number { get; set; }

        public HardBinInfo HardBin { get; set; }

        /// <summary>
        /// Reads through HardBin, so it throws if HardBin has been set to null.
        /// </summary>
        public BinType Type {
            get { return HardBin.BinType; }
        }

        #endregion Properties

        public DefaultBinMapInfo() {
            Guid = Guid.NewGuid();
            HardBin = new HardBinInfo();
        }

        /// <param name="softBinMap"> Soft Bin can not be null </param>
        public static DefaultBinMapInfo Create(SoftBinMapInfo softBinMap) {
            var result = new DefaultBinMapInfo();
            result.UpdateFrom(softBinMap);
            return result;
        }

        public void UpdateFrom(SoftBinMapInfo softBinMap) {
            // Takes the soft bin's Guid, so both objects share the same identifier.
            Guid = softBinMap.Guid;
            Name = softBinMap.Name;
            Number = softBinMap.Number;
            // Updates the existing HardBin field by field rather than replacing it, so this
            // default bin does not share the soft bin's HardBinInfo instance.
            HardBin.UpdateFrom(softBinMap.HardBin);
        }

        #region Update Methods

        protected void UpdatePayloadFieldsFrom(DefaultBinMapInfo source) {
            Guid = source.Guid;
            Name = source.Name;
            Number = source.Number;
            HardBin = source.HardBin.Copy();
        }

        #endregion Update Methods

        #region ICloneable<DefaultBinMapInfo> Support

        public void CopyFrom(DefaultBinMapInfo source) {
            UpdatePayloadFieldsFrom(source);
        }

        #endregion ICloneable<DefaultBinMapInfo> Support

        #region IUpdatable<DefaultBinMapInfo> Support

        public void UpdateFrom(DefaultBinMapInfo source) {
            UpdatePayloadFieldsFrom(source);
        }

        #endregion IUpdatable<DefaultBinMapInfo> Support

        public override string ToString() {
            return string.Format("Default Bin: {0}, Number: {1}=>{2}", Name, Number, HardBin);
        }
    }
}

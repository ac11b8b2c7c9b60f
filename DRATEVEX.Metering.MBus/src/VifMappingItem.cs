/*
 * Describes one rule that maps an M-Bus value information field to an OBIS id, with either a unit
 * or a specific value type, and derives a scaler from the VIF. Constructors that take a mask also
 * compute vifMaskOffset, the position of the mask's lowest set bit. Constructors without a mask
 * leave VifMask and ScalerBase at 0, so GetScaler returns 0 for them. Apart from vifMaskOffset,
 * which only SetVifMaskOffset writes, items cannot change after construction.
 */
using DRATEVEX.Common.Units;
using DRATEVEX.Metering.Obis;

namespace DRATEVEX.Metering.MBus
{
    public class VifMappingItem
    {
        private readonly bool updateMediumId;
        private readonly SpecificValueType specificValueType;
        private readonly StorageNumberMatchingMode storageNumberMatchingMode;
        /// <summary>
        /// This shift right-aligns the masked VIF bits; it stays 0 when no mask is given, which
        /// does not matter because GetScaler then skips it.
        /// </summary>
        private int vifMaskOffset;

        /// <summary>
        /// This is the unit rule with a mask; storage matching is None and the medium id is not
        /// updated.
        /// </summary>
        public VifMappingItem(ObisId obisId, Unit unit, uint vifValue, uint vifMask, int scalerBase)
        {
            Unit = unit;
            ObisId = obisId;
            VifValue = vifValue;
            VifMask = vifMask;
            ScalerBase = scalerBase;
            updateMediumId = false;
            specificValueType = SpecificValueType.None;
            storageNumberMatchingMode = StorageNumberMatchingMode.None;

            SetVifMaskOffset(VifMask);
        }

        /// <summary>
        /// Same as the previous constructor, but with a caller-chosen storage number matching mode.
        /// </summary>
        public VifMappingItem(ObisId obisId, Unit unit, StorageNumberMatchingMode storageNumberMatchingMode, uint vifValue, uint vifMask, int scalerBase)
        {
            Unit = unit;
            ObisId = obisId;
            VifValue = vifValue;
            VifMask = vifMask;
            ScalerBase = scalerBase;
            updateMediumId = false;
            specificValueType = SpecificValueType.None;
            this.storageNumberMatchingMode = storageNumberMatchingMode;

            SetVifMaskOffset(VifMask);
        }

        /// <summary>
        /// This is an exact-VIF rule: with no mask the scaler is always 0, so no offset is
        /// computed.
        /// </summary>
        public VifMappingItem(ObisId obisId, Unit unit, uint vifValue)
        {
            Unit = unit;
            ObisId = obisId;
            VifValue = vifValue;
            VifMask = 0;
            ScalerBase = 0;
            updateMediumId = false;
            specificValueType = SpecificValueType.None;
            storageNumberMatchingMode = StorageNumberMatchingMode.None;

        }

        /// <summary>
        /// Rules carrying a SpecificValueType use Unit.NoValue instead of a real unit.
        /// </summary>
        public VifMappingItem(ObisId obisId, SpecificValueType specificValueType, uint vifValue, uint vifMask, int scalerBase)
        {
            Unit = Unit.NoValue;
            ObisId = obisId;
            VifValue = vifValue;
            VifMask = vifMask;
            ScalerBase = scalerBase;
            updateMediumId = false;
            this.specificValueType = specificValueType;
            storageNumberMatchingMode = StorageNumberMatchingMode.None;

            SetVifMaskOffset(VifMask);
        }

        public VifMappingItem(ObisId obisId, SpecificValueType specificValueType, uint vifValue)
        {
            Unit = Unit.NoValue;
            ObisId = obisId;
            VifValue = vifValue;
            VifMask = 0;
            ScalerBase = 0;
            updateMediumId = false;
            this.specificValueType = specificValueType;
            storageNumberMatchingMode = StorageNumberMatchingMode.None;

        }

        /// <summary>
        /// Only the overloads taking updateMediumId set that flag from the caller; every other
        /// constructor fixes it to false.
        /// </summary>
        public VifMappingItem(ObisId obisId, Unit unit, uint vifValue, uint vifMask, int scalerBase, bool updateMediumId)
        {
            Unit = unit;
            ObisId = obisId;
            VifValue = vifValue;
            VifMask = vifMask;
            ScalerBase = scalerBase;
            this.updateMediumId = updateMediumId;
            specificValueType = SpecificValueType.None;
            storageNumberMatchingMode = StorageNumberMatchingMode.None;

            SetVifMaskOffset(VifMask);
        }

        /// <summary>
        /// This is the only constructor combining a specific value type with a storage matching
        /// mode, and it takes no mask.
        /// </summary>
        public VifMappingItem(ObisId obisId, SpecificValueType specificValueType, StorageNumberMatchingMode storageNumberMatchingMode, uint vifValue, bool updateMediumId)
        {
            Unit = Unit.NoValue;
            ObisId = obisId;
            VifValue = vifValue;
            VifMask = 0;
            ScalerBase = 0;
            this.updateMediumId = updateMediumId;
            this.specificValueType = specificValueType;
            this.storageNumberMatchingMode = storageNumberMatchingMode;
        }

        public VifMappingItem(ObisId obisId, SpecificValueType specificValueType, uint vifValue, uint vifMask, int scalerBase, bool updateMediumId)
        {
            Unit = Unit.NoValue;
            ObisId = obisId;
            VifValue = vifValue;
            VifMask = vifMask;
            ScalerBase = scalerBase;
            this.updateMediumId = updateMediumId;
            this.specificValueType = specificValueType;
            storageNumberMatchingMode = StorageNumberMatchingMode.None;
            SetVifMaskOffset(VifMask);
        }


        public VifMappingItem(ObisId obisId, Unit unit, uint vifValue, bool updateMediumId)
        {
            Unit = unit;
            ObisId = obisId;
            VifValue = vifValue;
            VifMask = 0;
            ScalerBase = 0;
            this.updateMediumId = updateMediumId;
            specificValueType = SpecificValueType.None;
            storageNumberMatchingMode = StorageNumberMatchingMode.None;

        }


        public StorageNumberMatchingMode StorageNumberMatchingMode => storageNumberMatchingMode;

        public bool UpdateMediumId => updateMediumId;

        public SpecificValueType SpecificValueType => specificValueType;

        // INTERFACE

        public Unit Unit { get; private set; }


        public int ScalerBase { get; private set; }

        public uint VifValue { get; private set; }

        public uint VifMask { get; private set; }

        public ObisId ObisId { get; private set; }

        /// <summary>
        /// Adds the masked, right-shifted VIF bits to ScalerBase. With mask 0x07, ScalerBase -6 and
        /// vif 0x03, the result is -6 + 3 = -3. With mask 0x18 and vif 0x10, the offset is 3 and
        /// the result is ScalerBase + 2.
        /// </summary>
        public int GetScaler(uint vif)
        {
            if (VifMask == 0)
            {
                return 0;
            }
            else
            {
                return ScalerBase + (int)((vif & VifMask) >> vifMaskOffset);
            }
        }

        /// <summary>
        /// Counts the mask's trailing zero bits, so mask 0x70 gives 4. The early return for 0 is
        /// needed because the loop would otherwise never end. The loop reads the VifMask property,
        /// which every caller sets to the argument beforehand.
        /// </summary>
        private void SetVifMaskOffset(uint vifMask)
        {

            vifMaskOffset = 0;
            if (vifMask == 0)
            {
                return;
            }

            while ((VifMask & (1 << vifMaskOffset)) == 0)
            {
                vifMaskOffset++;
            }
        }

    }
}

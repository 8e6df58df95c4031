/*
 * Translates between a sensor's embedded object class IDs and the virtual class IDs. Set stores
 * each pair in two inverse lookup arrays and in bit sets of the used embedded and used virtual
 * classes, and marks each virtual class as depending on itself. SetXINGMapping adds further
 * dependencies, and ExtendedVirtualMap ORs the dependency masks of the classes in a mask. ReInit
 * chooses the pairs from the unit type, the class count and VirtualClassVersion. Set only adds
 * pairs, so Reset has to come before a ReInit that should replace the earlier pairs.
 */
using System;
using SmartFrame.Basic;
using SmartFrame.Basic.CANSpec;
using SmartFrame.Modules.DataPro.Interpretation;
using Ts = System.Tuple<int, int>;

namespace SmartFrame.Modules.View.TMConfigurator
{
    public class SensorObjectClassMapping
    {
        /// <summary>
        /// Selects the table variant both in ReInit and in the static constructor.
        /// MappingToVersion1 is built once, when the type is first used, so a later change to this
        /// value only affects later ReInit calls.
        /// </summary>
        public static int VirtualClassVersion = 2;

        /// <summary>
        /// Virtual class IDs; 0 is the class of unclassified objects.
        /// </summary>
        public enum virtualClasses
        {
            eUnknown = 0
        }

        public static SensorObjectClassMapping MappingToVersion1 = null;

        /// <summary>
        /// Bit i is set when embedded class i (usedEmbedded) or virtual class i (usedVirtual) has
        /// an entry. The lookup and mask methods filter through these bit sets.
        /// </summary>
        protected UInt16 usedEmbedded = 0;
        protected UInt16 usedVirtual  = 0;

        static SensorObjectClassMapping()
        {
            MappingToVersion1 = new SensorObjectClassMapping();
            if ( 1 == VirtualClassVersion)
            {
                MappingToVersion1.Set();
            }
            else
            {
                // In the second variant, the first item of each pair is the embedded class and the
                // second is the virtual class. Classes 0 to 2 keep their IDs, embedded 3 becomes
                // virtual 5, and embedded 4 becomes virtual 3.
                MappingToVersion1.Set(
                    DefMapping(0),
                    DefMapping(1),
                    DefMapping(2),
                    new Ts(3,5),
                    new Ts(4,3),
                    new Ts(5,6),
                    new Ts(6,7),
                    new Ts(7,8),
                    new Ts(8,9),
                    new Ts(9,10),
                    new Ts(10,11),
                    new Ts(11,12),
                    new Ts(12,13),
                    new Ts(13,14),
                    new Ts(14,15)
                    );
            }
        }

        private static Ts DefMapping(int i)
        {
            return new Ts(i, i);
        }

        public static SensorObjectClassMapping Create(UnitType type, int NbOfClasses = -1)
        {
            SensorObjectClassMapping mapping = new SensorObjectClassMapping();
            mapping.ReInit(type, NbOfClasses);
            return mapping;
        }

        /// <summary>
        /// The first two arrays are inverse lookups filled by Set. MapDependantVirtual holds, for
        /// each virtual class, the mask of virtual classes it extends to.
        /// </summary>
        protected int[] VirtualFromEmbedded = new int[SmartFrameConst.MaxClasses];
        protected int[] EmbeddedFromVirtual = new int[SmartFrameConst.MaxClasses];
        protected UInt16[] MapDependantVirtual = new UInt16[SmartFrameConst.MaxClasses];

        public SensorObjectClassMapping()
        {
            Reset();
        }

        public void Reset()
        {
            usedEmbedded = usedVirtual = 0;
            Array.Clear(VirtualFromEmbedded, 0, SmartFrameConst.MaxClasses);
            Array.Clear(EmbeddedFromVirtual, 0, SmartFrameConst.MaxClasses);
            Array.Clear(MapDependantVirtual, 0, SmartFrameConst.MaxClasses);
        }

        /// <summary>
        /// Compares only usedEmbedded and the embedded-to-virtual array. Dependency masks and
        /// usedVirtual are not compared, and GetHashCode stays the reference-based default, so
        /// equal instances can give different hash codes.
        /// </summary>
        public override bool Equals(object obj)
        {
            var thisObj = obj as SensorObjectClassMapping;
            if (null == thisObj)
            {
                return false;
            }
            if (usedEmbedded != thisObj.usedEmbedded)
            {
                return false;
            }
            for (int i = 0; i < SmartFrameConst.MaxClasses; ++i)
            {
                if (VirtualFromEmbedded[i] != thisObj.VirtualFromEmbedded[i])
                {
                    return false;
                }
            }
            return true;
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        /// <summary>
        /// Only the GRR family gets a special table, and every other unit type gets the identity
        /// mapping. Counts below 0 or above 9, including the default -1, become 9. Counts 5 and 7
        /// to 9 pick a table, while a count such as 6 adds no pairs at all.
        /// </summary>
        public void ReInit(UnitType type, int NbOfClasses = -1)
        {
            switch (type)
            {
                case UnitType.GRR:
                case UnitType.GRR_DSP_UMRR:
                case UnitType.GRR_ADAN_FULL_2xx:
                case UnitType.ComfortDSP2xx:
                case UnitType.GRR_DSP_UMRR_13Obj:
                case UnitType.GRR_ADAN2xx:
                    if (0 > NbOfClasses || 9 < NbOfClasses)
                    {
                        NbOfClasses = 9;
                    }
                    switch (NbOfClasses)
                    {
                        case 5:
                            if (1 == VirtualClassVersion)
                            {
                                Set(
                                DefMapping(0),
                                DefMapping(1),
                                DefMapping(2),
                                DefMapping(3),
                                DefMapping(4)
                                );
                                SetXINGMapping(
                                new Tuple<UInt16, int>(5, 5),
                                new Tuple<UInt16, int>(17, 7),
                                new Tuple<UInt16, int>(17, 8),
                                new Tuple<UInt16, int>(17, 9)
                                );
                            }
                            else
                            {
                                // For example, a GRR with 5 classes under version 2 maps embedded
                                // 3 to virtual 4 and embedded 4 to virtual 7.
                                Set(
                                DefMapping(0),
                                DefMapping(1),
                                DefMapping(2),
                                new Ts(3, 4),
                                new Ts(4, 7)
                                );
                            }
                            break;
                        case 7:
                        case 8:
                        case 9:
                            if (1 == VirtualClassVersion)
                            {
                                Set(
                                DefMapping(0),
                                DefMapping(1),
                                DefMapping(2),
                                new Ts(3, 5),
                                new Ts(4, 3),
                                new Ts(6, 7),
                                new Ts(7, 8),
                                new Ts(8, 9)
                                );
                                SetXINGMapping(
                                new Tuple<UInt16, int>(896, 4)
                                );
                            }
                            else
                            {
                                Set(
                                DefMapping(0),
                                DefMapping(1),
                                DefMapping(2),
                                DefMapping(3),
                                DefMapping(4),
                                DefMapping(6),
                                DefMapping(7),
                                DefMapping(8)
                                );
                            }
                            break;
                        default:
                            break;
                    }
                    break;
                default:
                    Set();
                    break;
            }
        }

        /// <summary>
        /// A null or empty list means the identity mapping of classes 0 to 15. A pair is skipped
        /// when either ID is invalid. Pairs are only added, so if two embedded classes map to one
        /// virtual class, the reverse lookup keeps the last one.
        /// </summary>
        public void Set(params Ts[] mapping)
        {
            if ( null == mapping || 0 == mapping.Length)
            {
                mapping = new Ts[]
                {
                    DefMapping(0),
                    DefMapping(1),
                    DefMapping(2),
                    DefMapping(3),
                    DefMapping(4),
                    DefMapping(5),
                    DefMapping(6),
                    DefMapping(7),
                    DefMapping(8),
                    DefMapping(9),
                    DefMapping(10),
                    DefMapping(11),
                    DefMapping(12),
                    DefMapping(13),
                    DefMapping(14),
                    DefMapping(15)
                };
            }
            foreach (var map in mapping)
            {
                if (Unit.ValidClassID(map.Item1) && Unit.ValidClassID(map.Item2))
                {
                    VirtualFromEmbedded[map.Item1] = map.Item2;
                    EmbeddedFromVirtual[map.Item2] = map.Item1;
                    usedEmbedded = CalcUtil.SetBit(usedEmbedded, map.Item1);
                    usedVirtual = CalcUtil.SetBit(usedVirtual, map.Item2);
                    // Each mapped virtual class depends on itself, so ExtendedVirtualMap keeps
                    // every class that was set here.
                    MapDependantVirtual[map.Item2] = CalcUtil.SetBit(MapDependantVirtual[map.Item2], map.Item2);// M867700-2231
                }
            }
        }

        /// <summary>
        /// The first item of each pair is ORed, as a mask, into the dependency mask of the virtual
        /// class given by the second item. Only the second item is validated, and the used bit sets
        /// are not changed.
        /// </summary>
        public void SetXINGMapping(params Tuple<UInt16, int>[] mapping)
        {
            foreach (var map in mapping)
            {
                if (Unit.ValidClassID(map.Item2))
                {
                    MapDependantVirtual[map.Item2] = CalcUtil.SetMask(MapDependantVirtual[map.Item2], map.Item1);
                }
            }
        }

        /// <summary>
        /// Extends the mask through the dependencies, then keeps only the virtual classes this
        /// sensor actually uses.
        /// </summary>
        public int UpdateClassUsage(int mask)
        {
            return ExtendedVirtualMap(mask) & usedVirtual;
        }

        public int NbOfClasses
        {
            get { return CalcUtil.CountBits(usedEmbedded); }
        }

        public UInt16 UsedVirtualClasses
        {
            get { return usedVirtual; }
        }

        public UInt16 UsedEmbeddedClasses
        {
            get { return usedEmbedded; }
        }

        /// <summary>
        /// Returns -1 for an invalid ID and 0, the unknown class, for a valid embedded class that
        /// has no pair, so unmapped objects count as unclassified.
        /// </summary>
        public int VirtualClass(int EmbeddedClass)
        {
            if (false == Unit.ValidClassID(EmbeddedClass))
            {
                return -1;
            }
            if (false == CalcUtil.IsBitSet(usedEmbedded, EmbeddedClass))
            {
                return 0;
            }
            return VirtualFromEmbedded[EmbeddedClass];
        }

        /// <summary>
        /// Unlike VirtualClass, a virtual class that is valid but unused gives -1 rather than 0.
        /// </summary>
        public int EmbeddedClass(int VirtualClass)
        {
            if (false == Unit.ValidClassID(VirtualClass) || false == CalcUtil.IsBitSet(usedVirtual, VirtualClass))
            {
                return -1;
            }
            return EmbeddedFromVirtual[VirtualClass];
        }

        /// <summary>
        /// Unused virtual bits are dropped first, so EmbeddedClass finds an entry inside the loop.
        /// For example, for a 5-class GRR under version 2, the virtual mask 144 (classes 4 and 7)
        /// gives embedded classes 3 and 4, which is 24.
        /// </summary>
        public UInt16 EmbeddedMap(UInt16 VirtualMask)
        {
            VirtualMask &= usedVirtual;
            UInt16 result = 0;
            for (int i = 0; i < SmartFrameConst.MaxClasses; i++)
            {
                if (CalcUtil.IsBitSet(VirtualMask, i))
                {
                    result = CalcUtil.SetBit(result, EmbeddedClass(i));
                }
            }
            result &= usedEmbedded;
            return result;
        }

        /// <summary>
        /// Mirror of EmbeddedMap, with unused embedded bits dropped first. In the same example,
        /// embedded mask 24 gives virtual mask 144.
        /// </summary>
        public UInt16 VirtualMap(UInt16 EmbeddedMask)
        {
            EmbeddedMask &= usedEmbedded;
            UInt16 result = 0;
            for (int i = 0; i < SmartFrameConst.MaxClasses; ++i)
            {
                if (CalcUtil.IsBitSet(EmbeddedMask, i))
                {
                    result = CalcUtil.SetBit(result, VirtualClass(i));
                }
            }
            result &= usedVirtual;
            return result;
        }

        /// <summary>
        /// Every version value takes the single default branch, which ORs MapDependantVirtual for
        /// each set bit of the mask. Because the accumulator is a UInt16, the returned int always
        /// fits in 16 bits.
        /// </summary>
        public int ExtendedVirtualMap(int VirtualMask)
        {
            UInt16 result = 0;
            switch (VirtualClassVersion)
            {
                default:
                    for (int i = 0; i < SmartFrameConst.MaxClasses; i++)
                    {
                        if (CalcUtil.IsBitSet(VirtualMask, i))
                        {
                            result = CalcUtil.SetMask(result, MapDependantVirtual[i]);
                        }
                    }
                    break;
            }
            return result;
        }
    }
}

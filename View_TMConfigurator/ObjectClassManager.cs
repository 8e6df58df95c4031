/*
 * Keeps one class mapping per sensor key and records which sensors use each virtual class.
 * usedClasses holds one int per virtual class, and bit k of that int is set when sensor key k maps
 * objects into that class. UsedVirtualClasses therefore ORs the classes of all sensors, and
 * IsVirtualClassUsed tests a single class. Adding a mapping removes any old one for the key and
 * then writes that key's bits. Removing clears the key's bits before dropping the entry, so the
 * table and usedClasses stay in step.
 */
using System;
using System.Collections.Generic;
using SmartFrame.Basic;
using SmartFrame.Basic.CANSpec;
using SmartFrame.Modules.DataPro.Interpretation;

namespace SmartFrame.Modules.View.TMConfigurator
{
    public class ObjectClassManager
    {
        /// <summary>
        /// Classes of the average lines without a class manager: those of a sensor with the default
        /// mapping, and those its classes extend to in the fusion.
        /// </summary>
        public static readonly ushort avgSensorLinePattern = SensorObjectClassMapping.Create(UnitType.GRR).UsedVirtualClasses;
        /// <summary>
        /// Expands the default GRR classes through that mapping's dependency table, so the fusion
        /// pattern also covers the classes those defaults extend to.
        /// </summary>
        public static readonly ushort avgFusionLinePattern = (ushort)SensorObjectClassMapping.Create(UnitType.GRR).ExtendedVirtualMap(avgSensorLinePattern);

        /// <summary>
        /// Indexed by virtual class ID, and each element is a bit set of sensor keys. This is why
        /// keys must be 0 to MaxSensors-1 before they are added.
        /// </summary>
        private int[] usedClasses = new int[SmartFrameConst.MaxClasses];
        private Dictionary<int, SensorObjectClassMapping> classMappingPerSensor = new Dictionary<int, SensorObjectClassMapping>();

        public ObjectClassManager()
        {
            RemoveObjectClassMapping();
        }

        public bool IsVirtualClassUsed(int classID)
        {
            if (false == Unit.ValidClassID(classID))
            {
                return false;
            }
            // An invalid ID answers false instead of indexing outside the array.
            return 0 != usedClasses[classID];
        }

        /// <summary>
        /// For example, if sensor 0 uses classes 0 and 2 and sensor 1 uses class 2, elements 0 and
        /// 2 are nonzero and the result is binary 101, which is 5.
        /// </summary>
        public UInt16 UsedVirtualClasses
        {
            get {
                UInt16 result = 0;
                for (int i = 0; i < SmartFrameConst.MaxClasses; ++i)
                {
                    if (0 != usedClasses[i])
                    {
                        result = CalcUtil.SetBit(result, i);
                    }
                }
                return result;
            }
        }

        public SensorObjectClassMapping getMapping(int key)
        {
            return classMappingPerSensor.ContainsKey(key) ? classMappingPerSensor[key] : null;
        }

        /// <summary>
        /// Returns true when the stored mapping changed, and false when an equal mapping is already
        /// stored, in which case nothing is touched. For a known key, the existing object is reset
        /// and reinitialized in place rather than replaced, so a reference obtained from getMapping
        /// sees the new classes.
        /// </summary>
        public bool AddObjectClassMapping(int key, UnitType type, int NbOfClasses = -1)
        {
            SensorObjectClassMapping newMapping = SensorObjectClassMapping.Create(type, NbOfClasses);
            if (false == classMappingPerSensor.ContainsKey(key))
            {
                return AddObjectClassMapping(key, newMapping);
            }
            SensorObjectClassMapping oldMapping = classMappingPerSensor[key];
            if (newMapping.Equals(oldMapping))
            {
                return false;
            }
            oldMapping.Reset();
            oldMapping.ReInit(type, NbOfClasses);
            SetUsedClasses(key, oldMapping.UsedVirtualClasses);
            return true;
        }

        public bool AddObjectClassMapping(int key, SensorObjectClassMapping mapping)
        {
            // Keys outside the sensor range are refused because each key is a bit position inside
            // usedClasses.
            if (0 > key || SmartFrameConst.MaxSensors <= key)
            {
                return false;
            }
            // Clears the old mapping's class bits for this key first, so the previous mapping
            // leaves no stale usage behind.
            RemoveObjectClassMapping(key);
            classMappingPerSensor[key] = mapping;
            SetUsedClasses(key, mapping.UsedVirtualClasses);
            return true;
        }

        /// <summary>
        /// A stored key resets only its own mapping. A negative key that is not stored resets every
        /// mapping. Only the mapping objects are cleared, and usedClasses keeps its bits.
        /// </summary>
        public void ResetObjectMapping(int key = -1)
        {
            if (classMappingPerSensor.ContainsKey(key))
            {
                classMappingPerSensor[key].Reset();
            }
            else
            {
                if (0 > key)
                {
                    foreach (var mapping in classMappingPerSensor.Values)
                    {
                        mapping.Reset();
                    }
                }
            }
        }

        public void RemoveObjectClassMapping()
        {
            Array.Clear(usedClasses, 0, SmartFrameConst.MaxClasses);
            classMappingPerSensor.Clear();
        }

        public bool RemoveObjectClassMapping(int key)
        {
            if (false == classMappingPerSensor.ContainsKey(key))
            {
                return false;
            }
            ResetUsedClasses(key);
            classMappingPerSensor.Remove(key);
            return true;
        }

        /// <summary>
        /// For each class, bit key is set when maskUsed has that class's bit and cleared otherwise,
        /// so one pass overwrites the key's earlier usage. The default mask 0 clears all of the
        /// key's bits.
        /// </summary>
        protected void SetUsedClasses(int key, UInt16 maskUsed = 0)
        {
            for (int i = 0; i < SmartFrameConst.MaxClasses; ++i)
            {
                usedClasses[i] = CalcUtil.UpdateBit(usedClasses[i], key, CalcUtil.IsBitSet(maskUsed, i));
            }
        }

        /// <summary>
        /// With a valid key, only that key's bit is cleared, and only in the classes selected by
        /// maskUsed. An out-of-range key takes the first branch, which clears a mask that
        /// CalcUtil.FillMask produces from preserveMask.
        /// </summary>
        protected void ResetUsedClasses(int key = -1, UInt16 maskUsed = UInt16.MaxValue)
        {
            if (0 > key || SmartFrameConst.MaxSensors <= key)
            {
                int preserveMask = 0;
                for (int i = 0; i < SmartFrameConst.MaxClasses; ++i)
                {
                    usedClasses[i] = CalcUtil.ResetMask(usedClasses[i], CalcUtil.FillMask(ref preserveMask, CalcUtil.IsBitSet(maskUsed, i)));
                }
            }
            else
            {
                for (int i = 0; i < SmartFrameConst.MaxClasses; ++i)
                {
                    usedClasses[i] = CalcUtil.ResetMask(usedClasses[i], CalcUtil.UpdateBit(0, key, CalcUtil.IsBitSet(maskUsed, i)));
                }
            }
        }
    }
}

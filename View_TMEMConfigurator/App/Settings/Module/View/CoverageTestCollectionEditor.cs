/*
 * Configures a collection editor for coverage tests: the constructor hands the collection type to
 * the base editor and sets its form caption from a resource string, while the override supplies
 * the twelve coverage test types that act as new-item types.
 */
using SmartFrame.Modules.View.TMEMConfigurator.Properties;
using System;

namespace SmartFrame.App.Settings.Module.View
{
    public class CoverageTestCollectionEditor : SmartFrame.App.Settings.Editor.CustomCollectionEditor
    {
        public CoverageTestCollectionEditor(Type type)
            : base(type)
        {
            base.collectionFormText = Resources.colEditorCoverageTestText;
        }

        override protected Type[] CreateNewItemTypes()
        {
            // A fresh array is built on every call, so a caller changing one result does not
            // affect later calls.
            return new Type[] {
                        typeof(TriggerStatisticsCoverageTest),
                        typeof(TriggerCoverageTest),
                        typeof(StatisticsCoverageTest),
                        typeof(CountingZoneCoverageTest),
                        typeof(TrafficAngleCoverageTest),
                        typeof(SensorTypeCoverageTest),
                        typeof(MountingHighCoverageTest),
                        typeof(ElevationCoverageTest),
                        typeof(InterferencesCoverageTest),
                        typeof(LanesCoverageTest),
                        typeof(ZonesCoverageTest),
                        typeof(ZonesAOICoverageTest)
            };
        }
    }
}

/*
 * Supplies the collection editors for the target-draw settings property grid; each subclasses
 * CustomCollectionEditor, takes its dialog title from resources and changes how items are created,
 * removed or labelled. The target object class editor numbers new classes past the highest
 * existing number. The sensor drawing editor shows only part of the sensor list and remembers
 * where each shown item sits, so SetItems can merge the edits back into the full list. The
 * configuration editor points each item's Parent at the settings object being edited.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Design;
using System.Drawing;
using System.Windows.Forms;
using SmartFrame.App.Manager;
using SmartFrame.App.Settings.Editor;
using SmartFrame.Modules.View.TargetDraw.Properties;

namespace SmartFrame.App.Settings.Module.View
{
    public class TargetObjectClassCollectionEditor : CustomCollectionEditor
    {
        public TargetObjectClassCollectionEditor(Type type)
          : base(type)
        {
            this.collectionFormText = Resources.colEditorTargetObjectClassesText;
        }
        /// <summary>
        /// Numbers a new class one past the highest Number in the edited TargetDrawSettings, so
        /// numbers stay unique and gaps are kept: existing numbers 1, 4 and 2 give 5, and an empty
        /// list gives 1 because the search starts at 0.
        /// </summary>
        protected override object CreateInstance(Type itemType)
        {
            if (!(itemType == typeof(TargetObjectClassSettings)))
                return base.CreateInstance(itemType);

            int max_num = 0;
            foreach (TargetObjectClassSettings set in (this.Context.Instance as TargetDrawSettings).TargetObjectClasses)
            {
                if (set.Number > max_num)
                {
                    max_num = set.Number;
                }
            }
            return new TargetObjectClassSettings(max_num + 1);
        }
        /// <summary>
        /// The settings object decides through CanRemoveTargetObjectClass whether classes may be
        /// removed; the base rule applies only when the context instance is not a
        /// TargetDrawSettings.
        /// </summary>
        protected override bool CanRemoveInstance(object value)
        {
            if (value is TargetObjectClassSettings)
                return (Context.Instance as TargetDrawSettings)?.CanRemoveTargetObjectClass ?? base.CanRemoveInstance(value);

            return base.CanRemoveInstance(value);
        }
        protected override string GetDisplayText(object value)
        {
            TargetObjectClassSettings set = value as TargetObjectClassSettings;
            if (set == null)
                return base.GetDisplayText(value);
            // A class numbered 3 and named Car shows as " 3: Car - " followed by the text of its
            // drawing parameter.
            return String.Format(" {0}: {1} - {2}", set.Number, set.Name, set.DrawingParameter.ToString());
        }
    }
    public class GuideLine2DCollectionEditor : CustomCollectionEditor
    {
        public GuideLine2DCollectionEditor(Type type) : base(type)
        {
            this.collectionFormText = Resources.colEditorGuideLineText;
        }
    }
    /// <summary>
    /// Edits the sensor drawing list but hides entries whose UsageType is from 10 to 31. mapToNr
    /// holds the full-list position of each item the dialog shows, and numberOfSensors tracks the
    /// full list length, including items added or removed in the dialog.
    /// </summary>
    public class SensorDrawingCollectionEditor : CustomCollectionEditor
    {
        private object drawingSettings;
        /// <summary>
        /// -1 marks "not yet counted"; GetItems sets it from the collection size on first use and
        /// whenever a different collection is edited, so later calls on the same collection keep
        /// the count adjusted by add and remove.
        /// </summary>
        private int numberOfSensors = -1;
        /// <summary>
        /// Index i holds the full-list position of the i-th shown item; GetItems rebuilds it and
        /// CreateInstance appends new positions after it.
        /// </summary>
        private List<int> mapToNr = new List<int>();
        
        public SensorDrawingCollectionEditor(Type type) : base(type)
        {

        }
        
        /// <summary>
        /// Names the new sensor after the next full-list position and records that position: with 5
        /// sensors the new item gets the name for index 5, mapToNr gains 5 and the count becomes 6.
        /// </summary>
        protected override object CreateInstance(Type itemType)
        {
            object retValue = base.CreateInstance(itemType);
            SensorDrawingSettings sensorDrawing = retValue as SensorDrawingSettings;
            if (sensorDrawing != null)
            {
                sensorDrawing.SensorName = HelperMethods.Instance.GetSensorName(drawingSettings, numberOfSensors);
            }
            mapToNr.Add(numberOfSensors);
            numberOfSensors++;
            return retValue;
        }
        protected override void DestroyInstance(object instance)
        {
            // Only the count shrinks here; mapToNr keeps its entries, and SetItems drops the
            // positions recorded past the final item count.
            numberOfSensors--;
            base.DestroyInstance(instance);
        }
        protected override CollectionForm CreateCollectionForm()
        {
            CollectionForm collForm = base.CreateCollectionForm();
            // Reaches into the base dialog's layout by control position: buttons at positions 0
            // and 7 of the top panel are disabled, and any other control type at those positions
            // is left as it is.
            TableLayoutPanel panel = collForm.Controls[0] as TableLayoutPanel;
            if(panel != null)
            {
                if (panel.Controls[7] is Button)
                 (panel.Controls[7] as Button).Enabled = false;
                if (panel.Controls[0] is Button)
                    (panel.Controls[0] as Button).Enabled = false;
            }
            collForm.Size = new Size(660, 650);
            collForm.Text = Resources.colEditorSensorDrawingText;
            return collForm;
        }

        protected override string GetDisplayText(object value)
        {
            SensorDrawingSettings sensorDrawing = value as SensorDrawingSettings;
            if (sensorDrawing != null)
            {
                return sensorDrawing.SensorName;
            }
            return base.GetDisplayText(value);
        }
        protected override object[] GetItems(object editValue)
        {
            ICollection<SensorDrawingSettings> collection = editValue as ICollection<SensorDrawingSettings>;
            List<SensorDrawingSettings> entries = new List<SensorDrawingSettings>();
            if (collection != null)
            {
                if(numberOfSensors == -1 || !ReferenceEquals(drawingSettings, editValue))
                {
                    numberOfSensors = collection.Count;
                }
                drawingSettings = editValue;
                mapToNr.Clear();
                int counter = 0;
                foreach (SensorDrawingSettings entry in collection)
                {
                    if (entry != null)
                    {
                        // Names starting with "@" are kept; every other non-null entry gets the
                        // helper's name for its full-list position.
                        if (!entry.SensorName.StartsWith("@"))
                        {
                            // No HSC sensor name => overwrite SensorName
                            entry.SensorName = HelperMethods.Instance.GetSensorName(editValue, counter);
                        }
                    }
                    // Null entries and entries with UsageType 10 through 31 stay out of the dialog
                    // but still advance counter, so UsageTypes 0, 15 and 40 show two items and
                    // give mapToNr [0, 2].
                    if (entry != null && (entry.UsageType < 10 || entry.UsageType >= 32))
                    {
                        entries.Add(entry);
                        mapToNr.Add(counter);
                    }
                    ++counter;
                }
            }
            return entries.ToArray();
        }
        protected override object SetItems(object editValue, object[] value)
        {
            ICollection<SensorDrawingSettings> collection = editValue as ICollection<SensorDrawingSettings>;
            if (collection == null)
            {
                return editValue;
            }
            // Starts from the full stored list so hidden entries keep their places, padding it up
            // to numberOfSensors before the shown items are written back.
            List<SensorDrawingSettings> entries = new List<SensorDrawingSettings>(collection);
            while(entries.Count < numberOfSensors)
            {
                // Add NonDrawing entries - should never happen (only possible if Sensorcount in HSC adapted but not in Drawing configuration)
                entries.Add(new SensorDrawingSettings { SensorName = HelperMethods.Instance.GetSensorName(editValue, entries.Count) });
            }
            // Continuing the example, the edited items go to positions 0 and 2, while position 1
            // keeps its hidden entry.
            for(int i = 0; i < value.Length; ++i)
            {
                entries[mapToNr[i]] = value[i] as SensorDrawingSettings;
            }
            // Removes the full-list entries recorded after the last kept item, walking mapToNr
            // from its end; because GetItems and CreateInstance record ascending positions, higher
            // indices go first and removals do not shift those still pending.
            for(int i = mapToNr.Count -1; i >= value.Length; --i)
            {
                entries.RemoveAt(mapToNr[i]);
            }
            // The collection is refilled in place, so the same instance goes back to the caller.
            collection.Clear();
            foreach(SensorDrawingSettings entry in entries)
            {
                collection.Add(entry);
            }
            return collection;
        }
    }
    public class TargetObjectsConfigurationCollectionEditor : CustomCollectionEditor
    {
        public TargetObjectsConfigurationCollectionEditor(Type type)
          : base(type)
        {
            this.collectionFormText = Resources.colEditorTargetObjectsConfigurationsText;
        }
        protected override string GetDisplayText(object value)
        {
            if (value is TargetObjectsConfigurationSettings)
                return "Version " + ((TargetObjectsConfigurationSettings)value).Version;

            return base.GetDisplayText(value);
        }
        /// <summary>
        /// Items added in the dialog get their Parent here, when the list is written back.
        /// </summary>
        protected override object SetItems(object editValue, object[] value)
        {
            foreach (object item in value)
            {
                ((TargetObjectsConfigurationSettings)item).Parent = (TargetDrawSettings)Context.Instance;
            }
            return base.SetItems(editValue, value);
        }
        /// <summary>
        /// Sets Parent on the existing items before the base editor opens the dialog; SetItems
        /// repeats this for the items the dialog returns.
        /// </summary>
        public override object EditValue(System.ComponentModel.ITypeDescriptorContext context, IServiceProvider provider, object value)
        {
            foreach (var item in value as System.Collections.IEnumerable)
            {
                ((TargetObjectsConfigurationSettings)item).Parent = (TargetDrawSettings)context.Instance;
            }
            return base.EditValue(context, provider, value);
        }
    }
}

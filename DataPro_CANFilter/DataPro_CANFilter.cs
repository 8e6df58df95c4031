/*
 * Passes CAN data items from one input sink to one output source, filtering and routing them on
 * the way when the settings ask for it. The settings choose one of three paths for each new item:
 * filter and then optionally route, route only, or insert straight away. Routing inserts one clone
 * of the item for each matching route, with the target CAN number set. The insert results become
 * the sync answer. Events that carry no new data item are forwarded unchanged.
 */
using System.Windows.Forms;
using SmartFrame.App.Module;
using SmartFrame.App.Module.IO;
using System.Collections.Generic;
using SmartFrame.Basic;
using SmartFrame.App.Settings.Module.DataPro;
using SmartFrame.App.Settings;
using SmartFrame.Generic;

namespace SmartFrame.Modules.DataPro.CANFilter
{
    public class DataPro_CANFilter : IOModule
    {
        private CANFilterSettings settings;

        private readonly TDataSink<SFDataItem> dataInput = new TDataSink<SFDataItem>();
        private readonly TDataSource<SFDataItem> dataOutput = new TDataSource<SFDataItem>();

        /// <summary>
        /// Lets up to 10 data sources feed the input sink.
        /// </summary>
        public DataPro_CANFilter()
        {
            (this.dataInput as DataSink).MaxNrDataSources = 10;
        }

        #region Methods

        #region Public
        
        /// <summary>
        /// Creates the datainterfaces.
        /// </summary>
        public override void CreateDataInterfaces()
        {
            string className = this.GetType().Name;

            this.dataInput.module = className;
            dataInterfaces.Add(this.dataInput);
            this.dataInput.MaxBufferSize = 0;
            // Every event reaching the sink goes through the handler below.
            this.dataInput.GotNewDataEvent += canDataInput_GotNewDataEvent;

            this.dataOutput.module = className;
            dataInterfaces.Add(this.dataOutput);
            this.dataOutput.MaxBufferSize = 1000;
        }

        #endregion

        #region Protected
        protected override void CreateMenuItemList()
        {
            // The list is empty, so this module adds no menu items.
            this.tsmiList = new List<ToolStripMenuItem>();
        }


        #endregion

        #endregion

        #region Properties

        #region Public

        public override object Settings
        {
            get
            {
                return settings;
            }
            set
            {
                // Unsubscribes from the previous settings before switching, so an old settings
                // object no longer reaches this module.
                if (this.settings != null)
                    this.settings.PropertyChanged -= settings_PropertyChanged;
                this.settings = (CANFilterSettings)value;
                if (this.settings != null)
                    this.settings.PropertyChanged += settings_PropertyChanged;
            }
        }

        #endregion

        #endregion

        #region EventHandlers

        void settings_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
        }


        #endregion

        #region datasink NewData
        void canDataInput_GotNewDataEvent(object sender, DataEventArgs e)
        {
            // Only data events that carry an SFDataItem are filtered or routed. Every other event
            // goes to the output unchanged.
            if ((e.SyncType == SyncType.NewData || e.SyncType == SyncType.NewDataSilent) && e.NewData is SFDataItem)
            {
                SFDataItem newData = e.NewData as SFDataItem;

                int returnVal = 0;

                // ApplyFilter takes precedence. In that case ApplyRouter is checked inside
                // CheckFilterAndRouter.
                if (this.settings.ApplyFilter)
                {
                    returnVal = CheckFilterAndRouter(newData);
                }
                else if (this.settings.ApplyRouter)
                {
                    returnVal = CheckRouter(newData);
                }
                else
                {
                    // InsertData returns 1 when a module behind answered that the item completed
                    // a frame; only that value is passed on as the sync answer.
                    returnVal = this.dataOutput.InsertData(newData);
                }

                // Only send the awnser if the data is inserted
                if (returnVal == 1)
                    e.SyncAwnser = SyncAwnserType.NewFrame;

            }
            else
                dataOutput.RaiseNewDataEvent(e);
        }
        #endregion

        private int CheckFilterAndRouter(SFDataItem newData)
        {
            // The result is null when settings or the filter are missing. Only an explicit false
            // drops the item, so null lets it through.
            bool? dataOK = settings?.DataFilter?.DataOKForFilter(newData);
            if (dataOK == false)
            {
                // -1 marks a rejected item and never sets the sync answer.
                return -1;
            }
            if (this.settings.ApplyRouter)
                return CheckRouter(newData);
            else
                return this.dataOutput.InsertData(newData);
        }

        private int CheckRouter(SFDataItem newData)
        {
            bool treated = false;
            int returnVal = 0;
            // Walks the routes from last to first. With routes 1 to 2 and 1 to 3, an item on CAN 1
            // is inserted first as CAN 3, then as CAN 2.
            for (int i = this.settings.RouteDefinitions.Count - 1; i >= 0; i--)
            {
                CANRouteDefinition def = this.settings.RouteDefinitions[i];
                if (newData.CAN == def.RouteFromCANNr)
                {
                    // Each match inserts a clone, so the original item keeps its CAN number and is
                    // not forwarded itself.
                    SFDataItem routeData = newData.Clone() as SFDataItem;
                    routeData.CAN = def.RouteToCANNr;
                    returnVal += this.dataOutput.InsertData(routeData);
                    treated = true;
                }
            }
            if (!treated)
            {
                // Items that match no route pass through unchanged.
                returnVal = this.dataOutput.InsertData(newData);
            }

            // Any positive sum of insert results gives 1 and anything else gives 0. For example,
            // results of 1 and 0 give 1.
            return returnVal > 0 ? 1 : 0;
        }
    }
}

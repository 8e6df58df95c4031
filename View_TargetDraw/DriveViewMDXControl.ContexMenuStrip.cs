/*
 * Builds and runs the right-click menu of the drawing control, which toggles what is drawn by
 * writing the control's settings object. InitializeContextMenuItems creates the strip, nests the
 * items and wires their Click events, mostly to contextMenu_Click, which maps the clicked item to
 * one settings flag and calls Invalidate to redraw. Each time the menu opens,
 * UpdateContextMenuItems copies the settings back onto the check marks, so settings and menu stay
 * in step. The two dispose methods undo that wiring and must run before the item fields are
 * reused; the debug-line helpers build a separate category submenu with its own handlers.
 */
using Microsoft.DirectX.Direct3D;
using SmartFrame.Generic.Interfaces;
using SmartFrame.Modules.View.TargetDraw.BackGroundImage;
using System;
using System.Windows.Forms;
using SmartFrame.Modules.View.TargetDraw.Properties;
using SmartFrame.App.Settings.Module.View;
using SmartFrame.App.Manager;
using System.ComponentModel;

namespace SmartFrame.Modules.View.TargetDraw
{
    public partial class DriveViewMDXControl : Generic.DX3D.DirectXBase, IWorldScreen
    {
        /// <summary>
        /// This function initializes all context menu strip items. The flags are initialized with the actual settings and every menu item is connected with the contextMenu_Click function.
        /// </summary>
        private void InitializeContextMenuItems()
        {
            // With no settings there are no values for the check marks, so the whole build is
            // skipped and ContextMenuStrip is left as it was.
            if (settings == null)
            {
                return;
            }

            // A new strip is created on every call; its Opening event refreshes the check marks
            // before each display.
            ContextMenuStrip = new ContextMenuStrip();
            ContextMenuStrip.Opening += new CancelEventHandler(ContextMenuStrip_Opening);
            ContextMenuStrip.Items.Add(this.cmiAlarmZone);
            ContextMenuStrip.Items.Add(this.cmiBackgroundImage);
            // The background image entry is a toggle, and its drop-down holds a setup action that
            // opens a dialog instead of switching a flag.
            this.cmiBackgroundImage.DropDownItems.Add(this.cmiSetupBackgroundImage);
            this.cmiSetupBackgroundImage.Click += new EventHandler(this.cmiSetupBackgroundImage_Click);
            ContextMenuStrip.Items.Add(this.cmiCameraRanges);
            ContextMenuStrip.Items.Add(this.cmiGuideLines);
            ContextMenuStrip.Items.Add(this.cmiRadarBarriers);
            ContextMenuStrip.Items.Add(this.cmiSensorBeams);
            this.cmiSensorBeams.DropDownItems.Add(this.cmiSensorBeamsLegend);
            // Keeps the sensor beam submenu open after one of its items is clicked, so the legend
            // can be toggled without reopening the menu.
            cmiSensorBeams.DropDown.Closing += DropDown_Closing;

            ContextMenuStrip.Items.Add(this.cmiShowObjects);
            ContextMenuStrip.Items.Add(this.cmiShowCrashBarriers);
            ContextMenuStrip.Items.Add(this.cmiShowLanes);
            ContextMenuStrip.Items.Add(this.cmiShowRangeLines);
            ContextMenuStrip.Items.Add(this.cmiPolygons);
            ContextMenuStrip.Items.Add(this.cmiShowGrid);

            // Only the items added so far get the shared toggle handler and CheckOnClick; the save
            // and copy items are added later so they stay plain actions with their own handlers.
            foreach (ToolStripMenuItem item in ContextMenuStrip.Items)
            {
                item.Click += new EventHandler(contextMenu_Click);
                // With CheckOnClick the framework flips Checked before Click is raised, so
                // contextMenu_Click reads the new state.
                item.CheckOnClick = true;
            }

            // Same guard as at the start of the method, placed just before settings is read.
            if (settings == null)
            {
                return;
            }

            cmiAlarmZone.Checked = settings.ShowAlarmZones;
            cmiBackgroundImage.Checked = settings.BackGroundImageSettings.ShowImage;
            cmiCameraRanges.Checked = settings.ShowCameraRanges;
            cmiGuideLines.Checked = settings.ShowGuideLines;
            cmiRadarBarriers.Checked = settings.ShowRadarBarriers;
            cmiSensorBeams.Checked = settings.ShowSensorBeams;
            cmiSensorBeamsLegend.Checked = settings.ShowSensorBeamsLegend;

            // Sub-items of the sensor beam entry, here only the legend item, are wired like the
            // top-level toggles.
            foreach (ToolStripMenuItem item in cmiSensorBeams.DropDownItems)
            {
                item.Click += new EventHandler(contextMenu_Click);
                item.CheckOnClick = true;
            }

            cmiShowObjects.Checked = settings.ShowObjects;
            // The display type entry is only a submenu header; it is always shown as checked.
            cmiDisplayType.Checked = true;
            cmiShowCrashBarriers.Checked = settings.ShowCrashBarriers;
            cmiShowLanes.Checked = settings.ShowLanes;
            cmiShowRangeLines.Checked = settings.ShowRangeLines;
            cmiPolygons.Checked = settings.ShowPolygons;
            cmiShowGrid.Checked = settings.ShowGrid;
            cmiShowObjectsProjected.Checked = settings.ProjectObjects;
            cmiShowObjectsOCSpecified.Checked = settings.ObjectClassDrawingSettings.ObjectClassDrawingEnabled;
            cmiShowObjectsSensorSpecified.Checked = !settings.ObjectClassDrawingSettings.ObjectClassDrawingEnabled;
            cmiShowTail.Checked = settings.ShowTail;

            // All four display modes are unchecked first so that exactly the one matching
            // settings.DisplayType ends up checked. If DisplayType matches no case, none is
            // checked and the header text is left unchanged.
            cmiDisplayStable.Checked = 
                cmiDisplayVehicle.Checked = 
                    cmiDisplayVehicleBearing.Checked = 
                        cmiDisplayLocalSpace.Checked = false;

            switch (settings.DisplayType)
            {
                case DisplayTypes.Stable:
                    cmiDisplayStable.Checked = true;
                    // The header shows the current mode, e.g. the resource text, then ": ", then
                    // the text of the Stable item.
                    cmiDisplayType.Text = Resources.ContextMenu_DisplayType + @": " + cmiDisplayStable.Text;
                    break;
                case DisplayTypes.Vehicle:
                    cmiDisplayVehicle.Checked = true;
                    cmiDisplayType.Text = Resources.ContextMenu_DisplayType + @": " + cmiDisplayVehicle.Text;
                    break;
                case DisplayTypes.VehicleBearing:
                    cmiDisplayVehicleBearing.Checked = true;
                    cmiDisplayType.Text = Resources.ContextMenu_DisplayType + @": " + cmiDisplayVehicleBearing.Text;
                    break;
                case DisplayTypes.LocalSpace:
                    cmiDisplayLocalSpace.Checked = true;
                    cmiDisplayType.Text = Resources.ContextMenu_DisplayType + @": " + cmiDisplayLocalSpace.Text;
                    break;
            }

            // Clearing first means a repeated call rebuilds this drop-down rather than appending
            // the same items again.
            cmiDisplayType.DropDownItems.Clear();
            cmiDisplayType.DropDownItems.Add(cmiShowTail);
            cmiDisplayType.DropDownItems.Add(cmiDisplayStable);
            cmiDisplayType.DropDownItems.Add(cmiDisplayVehicle);
            cmiDisplayType.DropDownItems.Add(cmiDisplayVehicleBearing);
            cmiDisplayType.DropDownItems.Add(cmiDisplayLocalSpace);

            foreach (ToolStripMenuItem i in cmiDisplayType.DropDownItems)
            {
                // The four mode items get Click handlers but, unlike the tail item, no
                // CheckOnClick; contextMenu_Click sets their check marks itself, one mode at a
                // time.
                i.Click += new EventHandler(this.contextMenu_Click);
            }

            cmiShowTail.CheckOnClick = true;

            cmiShowObjects.DropDownItems.Clear();
            // The object drawing options are only offered when HelperMethods grants access to the
            // object class drawing settings; otherwise the objects submenu stays empty and the
            // loop below does nothing.
            if (HelperMethods.Instance.IsAccessAllowed(settings.ObjectClassDrawingSettings))
            {
                cmiShowObjects.DropDownItems.Add(cmiShowObjectsOCSpecified);
                cmiShowObjects.DropDownItems.Add(cmiShowObjectsSensorSpecified);
                cmiShowObjects.DropDownItems.Add(cmiShowObjectsProjected);
                cmiShowObjects.DropDownItems.Add(cmiDisplayType);
                cmiShowObjects.DropDownItems.Add(cmiShowIDAtObjects);
                cmiShowObjects.DropDownItems.Add(cmiShowSpeedAtObjects);
                // Keeps the objects submenu open while several of its options are toggled in a
                // row.
                cmiShowObjects.DropDown.Closing += DropDown_Closing;
            }

            foreach (ToolStripMenuItem item in cmiShowObjects.DropDownItems)
            {
                // The display type header already had its sub-items wired above and is not a
                // toggle itself, so it gets neither the handler nor CheckOnClick.
                if (cmiDisplayType.Equals(item))
                {
                    continue;
                }
                item.Click += new EventHandler(contextMenu_Click);
                item.CheckOnClick = true;
            }

            // Wired like the other toggles so a click writes AddEgoSpeedToObjectSpeed through
            // contextMenu_Click.
            cmiAddEgoSpeedToObjectSpeed.Click += new EventHandler(this.contextMenu_Click);
            cmiAddEgoSpeedToObjectSpeed.CheckOnClick = true;

            // The save and copy items are added after the toggle loops, so they get only their own
            // Click handlers.
            this.cmiSaveScreenToFile.Click += new System.EventHandler(this.cmiSaveScreenToFile_Click);
            this.ContextMenuStrip.Items.Add(this.cmiSaveScreenToFile);
            this.cmiCopyScreenToClipboard.Click += new System.EventHandler(this.cmiCopyScreenToClipboard_Click);
            this.ContextMenuStrip.Items.Add(this.cmiCopyScreenToClipboard);

            cmiResetView.Click += new EventHandler(cmiResetView_Click);

            cmiShowSpeedAtObjects.Checked = settings.ShowSpeedAtObjects;
            cmiShowIDAtObjects.Checked = settings.ShowIDAtObjects;
            cmiAddEgoSpeedToObjectSpeed.Checked = settings.AddEgoSpeedToObjectSpeed;
        }

        /// <summary>
        /// This function disposes all context menu strip items and initializes them to null.
        /// </summary>
        protected void disposeContextMenuStrip()
        {
            // Does nothing when the strip was never built or was already disposed, since
            // ContextMenuStrip is set to null at the end.
            if (ContextMenuStrip != null)
            {
                // Removing a newly created delegate works because delegates are equal when they
                // share target and method.
                ContextMenuStrip.Opening -= new CancelEventHandler(ContextMenuStrip_Opening);
                foreach (ToolStripItem condStrip in ContextMenuStrip.Items)
                {
                    // Items already disposed are skipped so that detaching their handler is not
                    // attempted on a dead item.
                    if (!condStrip.IsDisposed)
                        condStrip.Click -= new EventHandler(contextMenu_Click);
                }

                // The items are detached from the strip before the strip itself is disposed; the
                // item fields still point at them afterwards.
                ContextMenuStrip.Items.Clear();
                ContextMenuStrip.Dispose();
                ContextMenuStrip = null;
            }
        }
        /// <summary>
        /// Tears down everything InitializeContextMenuItems and the debug-line helpers wired: first
        /// the strip itself, then each nested drop-down and each item field. Every field is set to
        /// null after its handlers are removed, so a second call finds the fields null and skips
        /// them. Removing a Closing or Click handler that was never added has no effect, so the
        /// code does not need to know which submenus were built.
        /// </summary>
        private void ContextMenuItemsDispose()
        {
            disposeContextMenuStrip();

            if (cmiSetupBackgroundImage != null)
            { cmiSetupBackgroundImage.Click -= new EventHandler(cmiSetupBackgroundImage_Click); cmiSetupBackgroundImage = null; }
            if (cmiSensorBeams != null)
            {
                cmiSensorBeams.DropDown.Closing -= DropDown_Closing;
                // Sub-items of nested drop-downs are not in the strip's top-level Items, so their
                // Click handlers are removed here separately.
                foreach (ToolStripItem p in cmiSensorBeams.DropDownItems)
                    if (!p.IsDisposed)
                        p.Click -= new EventHandler(contextMenu_Click);
                cmiSensorBeams.DropDownItems.Clear();
                cmiSensorBeams = null;
            }
            if (cmiShowDebugLines != null)
            {
                // The debug-lines categories use their own Click handlers, not contextMenu_Click,
                // so this loop only removes the shared handler and the categories keep theirs.
                cmiShowDebugLines.DropDown.Closing -= DropDown_Closing;
                foreach (ToolStripItem p in cmiShowDebugLines.DropDownItems)
                    if (!p.IsDisposed)
                        p.Click -= new EventHandler(contextMenu_Click);
                cmiShowDebugLines.DropDownItems.Clear();
                cmiShowDebugLines = null;
            }
            if (cmiDisplayType != null)
            {
                cmiDisplayType.DropDown.Closing -= DropDown_Closing;
                foreach (ToolStripItem p in cmiDisplayType.DropDownItems)
                    if (!p.IsDisposed)
                        p.Click -= new EventHandler(contextMenu_Click);
                cmiDisplayType.DropDownItems.Clear();
                cmiDisplayType = null;
            }
            if (cmiShowObjects != null)
            {
                cmiShowObjects.DropDown.Closing -= DropDown_Closing;
                foreach (ToolStripItem p in cmiShowObjects.DropDownItems)
                    if (!p.IsDisposed)
                        p.Click -= new EventHandler(contextMenu_Click);
                cmiShowObjects.DropDownItems.Clear();
                cmiShowObjects = null;
            }
            if (cmiAddEgoSpeedToObjectSpeed != null)
            { cmiAddEgoSpeedToObjectSpeed.Click -= new EventHandler(contextMenu_Click); cmiAddEgoSpeedToObjectSpeed = null; }
            if (cmiSaveScreenToFile != null)
            { cmiSaveScreenToFile.Click -= new EventHandler(cmiSaveScreenToFile_Click); cmiSaveScreenToFile = null; }
            if (cmiCopyScreenToClipboard != null)
            { cmiCopyScreenToClipboard.Click -= new EventHandler(cmiCopyScreenToClipboard_Click); cmiCopyScreenToClipboard = null; }
            if (cmiResetView != null)
            { cmiResetView.Click -= new EventHandler(cmiResetView_Click); cmiResetView = null; }
            if (cmiDBFFan != null)
            { cmiDBFFan.Click -= new EventHandler(contextMenu_Click); cmiDBFFan = null; }
            if (cmiHeatMap != null)
            { cmiHeatMap.Click -= new EventHandler(contextMenu_Click); cmiHeatMap = null; }
            if (cmiSuppressDeletedTargets != null)
            { cmiSuppressDeletedTargets.Click -= new EventHandler(contextMenu_Click); cmiSuppressDeletedTargets = null; }
            if (cmiShowConfirmedTracksOnly != null)
            { cmiShowConfirmedTracksOnly.Click -= new EventHandler(contextMenu_Click); cmiShowConfirmedTracksOnly = null; }
            if (cmiShowGrid != null)
            { cmiShowGrid.Click -= new EventHandler(contextMenu_Click); cmiShowGrid = null; }
            if (cmiPolygons != null)
            { cmiPolygons.Click -= new EventHandler(contextMenu_Click); cmiPolygons = null; }
            if (cmiShowRangeLines != null)
            { cmiShowRangeLines.Click -= new EventHandler(contextMenu_Click); cmiShowRangeLines = null; }
            if (cmiShowLanes != null)
            { cmiShowLanes.Click -= new EventHandler(contextMenu_Click); cmiShowLanes = null; }
            if (cmiShowCrashBarriers != null)
            { cmiShowCrashBarriers.Click -= new EventHandler(contextMenu_Click); cmiShowCrashBarriers = null; }
            if (cmiShowIDAtObjects != null)
            { cmiShowIDAtObjects.Click -= new EventHandler(contextMenu_Click); cmiShowIDAtObjects = null; }
            if (cmiShowSpeedAtObjects != null)
            { cmiShowSpeedAtObjects.Click -= new EventHandler(contextMenu_Click); cmiShowSpeedAtObjects = null; }
            if (cmiShowTail != null)
            { cmiShowTail.Click -= new EventHandler(contextMenu_Click); cmiShowTail = null; }
            if (cmiShowObjectsProjected != null)
            { cmiShowObjectsProjected.Click -= new EventHandler(contextMenu_Click); cmiShowObjectsProjected = null; }
            if (cmiShowObjectsSensorSpecified != null)
            { cmiShowObjectsSensorSpecified.Click -= new EventHandler(contextMenu_Click); cmiShowObjectsSensorSpecified = null; }
            if (cmiShowObjectsOCSpecified != null)
            { cmiShowObjectsOCSpecified.Click -= new EventHandler(contextMenu_Click); cmiShowObjectsOCSpecified = null; }
            if (cmiSensorBeamsLegend != null)
            { cmiSensorBeamsLegend.Click -= new EventHandler(contextMenu_Click); cmiSensorBeamsLegend = null; }
            if (cmiRadarBarriers != null)
            { cmiRadarBarriers.Click -= new EventHandler(contextMenu_Click); cmiRadarBarriers = null; }
            if (cmiGuideLines != null)
            { cmiGuideLines.Click -= new EventHandler(contextMenu_Click); cmiGuideLines = null; }
            if (cmiCameraRanges != null)
            { cmiCameraRanges.Click -= new EventHandler(contextMenu_Click); cmiCameraRanges = null; }
            if (cmiBackgroundImage != null)
            { cmiBackgroundImage.Click -= new EventHandler(contextMenu_Click); cmiBackgroundImage = null; }
            if (cmiAlarmZone != null)
            { cmiAlarmZone.Click -= new EventHandler(contextMenu_Click); cmiAlarmZone = null; }
        }

        /// <summary>
        /// The check states are brought up to date each time the menu opens.
        /// </summary>
        protected virtual void ContextMenuStrip_Opening(object sender, CancelEventArgs e)
        {
            // Runs before the menu is displayed, so any change made to settings since the last
            // opening appears in the check marks.
            UpdateContextMenuItems();
        }

        /// <summary>
        /// This method updates the checked state of the context menu items to keep them up to date
        /// </summary>
        protected virtual void UpdateContextMenuItems()
        {
            if (settings == null)
            {
                return;
            }

            cmiAlarmZone.Checked = settings.ShowAlarmZones;
            cmiBackgroundImage.Checked = settings.BackGroundImageSettings.ShowImage;
            cmiCameraRanges.Checked = settings.ShowCameraRanges;
            cmiGuideLines.Checked = settings.ShowGuideLines;
            cmiRadarBarriers.Checked = settings.ShowRadarBarriers;
            cmiSensorBeams.Checked = settings.ShowSensorBeams;
            cmiSensorBeamsLegend.Checked = settings.ShowSensorBeamsLegend;

            cmiShowObjects.Checked = settings.ShowObjects;
            cmiDisplayType.Checked = true;
            cmiShowCrashBarriers.Checked = settings.ShowCrashBarriers;
            cmiShowLanes.Checked = settings.ShowLanes;
            cmiShowRangeLines.Checked = settings.ShowRangeLines;
            cmiPolygons.Checked = settings.ShowPolygons;
            cmiShowGrid.Checked = settings.ShowGrid;
            cmiShowObjectsProjected.Checked = settings.ProjectObjects;
            // The object class item and the sensor item are always set as opposites of one flag,
            // so exactly one of the pair is checked.
            cmiShowObjectsOCSpecified.Checked = settings.ObjectClassDrawingSettings.ObjectClassDrawingEnabled;
            cmiShowObjectsSensorSpecified.Checked = !settings.ObjectClassDrawingSettings.ObjectClassDrawingEnabled;
            cmiShowTail.Checked = settings.ShowTail;

            // As in initialization, all four modes are cleared before the switch checks the one
            // that matches settings.DisplayType.
            cmiDisplayStable.Checked = 
                cmiDisplayVehicle.Checked = 
                    cmiDisplayVehicleBearing.Checked =   
                        cmiDisplayLocalSpace.Checked = false;

            switch (settings.DisplayType)
            {
                case DisplayTypes.Stable:
                    cmiDisplayStable.Checked = true;
                    cmiDisplayType.Text = Resources.ContextMenu_DisplayType + @": " + cmiDisplayStable.Text;
                    break;
                case DisplayTypes.Vehicle:
                    cmiDisplayVehicle.Checked = true;
                    cmiDisplayType.Text = Resources.ContextMenu_DisplayType + @": " + cmiDisplayVehicle.Text;
                    break;
                case DisplayTypes.VehicleBearing:
                    cmiDisplayVehicleBearing.Checked = true;
                    cmiDisplayType.Text = Resources.ContextMenu_DisplayType + @": " + cmiDisplayVehicleBearing.Text;
                    break;
                case DisplayTypes.LocalSpace:
                    cmiDisplayLocalSpace.Checked = true;
                    cmiDisplayType.Text = Resources.ContextMenu_DisplayType + @": " + cmiDisplayLocalSpace.Text;
                    break;
            }

            cmiShowSpeedAtObjects.Checked = settings.ShowSpeedAtObjects;
            cmiShowIDAtObjects.Checked = settings.ShowIDAtObjects;
            cmiAddEgoSpeedToObjectSpeed.Checked = settings.AddEgoSpeedToObjectSpeed;
        }

        /// <summary>
        /// The event method of the SetupBackgroundImage context menu item. The method shows the according setup dialog if it is not already visible.
        /// </summary>
        /// <param name="sender">The object itself</param>
        /// <param name="e">Transfers event data</param>
        private void cmiSetupBackgroundImage_Click(object sender, EventArgs e)
        {
            // The dialog is created lazily on the first click and reused on later clicks.
            if (bgiDlg == null)
            {
                InitBGIDlg();
            }

            // A dialog already on screen is left alone; otherwise it gets the current background
            // image settings before it is shown.
            if (!bgiDlg.Visible)
            {
                bgiDlg.BGISettings = settings.BackGroundImageSettings;
                // Show with this control as owner opens the dialog modeless, so the view stays
                // usable while it is open.
                bgiDlg.Show(this);
            }
        }

        /// <summary>
        /// Creates the background image dialog, subscribes to its NewBGILoadedFromWeb event and
        /// hands it this control. Being virtual, a derived control can substitute its own setup.
        /// </summary>
        protected virtual void InitBGIDlg()
        {
            bgiDlg = new BGImageDialog();
            bgiDlg.NewBGILoadedFromWeb += new EventHandler(bgiDlg_NewBGILoadedFromWeb);
            bgiDlg.MDXControl = this;
        }

        /// <summary>
        /// Method handles NewBGILoadedFromWeb notification to call SetUpBGImageRendering
        /// </summary>
        private void bgiDlg_NewBGILoadedFromWeb(object sender,EventArgs e)
        {
            // The view origin is taken from the new image only when none is set yet, so an
            // existing origin is never moved by loading an image.
            if (this.originPoint.IsEmpty)
            {
                // Set origin also to background image
                this.originPoint = bgiDlg.ImageMidCoordinates;
            }
            
            // SetUpBGImageRendering runs on a thread-pool task that is not awaited, so the handler
            // returns at once and the Invalidate below can repaint before that setup has finished.
            System.Threading.Tasks.Task.Run(()=>{
                SetUpBGImageRendering();
            });

            this.Invalidate();
        }

        /// <summary>
        /// The event method of the ResetView context menu item. The following methods are called: HandleNewFileEvent, SetToBirdView
        /// </summary>
        /// <param name="sender">The object itself</param>
        /// <param name="e">Transfers event data</param>
        protected void cmiResetView_Click(object sender, EventArgs e)
        {
            // The two steps run in this order: HandleNewFileEvent first, then SetToBirdView.
            HandleNewFileEvent();
            SetToBirdView();
        }

        /// <summary>
        /// The event method of the CopyScreenToClipboard context menu item - Screen shot is done.
        /// </summary>
        /// <param name="sender">The object itself</param>
        /// <param name="e">Transfers event data</param>
        protected void cmiCopyScreenToClipboard_Click(object sender, EventArgs e)
        {
            // Shares ScreenShot with the save handler; the two differ only in the argument, here
            // an empty string instead of a chosen path.
            ScreenShot(string.Empty);
        }

        /// <summary>
        /// The event method of the SaveScreenToFile context menu item - Chooses the output file  and saves the Screen.
        /// </summary>
        /// <param name="sender">The object itself</param>
        /// <param name="e">Transfers event data</param>
        protected void cmiSaveScreenToFile_Click(object sender, EventArgs e)
        {
            SaveFileDialog dlg = new SaveFileDialog();
            // The filter offers one entry that matches four image extensions at once.
            dlg.Filter = "Image Files(*.jpg; *.png; *.tga; *.bmp)|*.jpg; *.png; *.tga; *.bmp";

            // ScreenShot is called only when the user confirms with OK; cancelling the dialog
            // leaves everything unchanged.
            if (dlg.ShowDialog(this) == DialogResult.OK)
            {
                ScreenShot(dlg.FileName);
            }
        }

        /// <summary>
        /// Adds one toggle for a single debug-line source to a category submenu. The item text is
        /// the enum name and the Tag holds the enum value, which cmiDebugLinesSubItem_Click casts
        /// back to an int key.
        /// </summary>
        private void AddDebugLayerItemToCategory(ToolStripMenuItem cat, DataPro.UMRR.SINGLELINE_SOURCES source, bool visible)
        {
            ToolStripMenuItem its = new ToolStripMenuItem(Enum.GetName(typeof(DataPro.UMRR.SINGLELINE_SOURCES), source));
            its.Tag = source;
            its.Click += new EventHandler(this.cmiDebugLinesSubItem_Click);

            its.Visible = visible;

            // The settings dictionary is keyed by the integer value of the source, not by the enum
            // itself.
            int sourceI = ((int)source);
            // A source seen for the first time is added as visible, which also ensures the key
            // exists when the click handler later checks ContainsKey.
            if (!settings.TrackingDataDrawingSettings.ShowDebugLineLayers.ContainsKey(sourceI))
                settings.TrackingDataDrawingSettings.ShowDebugLineLayers[sourceI] = true;

            its.Checked = settings.TrackingDataDrawingSettings.ShowDebugLineLayers[(int)sourceI];
            its.CheckOnClick = true;

            cat.DropDownItems.Add(its);
        }
        /// <summary>
        /// Builds one category entry under the debug-lines menu, with a check mark for the whole
        /// category and a sub-item for each source that TrackingDataDrawingSettings lists for that
        /// category. The category id is kept as an int in Tag for cmiDebugLinesCatItem_Click.
        /// </summary>
        private void AddDebugLayerCategoryItem(int id, bool visible)
        {
            ToolStripMenuItem itm = new ToolStripMenuItem(TrackingDataDrawingSettings.getCategoryName(id));
            itm.Tag = (int)id;
            itm.Click += new EventHandler(cmiDebugLinesCatItem_Click);

            itm.Visible = visible;

            // Unknown categories start out visible, and the stored key lets the click handler
            // accept later toggles.
            if (!settings.TrackingDataDrawingSettings.ShowDebugLineLayersCategory.ContainsKey(id))
                settings.TrackingDataDrawingSettings.ShowDebugLineLayersCategory[id] = true;

            itm.Checked = settings.TrackingDataDrawingSettings.ShowDebugLineLayersCategory[id];
            itm.CheckOnClick = true;

            // Keeps the category submenu open so several sources can be toggled in one go.
            itm.DropDown.Closing += DropDown_Closing;

            // sub items
            foreach (DataPro.UMRR.SINGLELINE_SOURCES sou in TrackingDataDrawingSettings.getCategoryItems(id))
            {
                // Sub-items are always created visible, whatever the visible argument of the
                // category is.
                AddDebugLayerItemToCategory(itm, sou, true);
            }

            cmiShowDebugLines.DropDownItems.Add(itm);
        }

        /// <summary>
        /// Shared Closing handler for several drop-downs. Only a close caused by clicking an item
        /// is cancelled, so toggles can be changed in a row; clicking outside or any other close
        /// reason still closes the drop-down.
        /// </summary>
        private void DropDown_Closing(object sender, ToolStripDropDownClosingEventArgs e)
        {
            if (e.CloseReason == ToolStripDropDownCloseReason.ItemClicked)
            {
                e.Cancel = true;
            }
        }

        private void cmiDebugLinesSubItem_Click(object sender, EventArgs e)
        {
            ToolStripMenuItem sourceMenuItem = sender as ToolStripMenuItem;
            // Ignores senders that are not menu items, items whose Tag is not a source value, and
            // sources without a stored key; only keys already created by
            // AddDebugLayerItemToCategory are ever updated.
            if (sourceMenuItem == null || !(sourceMenuItem.Tag is DataPro.UMRR.SINGLELINE_SOURCES) || !settings.TrackingDataDrawingSettings.ShowDebugLineLayers.ContainsKey((int)sourceMenuItem.Tag))
                return;

            // Checked already holds the new state because the item uses CheckOnClick.
            settings.TrackingDataDrawingSettings.ShowDebugLineLayers[(int)sourceMenuItem.Tag] = sourceMenuItem.Checked;
            
            // Redraws so the changed layer visibility appears at once.
            this.Invalidate();
        }

        private void cmiDebugLinesCatItem_Click(object sender, EventArgs e)
        {
            ToolStripMenuItem catItem = sender as ToolStripMenuItem;
            // Same guards as for a single source, but the Tag must be an int category id that
            // already has a stored entry.
            if (catItem == null || !(catItem.Tag is int) || !settings.TrackingDataDrawingSettings.ShowDebugLineLayersCategory.ContainsKey((int)catItem.Tag))
                return;

            // Only the category flag changes; the per-source flags inside it keep their values.
            settings.TrackingDataDrawingSettings.ShowDebugLineLayersCategory[(int)catItem.Tag] = catItem.Checked;

            this.Invalidate();
        }

        /// <summary>
        /// The event method of all context menu items. The state and settings flags are set.
        /// </summary>
        /// <param name="sender">The object itself</param>
        /// <param name="e">Transfers event data</param>
        private void contextMenu_Click(object sender, EventArgs e)
        {            
            if (sender is ToolStripSeparator) return;

            // The sensor beam toggle drives two settings at once, ShowSensorBeams and
            // ShowBeamOnPlane.
            if (sender == cmiSensorBeams)
            {
                settings.ShowSensorBeams = cmiSensorBeams.Checked;
                settings.ShowBeamOnPlane = cmiSensorBeams.Checked;
            }
            if (sender == cmiSensorBeamsLegend)
                settings.ShowSensorBeamsLegend = cmiSensorBeamsLegend.Checked;
            if (sender == cmiGuideLines)
                settings.ShowGuideLines = cmiGuideLines.Checked;
            if (sender == cmiAlarmZone)
                settings.ShowAlarmZones = cmiAlarmZone.Checked;
            if (sender == cmiCameraRanges)
                settings.ShowCameraRanges = cmiCameraRanges.Checked;
            if (sender == cmiRadarBarriers)
                settings.ShowRadarBarriers = cmiRadarBarriers.Checked;
            if (sender == cmiBackgroundImage)
                settings.BackGroundImageSettings.ShowImage = cmiBackgroundImage.Checked;
            if (sender == cmiPolygons)
                settings.ShowPolygons = cmiPolygons.Checked;
            if (sender == cmiShowObjects)
            {
                settings.ShowObjects = cmiShowObjects.Checked;
                // Toggling objects also calls SetupLegendRendering after ShowObjects is set.
                SetupLegendRendering();
            }
            if (sender == cmiShowDebugLines)
                settings.ShowDebugLines = cmiShowDebugLines.Checked;
            if (sender == cmiShowConfirmedTracksOnly)
                settings.ShowConfirmedTracksOnly = cmiShowConfirmedTracksOnly.Checked;
            if (sender == cmiSuppressDeletedTargets)
                settings.SuppressDeletedTargets = cmiSuppressDeletedTargets.Checked;

            // The object class and sensor items act as one switch over ObjectClassDrawingEnabled.
            // Example: with object class drawing on, clicking the sensor item flips it to checked,
            // the flag becomes !true = false, and the object class item is then unchecked.
            // Clicking the already checked object class item also turns the flag off, so any click
            // on the pair switches the mode.
            if (sender == cmiShowObjectsOCSpecified || sender == cmiShowObjectsSensorSpecified)
            {
                if (sender == cmiShowObjectsOCSpecified)
                    settings.ObjectClassDrawingSettings.ObjectClassDrawingEnabled = cmiShowObjectsOCSpecified.Checked;
                else
                    settings.ObjectClassDrawingSettings.ObjectClassDrawingEnabled = !cmiShowObjectsSensorSpecified.Checked;

                // Both check marks are rewritten from the flag so the pair can never be checked or
                // unchecked together.
                cmiShowObjectsOCSpecified.Checked = settings.ObjectClassDrawingSettings.ObjectClassDrawingEnabled;
                cmiShowObjectsSensorSpecified.Checked = !settings.ObjectClassDrawingSettings.ObjectClassDrawingEnabled;

            }

            if (sender == cmiDisplayStable 
                || sender == cmiDisplayVehicle 
                || sender == cmiDisplayVehicleBearing 
                || sender == cmiDisplayLocalSpace)
            {
                // The mode items have no CheckOnClick, so Checked is still the state before the
                // click; clicking the mode already active returns here without any change or
                // redraw.
                if ((sender as ToolStripMenuItem).Checked)
                {
                    return;
                }

                // All modes are cleared, then only the clicked one is checked and stored, keeping
                // exactly one mode selected.
                cmiDisplayStable.Checked = 
                    cmiDisplayVehicle.Checked = 
                        cmiDisplayVehicleBearing.Checked = 
                            cmiDisplayLocalSpace.Checked = false;

                if (sender == cmiDisplayStable)
                {
                    cmiDisplayStable.Checked = true;
                    settings.DisplayType = DisplayTypes.Stable;
                }
                else if (sender == cmiDisplayVehicle)
                {
                    cmiDisplayVehicle.Checked = true;
                    settings.DisplayType = DisplayTypes.Vehicle;
                }
                else if (sender == cmiDisplayVehicleBearing)
                {
                    cmiDisplayVehicleBearing.Checked = true;
                    settings.DisplayType = DisplayTypes.VehicleBearing;
                }
                else if (sender == cmiDisplayLocalSpace)
                {
                    cmiDisplayLocalSpace.Checked = true;
                    settings.DisplayType = DisplayTypes.LocalSpace;
                }

                // The submenu header is relabelled with the chosen mode's text, in the same format
                // as during initialization.
                cmiDisplayType.Text = Resources.ContextMenu_DisplayType + @": " + (sender as ToolStripMenuItem).Text;
            }
            if (sender == cmiShowObjectsProjected)
                settings.ProjectObjects = cmiShowObjectsProjected.Checked;
            if (sender == cmiShowTail)
                settings.ShowTail = cmiShowTail.Checked;
            if (sender == cmiShowCrashBarriers)
                settings.ShowCrashBarriers = cmiShowCrashBarriers.Checked;
            if (sender == cmiShowLanes)
                settings.ShowLanes = cmiShowLanes.Checked;
            if (sender == cmiShowRangeLines)
                settings.ShowRangeLines = cmiShowRangeLines.Checked;
            if (sender == cmiShowGrid)
                settings.ShowGrid = cmiShowGrid.Checked;
            if (sender == cmiHeatMap)
                settings.ShowHeatMap = cmiHeatMap.Checked;
            if (sender == cmiDBFFan)
                settings.ShowDBFFan = cmiDBFFan.Checked;

            if (sender == cmiShowSpeedAtObjects)
                settings.ShowSpeedAtObjects = cmiShowSpeedAtObjects.Checked;
            if (sender == cmiShowIDAtObjects)
                settings.ShowIDAtObjects = cmiShowIDAtObjects.Checked;
            if (sender == cmiAddEgoSpeedToObjectSpeed)
                settings.AddEgoSpeedToObjectSpeed = cmiAddEgoSpeedToObjectSpeed.Checked;

            // Reached by every toggle except an already active display mode, so each settings
            // change is followed by a repaint.
            this.Invalidate();
        }

        /// <summary>
        /// Sets ClearPersistanceListsWithNextRendering on every entry of sensorPositions; nothing
        /// is cleared here, the flag is only left for later rendering to act on.
        /// </summary>
        private void ClearPerstistenceList()
        {
            foreach (SensorPosition spos in sensorPositions.Values)
            {
                spos.ClearPersistanceListsWithNextRendering = true;
            }
        }
    }
}

/*
 * Opens modal device, pin and compressor configuration dialogs when a property grid row's edit
 * button is pressed, choosing the dialog by which grid row is being edited. The host must fill the
 * static properties (owner form, capture filter, device and compressor names, camera settings and
 * graph handlers) before the grid calls EditValue, since the editor reads them as shared state
 * instead of taking them from the edited value. Network cameras are edited through a property grid
 * form, and DirectShow devices through their native property pages. The edited value itself is
 * never changed and is always handed back through the base implementation.
 */
using System;
using System.Drawing.Design;
using System.Windows.Forms;
using System.ComponentModel;
using System.Runtime.InteropServices;
using DirectShowLib;
using SmartFrame.App.Forms.Controller;
using SmartFrame.Modules.File.Video;
using SmartFrame.Modules.File.Video.Properties;
using SmartFrame.App.Forms;
using SmartFrame.App.Settings;
using SmartFrame.Basic;
using SmartFrame.Generics.Manager;
using SmartFrame.Generic;

namespace SmartFrame.App.Settings.Module.File
    {
    public class PropertyDialog : UITypeEditor
        {
        /// <summary>
        /// The trailing space matters: rows are recognised by comparing the context's string form
        /// with this prefix followed by a resource display name.
        /// </summary>
        private const string PropertyDescriptorGridEntryName = "System.Windows.Forms.PropertyGridInternal.PropertyDescriptorGridEntry ";
        public static Form Form { get; set; }
        public static IBaseFilter CaptureDeviceFilter {get; set;}
        public static string DeviceName { get; set; }
        public static string CompressionName {  get; set; }
        public static MJPEGCamConnectionSettings MJPEGCamConnectionSettings { get; set; }

        public static MultichannelFilterGraphHandler MultichannelHandler { get; set; }
        public static CaptureFilterGraphHandler CaptureFilterHandler { get; set; }

        public override UITypeEditorEditStyle GetEditStyle(ITypeDescriptorContext context)
            {
            return UITypeEditorEditStyle.Modal;
            }

        /// <summary>
        /// Picks the dialog from the row's display name: the device settings row opens a camera or
        /// device dialog, any other row shows the capture pin page, and the compression row shows
        /// the compressor's page. Only string values are handled; other values pass straight
        /// through.
        /// </summary>
        public override object EditValue(ITypeDescriptorContext context, IServiceProvider provider, object value)
            {
            if (context.ToString() != PropertyDescriptorGridEntryName + Resources.disp_CompressionSettings)
                {
                if (value is string)
                    {
                    if (context.ToString() == PropertyDescriptorGridEntryName + Resources.disp_DeviceSettings)
                        {
                        if (DeviceName == "MJPEG Cam")
                            {
                            PropertyEditor form = new PropertyEditor() { ExpandAllGridItems = true };
                            form.SetPropertyObject(MJPEGCamConnectionSettings);
                            form.ShowDialog();
                            }
                        else if (CamManagerUtil.IsSMSNet(DeviceName))
                            {
                            RTSPSourcePropertyEditor form = new RTSPSourcePropertyEditor(DeviceName) { ExpandAllGridItems = true };
                            form.SetPropertyObject(MJPEGCamConnectionSettings);
                            form.ShowDialog();
                            }
                        else if (context.Instance is VideoChannelSettings)
                            {
                            VideoChannelSettings settings = context.Instance as VideoChannelSettings;
                            if (CamManagerUtil.IsSMSNet(settings.DeviceName))
                                {
                                // A missing stream configuration is created first, starting with
                                // RTSP defaults (port 554) or HTTP defaults (port 80) depending on
                                // the device name.
                                if (settings.CustomDeviceSettings == null)
                                    {
                                    settings.CustomDeviceSettings = new StreamSettings(CamManagerUtil.IsRTSP(settings.DeviceName));
                                    }
                                PropertyEditor form = new RTSPSourcePropertyEditor(settings.DeviceName);
                                // The connection string is captured before editing so that, after
                                // OK, a changed URL can be detected.
                                string prev = (settings.CustomDeviceSettings as IStreamingConnection)?.Connection;
                                form.SetPropertyObject(settings.CustomDeviceSettings);
                                if (DialogResult.OK == form.ShowDialog())
                                    {
                                    string current = (settings.CustomDeviceSettings as IStreamingConnection)?.Connection;
                                    // Only a confirmed dialog that actually changed the URL forces
                                    // the channel list to be re-announced; cancelling or an
                                    // unchanged URL leaves listeners alone.
                                    if (MultichannelHandler != null && (prev != current))
                                        {
                                        MultichannelHandler.Settings.ForceNotifyPropertyChanged = "ChannelList";
                                        }
                                    }
                                }
                            else
                                {
                                var device = MultichannelHandler?.getVideoDevice(settings.DeviceName);
                                if (null != device)
                                    {
                                    DXHelper.DisplayPropertyPage(Form.Handle, device);
                                    // The device object obtained for this page is released as soon
                                    // as the modal page closes.
                                    Marshal.ReleaseComObject(device);
                                    }
                                }
                            }
                        else
                            {
                            DXHelper.DisplayPropertyPage(Form.Handle, CaptureDeviceFilter);
                            }
                        }
                    else if (null != CaptureDeviceFilter)
                        {
                        // Pin formats cannot be changed while recording, so the user is told why
                        // and the value comes back untouched.
                        if (ControllerCore.Instance.Recording)
                            {
                            MessageBox.Show(SmartFrame.Modules.File.Video.Properties.Resources.CannotEditPinMsg, SmartFrame.Modules.File.Video.Properties.Resources.CannotEditPinCaption, MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                            return base.EditValue(context, provider, value);
                            }
                        CaptureFilterHandler.ShowCaptureDevicePinPropertyPage();
                        }
                    }
                }
            else if (context.ToString() == PropertyDescriptorGridEntryName + Resources.disp_CompressionSettings)
                {
                if (value is string)
                    {
                    DXHelper.DisplayPropertyPage(Form.Handle, DXHelper.CreateFilter(FilterCategory.VideoCompressorCategory, CompressionName));
                    }
                }
            return base.EditValue(context, provider, value);
            }
        }

    /// <summary>
    /// Grid form for stream sources, titled with the device name and the settings label, with every
    /// item expanded and the toolbar hidden.
    /// </summary>
    class RTSPSourcePropertyEditor : PropertyEditor
        {
        public RTSPSourcePropertyEditor(string smsDeviceName)
            {
            Text = smsDeviceName + " " + Properties.Resources.str_settings;
            ExpandAllGridItems = true;
            HideToolBar = true;
            }
        }
    }

/*
 * Abstract base for video capture back ends: subclasses supply the preview and recording
 * lifecycle, and the shared DirectShow helpers live here. Static lists feed the settings choices.
 * Device names come from installed video input devices, two optional legacy source filters, and an
 * 'MJPEG Cam' entry that appears only when four AForge assemblies sit beside this one; there is
 * also a filtered compressor list. Instance helpers read a filter's connected output format, open
 * a pin's property page and strip filters from a graph. Device lists are rebuilt on each read;
 * only the AForge check and the source-format list are cached.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using DirectShowLib;
using SmartFrame.Modules.File.Video.Properties;
using SmartFrame.Modules.View.TargetDraw;

namespace SmartFrame.Modules.File.Video
{
   public abstract class VideoCaptureHandler
   {
      internal File_Video master { get; set; }

      public System.Windows.Forms.Control OwnerControl { get; set; }
      public DxVideoOverlay VideoOverlay { get; set; }

      public App.Settings.Module.File.VideoSettings Settings { get; set; }

#region gui handling
      /// <summary>
      /// Requires VideoOverlay to be assigned; the call is forwarded unchanged, so a null overlay
      /// throws.
      /// </summary>
      internal virtual void Update(VideoOverlayHelper videoOverlayHelper)
      {
         VideoOverlay.Update(videoOverlayHelper);
      }
#endregion

#region methods
      public abstract void Init(ref int cookie);

      public abstract bool StartPreview();

      public abstract void StopPreview();

      public abstract void StartRecording(bool withPreview);

      public abstract int GetTotalFramesCount();

      public abstract void StopRecording();

      public abstract void Dispose();

      #region static device names and extended device name

      public const string DEVICE_NONE = "<None>";
      public const string DEVICE_AUTO = "<Automatic>";

      /// <summary>
      /// Three-state cache of the AForge file check: -1 means not yet checked, 0 means some file is
      /// missing, and 1 means all four are present. It is filled on the first DeviceNameList read
      /// and kept for the life of the process.
      /// </summary>
      private static int aForgeDLLsExist = -1;

      /// <summary>
      /// Any compressor whose name contains one of these substrings (ordinal, case-sensitive) is
      /// left out of CompressionNameList.
      /// </summary>
      private static List<string> _doNotUseThem = new List<string> { "DMO", "IYUV", "Indeo", "VP6", "Cinepak", "MSScreen", "Decoder", "Video 1", "RLE", "MPEG2", "MPEG-2" };

      public static List<string> DeviceNameList
      {
         get
         {
            // Order of the result: Automatic, Multichannel, the sorted capture devices, then
            // optionally MJPEG Cam; devices are enumerated again on every read.
            var list = new List<string>
            {
               DEVICE_AUTO,
               "Multichannel"
            };

            list.AddRange(MultichannelDevices);

            if (aForgeDLLsExist == -1)
            {
               aForgeDLLsExist = System.IO.File.Exists(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + @"\AForge.Controls.dll") && System.IO.File.Exists(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + @"\AForge.Video.dll") && System.IO.File.Exists(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + @"\AForge.Video.VFW.dll") && System.IO.File.Exists(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + @"\AForge.Imaging.dll") ? 1 : 0;
            }

            if (aForgeDLLsExist == 1)
               list.Add("MJPEG Cam");

            return list;
         }
      }

      public virtual string CurrentDeviceName
      {
         get
         {
            return Settings.DeviceName;
         }
      }

      private string[] _CurrentSourceFormats;
      public string[] CurrentSourceFormats
      {
         get
         {
            // Filled lazily. The base returns an empty array, which is non-null and therefore kept
            // until the internal setter assigns null or a new array.
            if (_CurrentSourceFormats == null)
            {
               _CurrentSourceFormats = GetCurrentSourceFormats();
            }

            return _CurrentSourceFormats;
         }
         internal set
         {
            _CurrentSourceFormats = value;
         }
      }

      protected virtual string[] GetCurrentSourceFormats()
      {
         return new string[0];
      }

      protected virtual string GetCurrentSourceFormat(IBaseFilter f)
      {
         // Returns the subtype of the first output pin that reports a connection media type, or an
         // empty string when the filter is null or no such pin exists.
         string s = "";
         if (f == null)
            return s;
         bool found = false;
         f.EnumPins(out IEnumPins icEnumPins);
         IPin[] pins = new IPin[1];
         while (!found && (icEnumPins.Next(1, pins, IntPtr.Zero) == 0))
         {
            pins[0].QueryPinInfo(out var info);
            if (info.dir == PinDirection.Output)
            {
               if (DXHelper.getConnectionMediaType(pins[0], out var mediaType))
               {
                  s = DXHelper.mediaSubType2String(mediaType.subType);
                  found = true;
               }
               DsUtils.FreeAMMediaType(mediaType);
            }
            // QueryPinInfo hands back a referenced owning filter in info.filter, so both it and
            // the pin are released on each pass.
            Marshal.ReleaseComObject(pins[0]);
            Marshal.ReleaseComObject(info.filter);
         }
         Marshal.ReleaseComObject(icEnumPins);
         return s;
      }

      public virtual string FirstDirectShowDeviceName
      {
         get
         {
            // Skips placeholders and entries that are not plain capture devices. Because device
            // names are sorted, devices 'Cam B' and 'Cam A' yield 'Cam A'; the result is empty
            // when nothing else is listed.
            var specialNames = new List<string> { DEVICE_NONE, DEVICE_AUTO, "SMS RTSP Source Filter", "SMS MJPEG-CAM Source Filter", "Multichannel", "MJPEG Cam"};
            foreach (var name in DeviceNameList)
            {
               if (!specialNames.Contains(name))
                  return name;
            }

            return String.Empty;
         }
      }
      public string LocalizedDeviceName(string name)
      {
          switch (name)
          {
              case DEVICE_AUTO:
                  // With 'Cam A' as the first device this gives the localized automatic text
                  // followed by ' (Cam A)'; with no device the parentheses stay empty.
                  return String.Format("{0} ({1})", global::SmartFrame.Modules.File.Video.Properties.Resources.stringDeviceAutomatic, FirstDirectShowDeviceName);
              case DEVICE_NONE:
                 return global::SmartFrame.Modules.File.Video.Properties.Resources.stringDeviceNone;
              default:
                 return name;
          }
      }
      #endregion

      public static List<string> MultichannelDevices
     {
      get
         {
            var list = new List<string>();
            foreach(DsDevice d in DsDevice.GetDevicesOfCat(FilterCategory.VideoInputDevice))
               { list.Add( d.Name ); }
            if(DXHelper.DeviceExists( FilterCategory.LegacyAmFilterCategory, "SMS RTSP Source Filter" ))
               { list.Add( "SMS RTSP Source Filter" ); }
            if(DXHelper.DeviceExists( FilterCategory.LegacyAmFilterCategory, "SMS MJPEG-CAM Source Filter" ))
               { list.Add( "SMS MJPEG-CAM Source Filter" ); }
            // Sorted with culture-sensitive string comparison, so the order follows the current
            // culture.
            list.Sort( (a, b) => { return a.CompareTo( b ); } );
            return list;
            
         }
     }

     public static List<string> CompressionNameList
     {
      get
         {
            var list = new List<string>();
            list.Add( Resources.disp_CompressionNone );
            foreach(DsDevice d in DsDevice.GetDevicesOfCat(FilterCategory.VideoCompressorCategory))
            {
               bool skip = false;
               
               foreach(string badname in _doNotUseThem)
               {
                  if(d.Name.Contains( badname ))
                  {
                     skip = true;
                     break;
                  }
               }
               
               if(!skip)
               {
                  list.Add( d.Name );
               }
            } 
            return list;
         }
     }

      public void SaveReleaseFilter( ref IBaseFilter filter )
      {
         if(filter != null)
         {
            Marshal.ReleaseComObject( filter );
            filter = null;
         }      
      }

      /// <summary>
      /// Removes every filter whose class ID is not in excludeClassIds; a failing EnumFilters ends
      /// the call silently.
      /// </summary>
      public void ReleaseFilterFromGraph( IFilterGraph2 fg, IList<Guid> excludeClassIds )
      {
         IEnumFilters enumFitlers;
         int result = fg.EnumFilters(out enumFitlers);
         if(result!=0)
            { return; }
         
         IBaseFilter[] filters = new IBaseFilter[1];
         IntPtr f = new IntPtr(); // NULL
         while(enumFitlers.Next( 1, filters, f )==0)
         {
            // Filters whose class ID cannot be read map to Guid.Empty and are removed unless
            // Guid.Empty is excluded.
            var guid = GetClassId4Filter( filters[0] );
            if(!excludeClassIds.Contains( guid ))
            {
               fg.RemoveFilter( filters[0] );
               // Removing a filter changes the graph, so enumeration restarts from the beginning.
               // Kept filters are visited again and skipped until only excluded ones remain.
               enumFitlers.Reset();
            }
            Marshal.ReleaseComObject( filters[0] );
         }
         Marshal.ReleaseComObject( enumFitlers );
      }

      public Guid GetClassId4Filter( IBaseFilter f )
      {
         Guid guid;
         int result = f.GetClassID(out guid);
         if(result!=0)
         {
            return Guid.Empty;
         }
         return guid;     
      }

      /// <summary>
      /// Opens a property page for every pin whose name matches, not only the first. OwnerControl's
      /// handle is used as the parent, so OwnerControl must be set.
      /// </summary>
      public virtual bool ShowPinPropertyPage(IBaseFilter filter, string pinName)
      {
         bool foundPin = false;
         filter.EnumPins(out IEnumPins icEnumPins);
         IPin[] pins = new IPin[1];
         while (icEnumPins.Next(1, pins, IntPtr.Zero) == 0)
         {
            pins[0].QueryPinInfo(out var info);
            if (info.name == pinName)
            {
               foundPin = true;
               DXHelper.DisplayPropertyPage(this.OwnerControl.Handle, pins[0]);
            }
            Marshal.ReleaseComObject(pins[0]);
            Marshal.ReleaseComObject(info.filter);
         }
         Marshal.ReleaseComObject(icEnumPins);
         return foundPin;
      }

      public virtual int InitCookie { get; internal set; } = 1;
#endregion
   }
}

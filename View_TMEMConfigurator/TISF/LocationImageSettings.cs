/*
 * Keeps the placement of a map background image (file path, north bearing, orientation, position,
 * ppm, opacity) in the base settings store, reading and writing each value under a string key
 * through GetValue and SetValue. When serialized without an application context and the image file
 * exists, GetObjectData embeds the file's bytes in the settings list. OnSerialized then drops them
 * again. After deserialization, OnDeserialization writes embedded data to a file under "Maps" only
 * if the referenced file is missing, and points ImageFile at it. CompareSettings tells whether two
 * placements differ enough to need a map reload.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Runtime;
using SmartFrame.App.Settings;
using SmartFrame.Basic;
using SmartFrame.Generic;
using SmartFrame.Modules.View.TMEMConfigurator.TISF;


namespace SmartFrame.Modules.View.TMEMConfigurator.TISF
{
    [Serializable]
    public class LocationImageSettings : BaseSettingsSerializable, ICompareSettings<LocationImageSettings, CompareTISFResult>
    {
        /// <summary>
        /// When true, GetObjectData skips embedding the image bytes, so only the path is
        /// serialized.
        /// </summary>
        internal bool excludeBitmapData { get; set; }

        /// <summary>
        /// Settings-list keys for embedded image data: GetObjectData writes only the byte array,
        /// while OnDeserialization accepts either a Bitmap or a byte array.
        /// </summary>
        private const string IMAGE_KEYSTRING = "EmbeddedImage";
        private const string IMAGEASARRAY_KEYSTRING = "EmbeddedImageArray";

        #region Properties

        [System.ComponentModel.Browsable(false)]
        public string ImageFile
        {
            get { return GetValue(string.Empty,"ImageFile"); }
            set { SetValue(value, "ImageFile"); }
        }

        [System.ComponentModel.Browsable(false)]
        public float NorthBearing
        {
            get { return GetValue<float>(0,"NorthBearing"); }
            set { SetValue(value, "NorthBearing"); }
        }

        /// <summary>
        /// Raw value is NorthBearing minus Orientation, passed through Angle180180 before Deg is
        /// read; e.g. NorthBearing 10 and Orientation 30 give -20.
        /// </summary>
        public double North => new Angle180180((double)(NorthBearing - Orientation)).Deg;

        /// <summary>
        /// Adds the same offset as North to the given angle; angle 90 with NorthBearing 10 and
        /// Orientation 30 gives a raw 70 before Angle180180.
        /// </summary>
        public double getGeoAzimuth(double angle)
        {
            return new Angle180180(angle + NorthBearing - Orientation).Deg ;
        }

        [System.ComponentModel.Browsable(false)]
        public float Orientation {
            get { return GetValue<float>(0,"Orientation"); }
            set { SetValue(value, "Orientation"); }
        }

        [System.ComponentModel.Browsable(false)]
        public PointF Position
        {
            get { return GetValue(new PointF(), "Position"); }
            set { SetValue(value, "Position"); }
        }

        [System.ComponentModel.Browsable(false)]
        public double ppm
        {
            get { return GetValue<double>(0,"ppm"); }
            set { SetValue(value, "ppm"); }
        }

        [System.ComponentModel.Browsable(false)]
        public float Opacity
        {
            get { return GetValue<float>(1,"Opacity"); }
            set { SetValue(value, "Opacity"); }
        }

        [System.ComponentModel.Browsable(false)]
        public bool isMapProviderFile
        {
            get { return GetValue(false, "isMapProviderFile");}
            set { SetValue(value, "isMapProviderFile");}
        }
        #endregion

        public void Reset()
        {
            ImageFile = string.Empty;
            NorthBearing = 0;
            Orientation = 0;
            Position = new PointF();
            // Reset uses 1.0 here, while the getter falls back to 0 when no value is stored.
            this.ppm = 1.0;
            Opacity = 1.0f;
            isMapProviderFile = false;
            this.CleanImage();
        }

        public override void disposeSettings()
        {
            this.CleanImage();
            base.disposeSettings();
        }

        /// <summary>
        /// Disposes any embedded Bitmap and notes whether a byte array was present. The finally
        /// block removes both keys even if a cast throws. A forced collection with one
        /// large-object-heap compaction runs only when an array was held, since big arrays live on
        /// that heap.
        /// </summary>
        public void CleanImage()
        {
            bool arrayUsed = false;
            try
            {
                ((Bitmap)this.get(IMAGE_KEYSTRING, null))?.Dispose();
                Byte[] val = (Byte[])this.get(IMAGEASARRAY_KEYSTRING, null);
                arrayUsed = (val != null);
                val = null;

            }
            finally
            {
                this.set(IMAGE_KEYSTRING, null);
                this.set(IMAGEASARRAY_KEYSTRING, null);

                if (arrayUsed)
                {
                    GCSettings.LargeObjectHeapCompactionMode = GCLargeObjectHeapCompactionMode.CompactOnce;
                    GC.Collect();
                }
            }
        }


        /// <summary>
        /// Testet ob ein neues Bild geholt werden könnte.
        /// </summary>
        public bool isDefined => !string.IsNullOrEmpty(ImageFile) && File.Exists(FileUtil.GetAbsolutePath(ImageFile));


        public LocationImageSettings() : base(){}
        public LocationImageSettings(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base(info, context)
        {}

        /// <summary>
        /// Runs after the object has been written, clearing the bytes GetObjectData put into the
        /// settings list so they do not stay in memory.
        /// </summary>
        [System.Runtime.Serialization.OnSerialized]
        public void OnSerialized(System.Runtime.Serialization.StreamingContext context)
        {
            this.CleanImage();
        }

        public override void OnDeserialization(object sender)
        {
            base.OnDeserialization(sender);

            Bitmap BmpImage = null;
            Byte[] BmpArray = null;

            try
            {
                // Embedded data is restored only when the referenced file cannot be found; byte
                // arrays of 32 bytes or fewer are ignored.
                if (!isDefined)
                {
                    BmpImage = (Bitmap)this.get(IMAGE_KEYSTRING, null);
                    BmpArray = (Byte[])this.get(IMAGEASARRAY_KEYSTRING, null);

                    if (BmpImage != null||(BmpArray != null && BmpArray.Length > 32))
                    {
                        // Generiere einen neuen, temporären Bildpfad. 
                        string NewPath = "Maps\\" + Path.GetFileName(this.ImageFile);
                        // The target keeps only the file name of the stored ImageFile, placed
                        // under "Maps" and made absolute. An existing file of that name is
                        // overwritten.
                        NewPath = FileUtil.GetAbsolutePath(NewPath);

                        // Prüfe den Ornder noch einmal.
                        string Dirname = Path.GetDirectoryName(NewPath);
                        if (!Directory.Exists(Dirname))
                        {
                            Directory.CreateDirectory(Dirname);
                        }

                        // The byte array wins when both forms are present.
                        if (BmpArray != null)
                            File.WriteAllBytes(NewPath, BmpArray);
                        else
                            BmpImage.Save(NewPath);

                        // Pointing ImageFile at the written copy makes isDefined true from here
                        // on.
                        this.ImageFile = NewPath;
                    }
                }
            }
            catch{}
            finally
            {
                BmpImage = null;
                BmpArray = null;
                // Errors from the try block are swallowed, and the embedded data is cleared in
                // every case.
                this.CleanImage();
            }
        }

        public override void GetObjectData(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
        {
            try
            {
                // A null AppContext (no SerialisationContext passed in) is what triggers embedding
                // the image.
                SerialisationUtil.SerialisationContext AppContext = context.Context as SerialisationUtil.SerialisationContext;

                // Kein Applikationscontext, dann kann der BildPfad nicht absolut gespeichert werden.
                // Die Bitmap sollte komplett exportiert werden.
                if (AppContext == null && this.isDefined &&  !excludeBitmapData)
                {
                    try
                    {
                        // Both keys are cleared first so no earlier Bitmap travels with the new
                        // bytes. If reading fails, "BmpFailed" records the path and serialization
                        // continues without image data.
                        this.settingsList[IMAGE_KEYSTRING] = null;
                        this.settingsList[IMAGEASARRAY_KEYSTRING] = null;
                        Byte[] BmpArray = File.ReadAllBytes(FileUtil.GetAbsolutePath(ImageFile));
                        this.settingsList[IMAGEASARRAY_KEYSTRING] = BmpArray;
                    }
                    catch
                    {
                        this.settingsList["BmpFailed"] = this.ImageFile;
                    }
                }

                // The base writes the settings list, including any embedded bytes. Exceptions from
                // this method are swallowed.
                base.GetObjectData(info, context);
            }
            catch
            {
            }
            
        }

        public CompareTISFResult CompareSettings(LocationImageSettings other)
        {
            if (other == null)
                return null;

            var comparer = new CompareTISFResult();

            // Each numeric field has a tolerance of 0.1, so Orientation 10.05 against 10.0 counts
            // as equal. Position uses the point distance, and ImageFile uses a case-sensitive
            // comparison.
            if(Math.Abs(this.NorthBearing - other.NorthBearing) > 0.1 
                || Math.Abs(this.Orientation - other.Orientation) > 0.1
                || Math.Abs(this.ppm - other.ppm) > 0.1
                || Math.Abs(this.Opacity - other.Opacity) > 0.1
                || this.Position.DistanceTo(other.Position) > 0.1
                ||this.isMapProviderFile != other.isMapProviderFile ||!this.ImageFile.Equals(other.ImageFile))
            {
                // A single difference sets both flags. Otherwise the result keeps
                // CompareTISFResult's own defaults.
                comparer.HasEqualLocations = false;
                comparer.NeedsMapReload = true;
            }

            return comparer;
        }

        /// <summary>
        /// With a defined image, Position is mapped through TargetToOrg and the transform's angle
        /// is subtracted from Orientation. The method returns false only when a step throws, and
        /// true when there is no image to adjust.
        /// </summary>
        internal bool AdjustForNewCoordinateSystem(Trafo4Param Trafo)
        {
            if (isDefined)
            {
                // Ziel Pixelkoordinat im System des neuen Koordinatensystems 

                try
                {
                    // Position überführen
                    this.Position = PointCalc.getPointF(Trafo.TargetToOrg(PointCalc.getPoint(this.Position)));

                    // Ausrichtung des Bildinhaltes um den gleichen Betrag vermindern wie den Winkel der Trafo.
                    this.Orientation -= Convert.ToSingle(Trafo.Angle);

                }
                catch
                {
                    return false;
                }
            }
            return true;
        }
    }
}

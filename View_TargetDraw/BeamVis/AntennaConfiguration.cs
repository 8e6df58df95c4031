/*
 * Maps a sensor beam type and an optional wave form number to beam dimensions, clipping angles, a
 * range at SNR, an image resource name and range limits. GetAntennaParameters first passes the
 * type through AdjustBeamType, which can swap it for a sibling type chosen by the wave form shape
 * helpers. It then fills a fresh AntennaParameters from one large switch and attaches the result
 * of GetAntennaRangeLimits. Those limits are either one boxed distance or a list of azimuth zones.
 * AntennaParameters.GetMaxRange reads them later for a given angle. No mutable state is shared,
 * because each zone list property builds a new list on every read.
 */
namespace SmartFrame.Modules.View.TargetDraw.BeamVis
{
    using System;
    using System.Collections.Generic;
    using SmartFrame.Basic;

    /// <summary>
    /// Provides antenna configuration parameters for different sensor beam types
    /// </summary>
    public static class AntennaConfiguration
    {
        /// <summary>
        /// Configuration parameters for an antenna configuration
        /// </summary>
        public class AntennaParameters
        {
            /// <summary>
            /// No initializer, so this stays 0 unless a case in GetAntennaParameters sets it. The
            /// NONE case sets it to 0, and the EXT cases never touch it.
            /// </summary>
            public double BeamLength;
            public double BeamWidth;
            /// <summary>
            /// GetAntennaParameters never assigns this field, so every instance it returns carries
            /// 20.
            /// </summary>
            public double SNRAtRange = 20;           // Default range at SNR = 20dB
            /// <summary>
            /// Every case of the GetAntennaParameters switch, default included, overwrites this
            /// value. The initializer matters only for instances built elsewhere.
            /// </summary>
            public double RangeAtSNR = 240;          // Default beam range
            public double AzimuthClipping = 40;      // Default Azimuth beam width
            public double ElevationClipping = 25;     // Default Elevation beam width
            /// <summary>
            /// Stays empty for NONE and for the EXT cases, because those switch branches set no
            /// image.
            /// </summary>
            public string ImageResourceName = string.Empty;

            /// <summary>
            /// Holds either a boxed double or a List of (azimuth in degrees, range) tuples sorted
            /// by ascending azimuth. Both forms are read by GetMaxRange. The default boxed
            /// double.MaxValue makes GetMaxRange return double.MaxValue.
            /// </summary>
            private Object RangeLimits = double.MaxValue;

            /// <summary>
            /// Leaves every field at its initializer. GetAntennaParameters then overwrites the
            /// fields per beam type.
            /// </summary>
            public AntennaParameters() { }

            /// <summary>
            /// Value comparison over the numeric fields and the range limits. ImageResourceName is
            /// not compared, so two sets that differ only in image compare equal.
            /// </summary>
            public override bool Equals(object obj)
            {
                // The type test rejects null and any other type, so those return false before the
                // cast.
                if (!(obj is AntennaParameters))
                    return false;
                AntennaParameters aotherParams = (AntennaParameters)obj;
                // Fields are compared with ==, so a NaN in any of them makes the sets unequal.
                // RangeLimits goes through the static object.Equals, which matches two boxed
                // doubles by value.
                return SNRAtRange == aotherParams.SNRAtRange && RangeAtSNR == aotherParams.RangeAtSNR && AzimuthClipping == aotherParams.AzimuthClipping && ElevationClipping == aotherParams.ElevationClipping && BeamLength == aotherParams.BeamLength
                    && BeamWidth == aotherParams.BeamWidth && Equals(RangeLimits, aotherParams.RangeLimits);
            }
            
            public override int GetHashCode()
            {
                return base.GetHashCode();
            }

            /// <summary>
            /// Uses a default-constructed BaseAngle. When RangeLimits holds a single number, the
            /// angle is never read, so this returns that number.
            /// </summary>
            public double GetMaxRange()
            {
                return GetMaxRange(new BaseAngle());
            }
            
            /// <summary>
            /// For zone lists, returns the range of the last entry whose azimuth is at or below the
            /// angle's degrees. Example with ET0S_WB limits (-179→100, -25→196, -14→300, 15→196,
            /// 26→100): 0° gives 300, 20° gives 196, 180° gives 100, and -180° matches no entry and
            /// returns double.MaxValue. For a number, returns that number.
            /// </summary>
            public double GetMaxRange(BaseAngle angle)
            {
                // Returned unchanged when the angle lies below the first zone, or when a non-list
                // value cannot be converted.
                double minRange = double.MaxValue;

                if (RangeLimits is List<Tuple<double, double>>)
                {
                    double azimuth = angle.Deg;
                    foreach (var entry in RangeLimits as List<Tuple<double, double>>)
                    {
                        // Stopping at the first entry above the azimuth depends on the list being
                        // in ascending azimuth order. Every zone list in this class is built that
                        // way.
                        if (!(entry.Item1 <= azimuth))
                            break;

                        // Each qualifying entry overwrites the previous one, so the last zone
                        // start at or below the azimuth wins.
                        minRange = entry.Item2;
                    }
                }
                else
                {
                    // Any conversion failure is swallowed, and the result stays double.MaxValue.
                    try
                    {
                        minRange = RangeLimits is double ? (double)RangeLimits : Convert.ToDouble(RangeLimits);
                    }
                    catch { }
                }

                return minRange;
            }

            /// <summary>
            /// GetAntennaParameters calls this as its last step. A list passed here must be sorted
            /// by ascending azimuth for GetMaxRange to pick the right zone.
            /// </summary>
            internal void SetRangeLimits(Object rangeLimits)
            {
                RangeLimits = rangeLimits;
            }

        }

        /// <summary>
        /// Gets antenna configuration parameters for the specified beam type
        /// </summary>
        /// <param name="beamType">The sensor beam type</param>
        /// <returns>Antenna configuration parameters</returns>
        public static AntennaParameters GetAntennaParameters(SensorBeamTypes beamType, int waveForm = -1)
        {
            // A new instance is built on every call, so a caller that edits the returned fields
            // does not affect other callers.
            var parameters = new AntennaParameters();

            // Adjust beamType if it's one of the new beamTypes based on the waveform
            AdjustBeamType(ref beamType, waveForm);

            // The switch sees the type already adjusted for the wave form. For example, ERISCGEPM
            // with wave form 5 is configured as ERISCGEPC: RangeAtSNR 110, BeamLength 63.
            switch (beamType)
            {
                // RangeAtSNR equals BeamLength here, both 160.
                case SensorBeamTypes.E2U:
                    parameters.RangeAtSNR = 160;
                    parameters.AzimuthClipping = 26;
                    parameters.ElevationClipping = 12;
                    parameters.BeamLength = 160;
                    parameters.BeamWidth = 44.5;
                    parameters.ImageResourceName = "Typ29_Calc3D";
                    break;

                // Same clipping, beam size and image as E2U. Only RangeAtSNR is shorter: 110
                // instead of 160.
                case SensorBeamTypes.V2U:
                    parameters.RangeAtSNR = 110;
                    parameters.AzimuthClipping = 26;
                    parameters.ElevationClipping = 12;
                    parameters.BeamLength = 160;
                    parameters.BeamWidth = 44.5;
                    parameters.ImageResourceName = "Typ29_Calc3D";
                    break;

                // The T0S and V0S pair share clipping, beam size and image and differ only in
                // RangeAtSNR, 105 against 75.
                case SensorBeamTypes.T0S:
                    parameters.RangeAtSNR = 105;
                    parameters.AzimuthClipping = 48;
                    parameters.ElevationClipping = 16;
                    parameters.BeamLength = 105;
                    parameters.BeamWidth = 65;
                    parameters.ImageResourceName = "Typ30_Calc3D";
                    break;

                // Keeps T0S's BeamLength of 105 while its RangeAtSNR drops to 75.
                case SensorBeamTypes.V0S:
                    parameters.RangeAtSNR = 75;
                    parameters.AzimuthClipping = 48;
                    parameters.ElevationClipping = 16;
                    parameters.BeamLength = 105;
                    parameters.BeamWidth = 65;
                    parameters.ImageResourceName = "Typ30_Calc3D";
                    break;

                // Wider than T0S, with AzimuthClipping 60 and BeamWidth 80, but the same
                // BeamLength of 105.
                case SensorBeamTypes.T1S:
                    parameters.RangeAtSNR = 105;
                    parameters.AzimuthClipping = 60;
                    parameters.ElevationClipping = 16;
                    parameters.BeamLength = 105;
                    parameters.BeamWidth = 80;
                    parameters.ImageResourceName = "Typ31_Calc3D";
                    break;

                // Same geometry as T1S, with RangeAtSNR 80.
                case SensorBeamTypes.V1S:
                    parameters.RangeAtSNR = 80;
                    parameters.AzimuthClipping = 60;
                    parameters.ElevationClipping = 16;
                    parameters.BeamLength = 105;
                    parameters.BeamWidth = 80;
                    parameters.ImageResourceName = "Typ31_Calc3D";
                    break;

                // The narrowest azimuth clipping in the table so far (14), with a long beam of
                // 240.
                case SensorBeamTypes.T2S:
                    parameters.RangeAtSNR = 240;
                    parameters.AzimuthClipping = 14;
                    parameters.ElevationClipping = 10;
                    parameters.BeamLength = 240;
                    parameters.BeamWidth = 37;
                    parameters.ImageResourceName = "Typ32_Calc3D";
                    break;

                // Keeps T2S's 240 beam length while RangeAtSNR drops to 170.
                case SensorBeamTypes.V2S:
                    parameters.RangeAtSNR = 170;
                    parameters.AzimuthClipping = 14;
                    parameters.ElevationClipping = 10;
                    parameters.BeamLength = 240;
                    parameters.BeamWidth = 37;
                    parameters.ImageResourceName = "Typ32_Calc3D";
                    break;

                // Uses the Typ29 image even though its clipping and width differ from the other
                // Typ29 entries.
                case SensorBeamTypes.T3Sb:
                    parameters.RangeAtSNR = 180;
                    parameters.AzimuthClipping = 18;
                    parameters.ElevationClipping = 12;
                    parameters.BeamLength = 180;
                    parameters.BeamWidth = 52;
                    parameters.ImageResourceName = "Typ29_Calc3D";
                    break;

                // Same 14° azimuth clipping as T2S, but a longer 305 beam and a 48.5 width.
                case SensorBeamTypes.T3S:
                    parameters.RangeAtSNR = 305;
                    parameters.AzimuthClipping = 14;
                    parameters.ElevationClipping = 12;
                    parameters.BeamLength = 305;
                    parameters.BeamWidth = 48.5;
                    parameters.ImageResourceName = "Typ32_Calc3D";
                    break;

                // BeamWidth 130 is far wider than BeamLength suggests. Both values are passed
                // through as they stand.
                case SensorBeamTypes.T5Sb:
                    parameters.RangeAtSNR = 240;
                    parameters.AzimuthClipping = 42;
                    parameters.ElevationClipping = 12;
                    parameters.BeamLength = 240;
                    parameters.BeamWidth = 130;
                    parameters.ImageResourceName = "Typ38_Calc3D";
                    break;

                // Shares T5Sb's geometry, with RangeAtSNR 210 instead of 240.
                case SensorBeamTypes.V5Sb:
                    parameters.RangeAtSNR = 210;
                    parameters.AzimuthClipping = 42;
                    parameters.ElevationClipping = 12;
                    parameters.BeamLength = 240;
                    parameters.BeamWidth = 130;
                    parameters.ImageResourceName = "Typ38_Calc3D";
                    break;

                // The first entry with AzimuthClipping 80 and BeamWidth 200. It uses the Typ39
                // image, like the later wide entries.
                case SensorBeamTypes.T6Sb:
                    parameters.RangeAtSNR = 225;
                    parameters.AzimuthClipping = 80;
                    parameters.ElevationClipping = 16;
                    parameters.BeamLength = 225;
                    parameters.BeamWidth = 200;
                    parameters.ImageResourceName = "Typ39_Calc3D";
                    break;

                // Same as T6Sb except RangeAtSNR, which is 175.
                case SensorBeamTypes.V6Sb:
                    parameters.RangeAtSNR = 175;
                    parameters.AzimuthClipping = 80;
                    parameters.ElevationClipping = 16;
                    parameters.BeamLength = 225;
                    parameters.BeamWidth = 200;
                    parameters.ImageResourceName = "Typ39_Calc3D";
                    break;

                // GetAntennaRangeLimits has a label for LOC that returns a fixed 220.
                case SensorBeamTypes.LOC:
                    parameters.RangeAtSNR = 165;
                    parameters.AzimuthClipping = 26;
                    parameters.ElevationClipping = 12;
                    parameters.BeamLength = 165;
                    parameters.BeamWidth = 60;
                    parameters.ImageResourceName = "Typ29_Calc3D";
                    break;

                // Same clipping, beam size and image as LOC, with RangeAtSNR 120 instead of 165.
                case SensorBeamTypes.RLED:
                    parameters.RangeAtSNR = 120;
                    parameters.AzimuthClipping = 26;
                    parameters.ElevationClipping = 12;
                    parameters.BeamLength = 165;
                    parameters.BeamWidth = 60;
                    parameters.ImageResourceName = "Typ29_Calc3D";
                    break;

                // GetAntennaRangeLimits groups T7Sb with E7S: 168 for wave form 0, otherwise 336.
                case SensorBeamTypes.T7Sb:
                    parameters.RangeAtSNR = 230;
                    parameters.AzimuthClipping = 80;
                    parameters.ElevationClipping = 16;
                    parameters.BeamLength = 230;
                    parameters.BeamWidth = 200;
                    parameters.ImageResourceName = "Typ39_Calc3D";
                    break;

                // Same geometry as T7Sb, with RangeAtSNR 180.
                case SensorBeamTypes.V7Sb:
                    parameters.RangeAtSNR = 180;
                    parameters.AzimuthClipping = 80;
                    parameters.ElevationClipping = 16;
                    parameters.BeamLength = 230;
                    parameters.BeamWidth = 200;
                    parameters.ImageResourceName = "Typ39_Calc3D";
                    break;

                // Its range limit in GetAntennaRangeLimits depends on the wave form: 220 for wave
                // form 0, 440 for any other value, including the default -1.
                case SensorBeamTypes.T8S:
                    parameters.RangeAtSNR = 300;
                    parameters.AzimuthClipping = 18;
                    parameters.ElevationClipping = 12;
                    parameters.BeamLength = 300;
                    parameters.BeamWidth = 81;
                    parameters.ImageResourceName = "Typ29_Calc3D";
                    break;

                // Shares T8S's 300 beam length and 81 width, with RangeAtSNR 200.
                case SensorBeamTypes.V8S:
                    parameters.RangeAtSNR = 200;
                    parameters.AzimuthClipping = 18;
                    parameters.ElevationClipping = 12;
                    parameters.BeamLength = 300;
                    parameters.BeamWidth = 81;
                    parameters.ImageResourceName = "Typ29_Calc3D";
                    break;

                // The widest beam among the plain T, V and E entries (230), with a 250 length.
                case SensorBeamTypes.E7S:
                    parameters.RangeAtSNR = 250;
                    parameters.AzimuthClipping = 80;
                    parameters.ElevationClipping = 16;
                    parameters.BeamLength = 250;
                    parameters.BeamWidth = 230;
                    parameters.ImageResourceName = "Typ39_Calc3D";
                    break;

                // Same geometry as E7S, with RangeAtSNR 195.
                case SensorBeamTypes.E6S:
                    parameters.RangeAtSNR = 195;
                    parameters.AzimuthClipping = 80;
                    parameters.ElevationClipping = 16;
                    parameters.BeamLength = 250;
                    parameters.BeamWidth = 230;
                    parameters.ImageResourceName = "Typ39_Calc3D";
                    break;

                // A zero beam length and width, and no image, so callers get the empty
                // ImageResourceName.
                case SensorBeamTypes.NONE:
                    parameters.RangeAtSNR = 240;
                    parameters.AzimuthClipping = 40;
                    parameters.ElevationClipping = 16;
                    parameters.BeamWidth = 0;
                    parameters.BeamLength = 0;
                    break;

                // Only RangeAtSNR and the clipping angles are set. BeamLength and BeamWidth stay 0
                // and the image stays empty, as for NONE.
                case SensorBeamTypes.EL7UEXTU:
                case SensorBeamTypes.EL7UEXTP:
                case SensorBeamTypes.IL9UEXTU:
                case SensorBeamTypes.IL9UEXTP:
                case SensorBeamTypes.NSLEXTU:
                case SensorBeamTypes.NSLEXTP:
                case SensorBeamTypes.DL12EXTU:
                case SensorBeamTypes.DL12EXTP:
                case SensorBeamTypes.TL5KEXTU:
                case SensorBeamTypes.TL5KEXTP:
                    parameters.RangeAtSNR = 350;
                    parameters.AzimuthClipping = 40;
                    parameters.ElevationClipping = 25;
                    break;

                // AdjustBeamType moves between these five types by wave form, and all five share
                // one configuration here. A wave form change therefore only alters the type handed
                // to GetAntennaRangeLimits.
                case SensorBeamTypes.EL7CUP:
                case SensorBeamTypes.EL7CUP_WF45:
                case SensorBeamTypes.EL7CUP_WF67:
                case SensorBeamTypes.EL7CUXTP:
                case SensorBeamTypes.ON35EL7CUP:
                    parameters.RangeAtSNR = 110;
                    parameters.AzimuthClipping = 48;
                    parameters.ElevationClipping = 13.5;
                    parameters.BeamLength = 140;
                    parameters.BeamWidth = 100;
                    parameters.ImageResourceName = "Typ30_Calc3D";
                    break;

                // Example: wave form 0 maps any of these types to ON35IL9CUE through shape 1.
                // GetAntennaRangeLimits has labels for IL9CUE (220), ON35IL9CUE (172), IL9CUE_WF45
                // and IL9CUE_WF67 (92 for wave forms 4 to 7) and IL9CUXTU (94).
                case SensorBeamTypes.IL9CUE:
                case SensorBeamTypes.IL9CUE_WF45:
                case SensorBeamTypes.IL9CUE_WF67:
                case SensorBeamTypes.IL9CUXTU:
                case SensorBeamTypes.ON35IL9CUE:
                    parameters.RangeAtSNR = 160;
                    parameters.AzimuthClipping = 26;
                    parameters.ElevationClipping = 10.5;
                    parameters.BeamLength = 165;
                    parameters.BeamWidth = 60;
                    parameters.ImageResourceName = "Typ29_Calc3D";
                    break;
                
                // Same geometry and image as the IL9CUE family, with RangeAtSNR 130 instead of
                // 160.
                case SensorBeamTypes.IL9CUP:
                case SensorBeamTypes.IL9CUP_WF45:
                case SensorBeamTypes.IL9CUP_WF67:
                case SensorBeamTypes.IL9CUXTP:
                case SensorBeamTypes.ON35IL9CUP:
                    parameters.RangeAtSNR = 130;
                    parameters.AzimuthClipping = 26;
                    parameters.ElevationClipping = 10.5;
                    parameters.BeamLength = 165;
                    parameters.BeamWidth = 60;
                    parameters.ImageResourceName = "Typ29_Calc3D";
                    break;

                // Its range limits are the five-zone T48Limits list, peaking at 300 between -14°
                // and 15°.
                case SensorBeamTypes.ET0S_WB:
                    parameters.RangeAtSNR = 270;
                    parameters.AzimuthClipping = 80;
                    parameters.ElevationClipping = 21;
                    parameters.BeamLength = 270;
                    parameters.BeamWidth = 230;
                    parameters.ImageResourceName = "Typ39_Calc3D";
                    break;

                // Same geometry as ET0S_WB, with RangeAtSNR 200. AdjustBeamType reaches it for
                // shape 0 in the odd ET group.
                case SensorBeamTypes.ET1S_WB:
                    parameters.RangeAtSNR = 200;
                    parameters.AzimuthClipping = 80;
                    parameters.ElevationClipping = 21;
                    parameters.BeamLength = 270;
                    parameters.BeamWidth = 230;
                    parameters.ImageResourceName = "Typ39_Calc3D";
                    break;

                // Limits come from T44_45Limits, peaking at 200 in the centre zone. AdjustBeamType
                // selects it for wave form 3.
                case SensorBeamTypes.ET2S_WB:
                    parameters.RangeAtSNR = 255;
                    parameters.AzimuthClipping = 80;
                    parameters.ElevationClipping = 21;
                    parameters.BeamLength = 270;
                    parameters.BeamWidth = 230;
                    parameters.ImageResourceName = "Typ39_Calc3D";
                    break;

                // Shares ET2S_WB's geometry, with RangeAtSNR 190.
                case SensorBeamTypes.ET3S_WB:
                    parameters.RangeAtSNR = 190;
                    parameters.AzimuthClipping = 80;
                    parameters.ElevationClipping = 21;
                    parameters.BeamLength = 270;
                    parameters.BeamWidth = 230;
                    parameters.ImageResourceName = "Typ39_Calc3D";
                    break;

                // Uses the T44_45_v2 zone list, whose centre range is 164. AdjustBeamType selects
                // it for wave form 4.
                case SensorBeamTypes.ET4S_WB:
                    parameters.RangeAtSNR = 235;
                    parameters.AzimuthClipping = 80;
                    parameters.ElevationClipping = 21;
                    parameters.BeamLength = 270;
                    parameters.BeamWidth = 230;
                    parameters.ImageResourceName = "Typ39_Calc3D";
                    break;

                // Same geometry as ET4S_WB, with RangeAtSNR 175.
                case SensorBeamTypes.ET5S_WB:
                    parameters.RangeAtSNR = 175;
                    parameters.AzimuthClipping = 80;
                    parameters.ElevationClipping = 21;
                    parameters.BeamLength = 270;
                    parameters.BeamWidth = 230;
                    parameters.ImageResourceName = "Typ39_Calc3D";
                    break;

                // Shorter and narrower than the other ET entries (210 by 200). Wave forms 5 and 6
                // lead here, and its limits are the three-zone T48lite list.
                case SensorBeamTypes.ET6S_WB:
                    parameters.RangeAtSNR = 199;
                    parameters.AzimuthClipping = 80;
                    parameters.ElevationClipping = 21;
                    parameters.BeamLength = 210;
                    parameters.BeamWidth = 200;
                    parameters.ImageResourceName = "Typ39_Calc3D";
                    break;

                // Reached from the odd ET group for wave forms 5 and 6. It shares ET6S_WB's 210 by
                // 200 beam.
                case SensorBeamTypes.ET7S_WB:
                    parameters.RangeAtSNR = 150;
                    parameters.AzimuthClipping = 80;
                    parameters.ElevationClipping = 21;
                    parameters.BeamLength = 210;
                    parameters.BeamWidth = 200;
                    parameters.ImageResourceName = "Typ39_Calc3D";
                    break;

                // BeamLength equals BeamWidth here. Limits are T48liteMMSLimits, which give 0
                // below -40°.
                case SensorBeamTypes.DP26Hz_WB:
                    parameters.RangeAtSNR = 122;
                    parameters.AzimuthClipping = 69;
                    parameters.ElevationClipping = 21;
                    parameters.BeamLength = 270;
                    parameters.BeamWidth = 270;
                    parameters.ImageResourceName = "Typ39_Calc3D";
                    break;
                // GetAntennaRangeLimits has no label for the DL5Hz types, so whether a limit
                // applies depends on what ReferenceBeamType maps them to.
                case SensorBeamTypes.DL5Hz_WB:
                    parameters.RangeAtSNR = 122;
                    parameters.AzimuthClipping = 64;
                    parameters.ElevationClipping = 17;
                    parameters.BeamLength = 195;
                    parameters.BeamWidth = 195;
                    parameters.ImageResourceName = "Typ39_Calc3D";
                    break;
                // Reached when wave form 3 turns a DP26Hz type into its lite variant. Limits are
                // T48liteMWSLimits, which give 0 below -44°.
                case SensorBeamTypes.DP26Hz_WBlite:
                    parameters.RangeAtSNR = 122;
                    parameters.AzimuthClipping = 51;
                    parameters.ElevationClipping = 21;
                    parameters.BeamLength = 255;
                    parameters.BeamWidth = 254;
                    parameters.ImageResourceName = "Typ39_Calc3D";
                    break;
                // The lite variant of DL5Hz_WB, reached for wave form 3. It is slightly smaller in
                // every dimension except RangeAtSNR.
                case SensorBeamTypes.DL5Hz_WBlite:
                    parameters.RangeAtSNR = 122;
                    parameters.AzimuthClipping = 51;
                    parameters.ElevationClipping = 16;
                    parameters.BeamLength = 184;
                    parameters.BeamWidth = 184;
                    parameters.ImageResourceName = "Typ39_Calc3D";
                    break;

                // Used when the wave form is below 4, or when none is given. GetAntennaRangeLimits
                // returns a fixed 175.
                case SensorBeamTypes.ERISCGEPM:
                    parameters.RangeAtSNR = 173;
                    parameters.AzimuthClipping = 17;
                    parameters.ElevationClipping = 8;
                    parameters.BeamLength = 173;
                    parameters.BeamWidth = 60;
                    parameters.ImageResourceName = "Typ30_Calc3D";
                    break;

                // The only entry with BeamLength (63) well below RangeAtSNR (110). Its fixed range
                // limit is 64.
                case SensorBeamTypes.ERISCGEPC:
                    parameters.RangeAtSNR = 110;
                    parameters.AzimuthClipping = 52;
                    parameters.ElevationClipping = 8;
                    parameters.BeamLength = 63;
                    parameters.BeamWidth = 90;
                    parameters.ImageResourceName = "Typ30_Calc3D";
                    break;

                // The largest RangeAtSNR and BeamLength in the table. Limits are T48_WFSSLimits,
                // peaking at 500 between -10° and 10°.
                case SensorBeamTypes.ERISACC11XTU:
                    parameters.RangeAtSNR = 470;
                    parameters.AzimuthClipping = 26;
                    parameters.ElevationClipping = 10;
                    parameters.BeamLength = 525;
                    parameters.BeamWidth = 200;
                    parameters.ImageResourceName = "Typ29_Calc3D";
                    break;

                // A smaller relative of ERISACC11XTU. GetAntennaRangeLimits has no label for it.
                case SensorBeamTypes.ERISACC10XTU:
                    parameters.RangeAtSNR = 384;
                    parameters.AzimuthClipping = 26;
                    parameters.ElevationClipping = 10;
                    parameters.BeamLength = 475;
                    parameters.BeamWidth = 180;
                    parameters.ImageResourceName = "Typ29_Calc3D";
                    break;

                // These five types share one configuration, but GetAntennaRangeLimits gives each a
                // different zone list, ranging from 40 to 240 inside ±40°.
                case SensorBeamTypes.MCMSHR:
                case SensorBeamTypes.MCMDOL35:
                case SensorBeamTypes.MCMDOL2:
                case SensorBeamTypes.MCMDOLMFP:
                case SensorBeamTypes.MCMLARGSEATEL:
                    parameters.RangeAtSNR = 200;
                    parameters.AzimuthClipping = 60;
                    parameters.ElevationClipping = 13;
                    parameters.BeamLength = 235;
                    parameters.BeamWidth = 150;
                    parameters.ImageResourceName = "Typ30_Calc3D";
                    break;

                // Identical values to the following group. It has its own label only for
                // readability in the switch.
                case SensorBeamTypes.MCMSHR35:
                    parameters.RangeAtSNR = 212;
                    parameters.AzimuthClipping = 60;
                    parameters.ElevationClipping = 21;
                    parameters.BeamLength = 280;
                    parameters.BeamWidth = 180;
                    parameters.ImageResourceName = "Typ30_Calc3D";
                    break;

                // Ten types share this configuration. Their range limits come from several
                // WRSV0V1V2 lists in GetAntennaRangeLimits.
                case SensorBeamTypes.MCMSHR40:
                case SensorBeamTypes.MCMSHR45:
                case SensorBeamTypes.MCMSHR50:
                case SensorBeamTypes.MCMDOL35020:
                case SensorBeamTypes.MCMDOL14:
                case SensorBeamTypes.MCMDOLI30:
                case SensorBeamTypes.MCMDOLI35:
                case SensorBeamTypes.MCMDOLLSET:
                case SensorBeamTypes.MCMDOLDSET:
                case SensorBeamTypes.MCMDOL6:
                    parameters.RangeAtSNR = 212;
                    parameters.AzimuthClipping = 60;
                    parameters.ElevationClipping = 21;
                    parameters.BeamLength = 280;
                    parameters.BeamWidth = 180;
                    parameters.ImageResourceName = "Typ30_Calc3D";
                    break;

                // The longest MCM beam, at 360. GetAntennaRangeLimits gives MCMHELODOL a 300 zone
                // and MCMSTEALTH a 100 zone.
                case SensorBeamTypes.MCMHELODOL:
                case SensorBeamTypes.MCMSTEALTH:
                    parameters.RangeAtSNR = 275;
                    parameters.AzimuthClipping = 60;
                    parameters.ElevationClipping = 21.5;
                    parameters.BeamLength = 360;
                    parameters.BeamWidth = 160;
                    parameters.ImageResourceName = "Typ30_Calc3D";
                    break;

                // Both types share every value except the image: DF2S gets Typ41L and DF2U gets
                // Typ41R.
                case SensorBeamTypes.DF2U:
                case SensorBeamTypes.DF2S:
                    parameters.RangeAtSNR = 130;
                    parameters.AzimuthClipping = 70;
                    parameters.ElevationClipping = 18;
                    parameters.BeamLength = 130;
                    parameters.BeamWidth = 120;
                    // Picks the left or right image after the shared values are set. This is the
                    // only way the two labels differ.
                    parameters.ImageResourceName = beamType == SensorBeamTypes.DF2S ? "Typ41L_Calc3D" : "Typ41R_Calc3D";
                    break;

                // Shorter RangeAtSNR (85) and a narrower 90 width than DF2S and DF2U. The image
                // follows the same left and right split.
                case SensorBeamTypes.DF2SR:
                case SensorBeamTypes.DF2UR:
                    parameters.RangeAtSNR = 85;
                    parameters.AzimuthClipping = 70;
                    parameters.ElevationClipping = 18;
                    parameters.BeamLength = 130;
                    parameters.BeamWidth = 90;
                    // DF2SR gets Typ41L and DF2UR gets Typ41R.
                    parameters.ImageResourceName = beamType == SensorBeamTypes.DF2SR ? "Typ41L_Calc3D" : "Typ41R_Calc3D";
                    break;

                // GetAntennaRangeLimits has no label for ERISR20D, so it gets whatever its
                // reference type yields.
                case SensorBeamTypes.ERISR20D:
                    parameters.RangeAtSNR = 120;
                    parameters.AzimuthClipping = 75;
                    parameters.ElevationClipping = 22;
                    parameters.BeamLength = 180;
                    parameters.BeamWidth = 150;
                    parameters.ImageResourceName = "Typ30_Calc3D";
                    break;

                // Smaller beam than ERISR20D (160 by 140), with RangeAtSNR 97.
                case SensorBeamTypes.ERISR20M:
                    parameters.RangeAtSNR = 97;
                    parameters.AzimuthClipping = 75;
                    parameters.ElevationClipping = 22;
                    parameters.BeamLength = 160;
                    parameters.BeamWidth = 140;
                    parameters.ImageResourceName = "Typ30_Calc3D";
                    break;

                // Shares ERISR20M's beam size, with a lower RangeAtSNR of 87.
                case SensorBeamTypes.ERISR25MR:
                    parameters.RangeAtSNR = 87;
                    parameters.AzimuthClipping = 75;
                    parameters.ElevationClipping = 22;
                    parameters.BeamLength = 160;
                    parameters.BeamWidth = 140;
                    parameters.ImageResourceName = "Typ30_Calc3D";
                    break;

                // AdjustBeamType switches it to ERISR25CDRR for any wave form of 1 or more. Both
                // types share the fixed 92 range limit.
                case SensorBeamTypes.ERISR25CDR:
                    parameters.RangeAtSNR = 98;
                    parameters.AzimuthClipping = 75;
                    parameters.ElevationClipping = 22;
                    parameters.BeamLength = 180;
                    parameters.BeamWidth = 150;
                    parameters.ImageResourceName = "Typ30_Calc3D";
                    break;

                // The only ERISR entry with azimuth clipping 80 and elevation clipping 20. It is
                // reached from ERISR25CDR for wave forms of 1 or more.
                case SensorBeamTypes.ERISR25CDRR:
                    parameters.RangeAtSNR = 95;
                    parameters.AzimuthClipping = 80;
                    parameters.ElevationClipping = 20;
                    parameters.BeamLength = 180;
                    parameters.BeamWidth = 150;
                    parameters.ImageResourceName = "Typ30_Calc3D";
                    break;

                // Limits are WRSV0V1V2LDW, which give 130 between -60° and 60° and 0 outside.
                case SensorBeamTypes.ERISHMGR:
                    parameters.RangeAtSNR = 105;
                    parameters.AzimuthClipping = 80;
                    parameters.ElevationClipping = 11;
                    parameters.BeamLength = 135;
                    parameters.BeamWidth = 130;
                    parameters.ImageResourceName = "Typ30_Calc3D";
                    break;

                // Limits are WRSV0V1V2TLDW, which give 56.8 inside ±60°.
                case SensorBeamTypes.ERISHMGRR:
                    parameters.RangeAtSNR = 85;
                    parameters.AzimuthClipping = 80;
                    parameters.ElevationClipping = 11;
                    parameters.BeamLength = 115;
                    parameters.BeamWidth = 110;
                    parameters.ImageResourceName = "Typ30_Calc3D";
                    break;

                // Limits are WRSV0V1V2TMLDW, which give 19.4 inside ±60°.
                case SensorBeamTypes.ERISCGER:
                    parameters.RangeAtSNR = 60;
                    parameters.AzimuthClipping = 80;
                    parameters.ElevationClipping = 11;
                    parameters.BeamLength = 80;
                    parameters.BeamWidth = 80;
                    parameters.ImageResourceName = "Typ30_Calc3D";
                    break;

                // Limits are WRSV0V1V2TMLDW1, which give 9.5 inside ±60°.
                case SensorBeamTypes.ERISCGERR:
                    parameters.RangeAtSNR = 58;
                    parameters.AzimuthClipping = 80;
                    parameters.ElevationClipping = 11;
                    parameters.BeamLength = 75;
                    parameters.BeamWidth = 75;
                    parameters.ImageResourceName = "Typ30_Calc3D";
                    break;

                // Shares WRSV0V1V2LDW with ERISHMGR, so its limit is 130 inside ±60°.
                case SensorBeamTypes.ERISCGECSCR:
                    parameters.RangeAtSNR = 62;
                    parameters.AzimuthClipping = 80;
                    parameters.ElevationClipping = 11;
                    parameters.BeamLength = 85;
                    parameters.BeamWidth = 80;
                    parameters.ImageResourceName = "Typ30_Calc3D";
                    break;

                // Shares WRSV0V1V2TLDW with ERISHMGRR, so its limit is 56.8 inside ±60°.
                case SensorBeamTypes.ERISCGEPMCR:
                    parameters.RangeAtSNR = 75;
                    parameters.AzimuthClipping = 80;
                    parameters.ElevationClipping = 11;
                    parameters.BeamLength = 100;
                    parameters.BeamWidth = 100;
                    parameters.ImageResourceName = "Typ30_Calc3D";
                    break;

                // Any unlisted type lands here. That includes the EL7CUE family that
                // AdjustBeamType can produce, which gets RangeAtSNR 140 and the Typ30 image.
                default:
                    parameters.RangeAtSNR = 140;
                    parameters.AzimuthClipping = 48;
                    parameters.ElevationClipping = 13.5;
                    parameters.BeamLength = 140;
                    parameters.BeamWidth = 100;
                    parameters.ImageResourceName = "Typ30_Calc3D";
                    break;

            }
            // Passes the already adjusted type. The second AdjustBeamType call inside
            // GetAntennaRangeLimits, with the same wave form, leaves it unchanged.
            parameters.SetRangeLimits(GetAntennaRangeLimits(beamType, waveForm));

            // Every returned instance has its range limits set, because SetRangeLimits runs after
            // every switch branch.
            return parameters;
        }

        // Azimuth in deg / beam range
        private static List<Tuple<double, double>> T48Limits => new List<Tuple<double, double>>() { new Tuple<double, double>(-179, 100),
                                                                                                    new Tuple<double, double>(-25,196),
                                                                                                    new Tuple<double, double>(-14, 300),
                                                                                                    new Tuple<double, double>(15, 196),
                                                                                                    new Tuple<double, double>(26, 100)};

        /// <summary>
        /// Each property builds a new list on every read. An entry marks the azimuth in degrees
        /// where a zone starts, and GetMaxRange takes the range of the last start at or below the
        /// angle. Example: -20° falls in the -25 zone, giving 130. 20° falls in the 15 zone, also
        /// 130.
        /// </summary>
        private static List<Tuple<double, double>> T44_45Limits => new List<Tuple<double, double>>() { new Tuple<double, double>(-179, 66),                // Zone B
                                                                                                       new Tuple<double, double>(-25, 130),                 // Zone C
                                                                                                       new Tuple<double, double>(-14, 200),                 // Zone D
                                                                                                       new Tuple<double, double>(15, 130),                  // Zone C
                                                                                                       new Tuple<double, double>(26, 66)                    // Zone B
                                                                                                    };

        /// <summary>
        /// Same zone starts as T44_45Limits but lower ranges. Example: 0° gives 164, and 30° gives
        /// 54.
        /// </summary>
        private static List<Tuple<double, double>> T44_45_v2_Limits => new List<Tuple<double, double>>() { new Tuple<double, double>(-179, 54),          // Zone B
                                                                                                            new Tuple<double, double>(-25, 108),           // Zone C
                                                                                                            new Tuple<double, double>(-14, 164),           // Zone D
                                                                                                            new Tuple<double, double>(15, 108),            // Zone C
                                                                                                            new Tuple<double, double>(26, 54)              // Zone B
                                                                                                    };

        /// <summary>
        /// Three zones. Example: 0° gives 160, 26° or more gives 100, and below -179° nothing
        /// matches, so double.MaxValue is returned.
        /// </summary>
        private static List<Tuple<double, double>> T48liteLimits => new List<Tuple<double, double>>() { new Tuple<double, double>(-179, 100),    // Zone C
                                                                                                         new Tuple<double, double>(-25, 160),     // Zone D
                                                                                                         new Tuple<double, double>(26, 100)       // Zone C
                                                                                                    };

        /// <summary>
        /// The first zone's 0 range covers -179° up to just under -40°. Example: -100° gives 0,
        /// -30° gives 100, and 0° gives 122.
        /// </summary>
        private static List<Tuple<double, double>> T48liteMMSLimits => new List<Tuple<double, double>>() { new Tuple<double, double>(-179, 0),       // Zone A
                                                                                                            new Tuple<double, double>(-40, 100),        // Zone B
                                                                                                            new Tuple<double, double>(-25, 122),        // Zone C
                                                                                                            new Tuple<double, double>(26, 100)          // Zone B
                                                                                                    };

        /// <summary>
        /// Like the MMS list, but the 0 zone ends at -44°. Example: -44° gives 66, and 0° gives
        /// 122.
        /// </summary>
        private static List<Tuple<double, double>> T48liteMWSLimits => new List<Tuple<double, double>>() { new Tuple<double, double>(-179, 0),       // Zone A
                                                                                                            new Tuple<double, double>(-44, 66),         // Zone B
                                                                                                            new Tuple<double, double>(-25, 122),        // Zone C
                                                                                                            new Tuple<double, double>(26, 66)           // Zone B
                                                                                                    };

        /// <summary>
        /// Narrower zones than T48Limits, with larger ranges. Example: 12° gives 398, 5° gives 500,
        /// and 25° gives 259.
        /// </summary>
        private static List<Tuple<double, double>> T48_WFSSLimits => new List<Tuple<double, double>>() { new Tuple<double, double>(-179, 259),
                                                                                                         new Tuple<double, double>(-20,398),
                                                                                                         new Tuple<double, double>(-10, 500),
                                                                                                         new Tuple<double, double>(10, 398),
                                                                                                         new Tuple<double, double>(20, 259)
                                                                                                    };

        /// <summary>
        /// A single open sector between -40° and just under 40°, with 0 outside it. Example: 0°
        /// gives 66, and 40° gives 0.
        /// </summary>
        private static List<Tuple<double, double>> WRSV0V1V2c => new List<Tuple<double, double>>() { new Tuple<double, double>(-179, 0),     // Zone A
                                                                                                     new Tuple<double, double>(-40, 66),      // Zone B
                                                                                                     new Tuple<double, double>(40, 0)         // Zone A
                                                                                                    };

        /// <summary>
        /// Same ±40° sector shape as WRSV0V1V2c, with a 180 range inside.
        /// </summary>
        private static List<Tuple<double, double>> WRSV0V1V2LD => new List<Tuple<double, double>>() { new Tuple<double, double>(-179, 0),    // Zone A
                                                                                                      new Tuple<double, double>(-40, 180),     // Zone B
                                                                                                      new Tuple<double, double>(40, 0)         // Zone A
                                                                                                    };

        /// <summary>
        /// The ±40° sector with a 240 range.
        /// </summary>
        private static List<Tuple<double, double>> WRSV0V1V2MLD => new List<Tuple<double, double>>() { new Tuple<double, double>(-179, 0),   // Zone A
                                                                                                       new Tuple<double, double>(-40, 240),    // Zone B
                                                                                                       new Tuple<double, double>(40, 0)        // Zone A
                                                                                                    };

        /// <summary>
        /// The ±40° sector with a 100 range.
        /// </summary>
        private static List<Tuple<double, double>> WRSV0V1V2TLD => new List<Tuple<double, double>>() { new Tuple<double, double>(-179, 0),    // Zone A
                                                                                                       new Tuple<double, double>(-40, 100),     // Zone B
                                                                                                       new Tuple<double, double>(40, 0)         // Zone A
                                                                                                    };

        /// <summary>
        /// The ±40° sector with a 40 range.
        /// </summary>
        private static List<Tuple<double, double>> WRSV0V1V2TMLD => new List<Tuple<double, double>>() { new Tuple<double, double>(-179, 0),  // Zone A
                                                                                                        new Tuple<double, double>(-40, 40),    // Zone B
                                                                                                        new Tuple<double, double>(40, 0)       // Zone A
                                                                                                        };

        /// <summary>
        /// Same values as WRSV0V1V2c, returned for MCMSHR35 and MCMSHR40.
        /// </summary>
        private static List<Tuple<double, double>> WRSV0V1V2Pc => new List<Tuple<double, double>>() { new Tuple<double, double>(-179, 0),    // Zone A
                                                                                                      new Tuple<double, double>(-40, 66),      // Zone B
                                                                                                      new Tuple<double, double>(40, 0)         // Zone A
                                                                                                    };

        /// <summary>
        /// Same values as WRSV0V1V2LD, returned for MCMSHR45.
        /// </summary>
        private static List<Tuple<double, double>> WRSV0V1V2LDPw => new List<Tuple<double, double>>() { new Tuple<double, double>(-179, 0),  // Zone A
                                                                                                       new Tuple<double, double>(-40, 180),   // Zone B
                                                                                                       new Tuple<double, double>(40, 0)       // Zone A
                                                                                                    };

        /// <summary>
        /// Same values as WRSV0V1V2MLD, returned for MCMSHR50.
        /// </summary>
        private static List<Tuple<double, double>> WRSV0V1V2MLDPw => new List<Tuple<double, double>>() { new Tuple<double, double>(-179, 0), // Zone A
                                                                                                        new Tuple<double, double>(-40, 240),  // Zone B
                                                                                                        new Tuple<double, double>(40, 0)      // Zone A
                                                                                                    };

        /// <summary>
        /// Same values as WRSV0V1V2TLD, returned for MCMDOL35020.
        /// </summary>
        private static List<Tuple<double, double>> WRSV0V1V2TLDPw => new List<Tuple<double, double>>() { new Tuple<double, double>(-179, 0),  // Zone A
                                                                                                        new Tuple<double, double>(-40, 100),   // Zone B
                                                                                                        new Tuple<double, double>(40, 0)       // Zone A
                                                                                                    };

        /// <summary>
        /// Same values as WRSV0V1V2TMLD, returned for MCMDOL14.
        /// </summary>
        private static List<Tuple<double, double>> WRSV0V1V2TMLDPw => new List<Tuple<double, double>>() { new Tuple<double, double>(-179, 0), // Zone A
                                                                                                         new Tuple<double, double>(-40, 40),   // Zone B
                                                                                                         new Tuple<double, double>(40, 0)      // Zone A
                                                                                                    };

        /// <summary>
        /// The ±40° sector with a 300 range, returned for MCMHELODOL.
        /// </summary>
        private static List<Tuple<double, double>> WRSV0V1V2MLDSW => new List<Tuple<double, double>>() { new Tuple<double, double>(-179, 0),  // Zone A
                                                                                                         new Tuple<double, double>(-40, 300),  // Zone B
                                                                                                         new Tuple<double, double>(40, 0)      // Zone A     
                                                                                                    };

        /// <summary>
        /// The ±40° sector with a 100 range, returned for MCMSTEALTH.
        /// </summary>
        private static List<Tuple<double, double>> WRSV0V1V2TLDSW => new List<Tuple<double, double>>() { new Tuple<double, double>(-179, 0), // Zone A
                                                                                                         new Tuple<double, double>(-40, 100),  // Zone B
                                                                                                         new Tuple<double, double>(40, 0)      // Zone A     
                                                                                                    };

        /// <summary>
        /// A wider sector, from -60° to just under 60°. Example: 50° gives 130, and 60° gives 0.
        /// </summary>
        private static List<Tuple<double, double>> WRSV0V1V2LDW => new List<Tuple<double, double>>() { new Tuple<double, double>(-179, 0),  // Zone A
                                                                                                        new Tuple<double, double>(-60, 130),  // Zone B
                                                                                                        new Tuple<double, double>(60, 0)      // Zone A
                                                                                                    };

        /// <summary>
        /// The ±60° sector with a 56.8 range.
        /// </summary>
        private static List<Tuple<double, double>> WRSV0V1V2TLDW => new List<Tuple<double, double>>() { new Tuple<double, double>(-179, 0),  // Zone A
                                                                                                        new Tuple<double, double>(-60, 56.8), // Zone B
                                                                                                        new Tuple<double, double>(60, 0)      // Zone A
                                                                                                    };

        /// <summary>
        /// The ±60° sector with a 19.4 range.
        /// </summary>
        private static List<Tuple<double, double>> WRSV0V1V2TMLDW => new List<Tuple<double, double>>() { new Tuple<double, double>(-179, 0), // Zone A
                                                                                                         new Tuple<double, double>(-60, 19.4), // Zone B
                                                                                                         new Tuple<double, double>(60, 0)      // Zone A
                                                                                                    };

        /// <summary>
        /// The ±60° sector with a 9.5 range.
        /// </summary>
        private static List<Tuple<double, double>> WRSV0V1V2TMLDW1 => new List<Tuple<double, double>>() { new Tuple<double, double>(-179, 0),    // Zone A
                                                                                                        new Tuple<double, double>(-60, 9.5),    // Zone B
                                                                                                        new Tuple<double, double>(60, 0)        // Zone A
                                                                                                    };

        /// <summary>
        /// Returns either a boxed double or a zone list, so callers must type-test as GetMaxRange
        /// does. Unmatched types return double.MaxValue.
        /// </summary>
        public static object GetAntennaRangeLimits(SensorBeamTypes beamType, int waveForm = -1)
        {
            // Adjusts its own copy of the type, so callers may pass either the raw type or one
            // already adjusted.
            AdjustBeamType(ref beamType, waveForm);
            // The switch keys on the value ReferenceBeamType returns for the adjusted type. Case
            // labels can therefore be reached by other types that it maps onto them.
            switch (SensorBeamUtil.ReferenceBeamType(beamType))
            {
                default:
                    break;
                case SensorBeamTypes.T8S:
                    // A wave form of 0 gives 220. Any other value gives 440, including the default
                    // -1.
                    return waveForm == 0 ? 220d : 440d;

                case SensorBeamTypes.E7S:
                case SensorBeamTypes.T7Sb:
                    // Same rule as T8S, with 168 for wave form 0 and 336 otherwise.
                    return waveForm == 0 ? 168d : 336d;

                case SensorBeamTypes.ON35IL9CUE:
                case SensorBeamTypes.ON35EL7CUE:
                    return 172d;

                case SensorBeamTypes.EL7CUE:
                case SensorBeamTypes.IL9CUE:
                case SensorBeamTypes.LOC:
                    return 220d;

                case SensorBeamTypes.EL7CUE_WF45:
                case SensorBeamTypes.EL7CUE_WF67:
                case SensorBeamTypes.IL9CUE_WF45:
                case SensorBeamTypes.IL9CUE_WF67:
                    // Only wave forms 4 to 7 yield 92. Other values, such as -1 or 8, break out
                    // and return double.MaxValue.
                    if (4 <= waveForm && 7 >= waveForm)
                        return 92d;
                    break;

                case SensorBeamTypes.EL7CUXTU:
                case SensorBeamTypes.IL9CUXTU:
                    return 94d;

                case SensorBeamTypes.ERISCGEPM:
                    return 175d;

                case SensorBeamTypes.ERISCGEPC:
                    return 64d;

                case SensorBeamTypes.ET0S_WB:
                    // Returns a freshly built list, so a caller that changes it does not affect
                    // later calls.
                    return T48Limits;

                case SensorBeamTypes.ET2S_WB:
                    return T44_45Limits;

                case SensorBeamTypes.ET4S_WB:
                    return T44_45_v2_Limits;

                case SensorBeamTypes.ET6S_WB:
                    return T48liteLimits;

                case SensorBeamTypes.DP26Hz_WB:
                    return T48liteMMSLimits;

                case SensorBeamTypes.DP26Hz_WBlite:
                    return T48liteMWSLimits;

                case SensorBeamTypes.ERISACC11XTU:
                    return T48_WFSSLimits;

                case SensorBeamTypes.MCMSHR:
                case SensorBeamTypes.MCMDOLI30:
                    // The MCM and ERIS labels below pair each type with one WRSV0V1V2 sector list.
                    // Several lists hold identical values under different names.
                    return WRSV0V1V2c;

                case SensorBeamTypes.MCMDOL35:
                case SensorBeamTypes.MCMDOLI35:
                    return WRSV0V1V2LD;

                case SensorBeamTypes.MCMDOL2:
                case SensorBeamTypes.MCMDOLLSET:
                    return WRSV0V1V2MLD;

                case SensorBeamTypes.MCMDOLMFP:
                case SensorBeamTypes.MCMDOLDSET:
                    return WRSV0V1V2TLD;

                case SensorBeamTypes.MCMLARGSEATEL:
                case SensorBeamTypes.MCMDOL6:
                    return WRSV0V1V2TMLD;

                case SensorBeamTypes.MCMSHR35:
                case SensorBeamTypes.MCMSHR40:
                    return WRSV0V1V2Pc;

                case SensorBeamTypes.MCMSHR45:
                    return WRSV0V1V2LDPw;

                case SensorBeamTypes.MCMSHR50:
                    return WRSV0V1V2MLDPw;

                case SensorBeamTypes.MCMDOL35020:
                    return WRSV0V1V2TLDPw;

                case SensorBeamTypes.MCMDOL14:
                    return WRSV0V1V2TMLDPw;

                case SensorBeamTypes.MCMHELODOL:
                    return WRSV0V1V2MLDSW;

                case SensorBeamTypes.MCMSTEALTH:
                    return WRSV0V1V2TLDSW;

                case SensorBeamTypes.ERISR25CDR:
                case SensorBeamTypes.ERISR25CDRR:
                    // The one fixed distance among the ERIS entries, shared by both ERISR25CDR
                    // variants.
                    return 92d;

                case SensorBeamTypes.ERISHMGR:
                case SensorBeamTypes.ERISCGECSCR:
                    return WRSV0V1V2LDW;

                case SensorBeamTypes.ERISHMGRR:
                case SensorBeamTypes.ERISCGEPMCR:
                    return WRSV0V1V2TLDW;

                case SensorBeamTypes.ERISCGER:
                    return WRSV0V1V2TMLDW;

                case SensorBeamTypes.ERISCGERR:
                    return WRSV0V1V2TMLDW1;

            }

            // Reached through the default label, and by the WF45 and WF67 cases when the wave form
            // is outside 4 to 7.
            return double.MaxValue;

        }

        /// <summary>
        /// Returns true only when it changed the type. Types already matching the wave form, and
        /// types without a rule, return false and keep their value.
        /// </summary>
        public static bool AdjustBeamType(ref SensorBeamTypes beamType, int waveForm)
        {
            // A negative wave form, such as the default -1, means no adjustment.
            if (0 > waveForm) return false;

            switch (beamType)
            {
                case SensorBeamTypes.ERISCGEPM:
                    // The pair swaps at wave form 4: ERISCGEPM becomes ERISCGEPC at 4 or more. The
                    // next case does the reverse, so both names give the same type for a given
                    // wave form.
                    if (4 <= waveForm) { beamType = SensorBeamTypes.ERISCGEPC; return true; }
                    break;

                case SensorBeamTypes.ERISCGEPC:
                    if (4 > waveForm) { beamType = SensorBeamTypes.ERISCGEPM; return true; }
                    break;

                // The even ET group picks its member by getT48WFShape. Example: ET2S_WB with wave
                // form 4 gives shape 2 and becomes ET4S_WB, returning true.
                case SensorBeamTypes.ET0S_WB:
                case SensorBeamTypes.ET2S_WB:
                case SensorBeamTypes.ET4S_WB:
                    switch (getT48WFShape(waveForm))
                    {
                        case 0:     if (SensorBeamTypes.ET0S_WB != beamType) { beamType = SensorBeamTypes.ET0S_WB; return true; } break;
                        case 1:     if (SensorBeamTypes.ET2S_WB != beamType) { beamType = SensorBeamTypes.ET2S_WB; return true; } break;
                        case 2:     if (SensorBeamTypes.ET4S_WB != beamType) { beamType = SensorBeamTypes.ET4S_WB; return true; } break;
                        // ET6S_WB has no label in this switch. Once a type is adjusted to it, a
                        // later call falls to the default branch and keeps it.
                        case 6:     if (SensorBeamTypes.ET6S_WB != beamType) { beamType = SensorBeamTypes.ET6S_WB; return true; } break;
                        default:
                            break;
                    }
                    // Wave forms 7, 8 and 9 give shapes 3 to 5, which this group does not handle,
                    // so the type is kept.
                    break;

                // Mirrors the even group. Shapes 0, 1, 2 and 6 select ET1S, ET3S, ET5S or ET7S_WB.
                case SensorBeamTypes.ET1S_WB:
                case SensorBeamTypes.ET3S_WB:
                case SensorBeamTypes.ET5S_WB:
                    switch (getT48WFShape(waveForm))
                    {
                        case 0:     if (SensorBeamTypes.ET1S_WB != beamType) { beamType = SensorBeamTypes.ET1S_WB; return true; } break;
                        case 1:     if (SensorBeamTypes.ET3S_WB != beamType) { beamType = SensorBeamTypes.ET3S_WB; return true; } break;
                        case 2:     if (SensorBeamTypes.ET5S_WB != beamType) { beamType = SensorBeamTypes.ET5S_WB; return true; } break;
                        // As with ET6S_WB, ET7S_WB has no label here, so later calls leave it
                        // unchanged.
                        case 6:     if (SensorBeamTypes.ET7S_WB != beamType) { beamType = SensorBeamTypes.ET7S_WB; return true; } break;
                        default:
                            break;
                    }
                    break;

                // Wave form 3 selects the lite variant, and any other non-negative wave form
                // selects DP26Hz_WB.
                case SensorBeamTypes.DP26Hz_WB:
                case SensorBeamTypes.DP26Hz_WBlite:
                    switch (getT48liteWFShape(waveForm))
                    {
                        case 0:     if (SensorBeamTypes.DP26Hz_WB != beamType) { beamType = SensorBeamTypes.DP26Hz_WB; return true; } break;
                        case 1:     if (SensorBeamTypes.DP26Hz_WBlite != beamType) { beamType = SensorBeamTypes.DP26Hz_WBlite; return true; } break;
                        default:
                            break;
                    }
                    break;

                // Same split as the DP26Hz pair: wave form 3 gives DL5Hz_WBlite, and otherwise
                // DL5Hz_WB.
                case SensorBeamTypes.DL5Hz_WB:
                case SensorBeamTypes.DL5Hz_WBlite:
                    switch (getT48liteWFShape(waveForm))
                    {
                        case 0:     if (SensorBeamTypes.DL5Hz_WB != beamType) { beamType = SensorBeamTypes.DL5Hz_WB; return true; } break;
                        case 1:     if (SensorBeamTypes.DL5Hz_WBlite != beamType) { beamType = SensorBeamTypes.DL5Hz_WBlite; return true; } break;
                        default:
                            break;
                    }
                    break;

                // getT44_45WFShape only returns 1 to 5, so every non-negative wave form maps these
                // five types onto one of them. Example: wave form 0 gives ON35EL7CUE, 6 gives
                // EL7CUE_WF67, and 2 gives EL7CUE.
                case SensorBeamTypes.EL7CUE:
                case SensorBeamTypes.EL7CUE_WF45:
                case SensorBeamTypes.EL7CUE_WF67:
                case SensorBeamTypes.EL7CUXTU:
                case SensorBeamTypes.ON35EL7CUE:
                    switch (getT44_45WFShape(waveForm))
                    {
                        case 1: if (SensorBeamTypes.ON35EL7CUE != beamType) { beamType = SensorBeamTypes.ON35EL7CUE; return true; } break;
                        case 2: if (SensorBeamTypes.EL7CUE != beamType) { beamType = SensorBeamTypes.EL7CUE; return true; } break;
                        case 3: if (SensorBeamTypes.EL7CUE_WF45 != beamType) { beamType = SensorBeamTypes.EL7CUE_WF45; return true; } break;
                        case 4: if (SensorBeamTypes.EL7CUE_WF67 != beamType) { beamType = SensorBeamTypes.EL7CUE_WF67; return true; } break;
                        case 5: if (SensorBeamTypes.EL7CUXTU != beamType) { beamType = SensorBeamTypes.EL7CUXTU; return true; } break;
                        default:
                            break;
                    }
                    break;

                // Same shape mapping as the EL7CUE group, applied to the EL7CUP variants. Example:
                // wave form 8 gives EL7CUXTP.
                case SensorBeamTypes.EL7CUP:
                case SensorBeamTypes.EL7CUP_WF45:
                case SensorBeamTypes.EL7CUP_WF67:
                case SensorBeamTypes.EL7CUXTP:
                case SensorBeamTypes.ON35EL7CUP:
                    switch (getT44_45WFShape(waveForm))
                    {
                        case 1: if (SensorBeamTypes.ON35EL7CUP != beamType) { beamType = SensorBeamTypes.ON35EL7CUP; return true; } break;
                        case 2: if (SensorBeamTypes.EL7CUP != beamType) { beamType = SensorBeamTypes.EL7CUP; return true; } break;
                        case 3: if (SensorBeamTypes.EL7CUP_WF45 != beamType) { beamType = SensorBeamTypes.EL7CUP_WF45; return true; } break;
                        case 4: if (SensorBeamTypes.EL7CUP_WF67 != beamType) { beamType = SensorBeamTypes.EL7CUP_WF67; return true; } break;
                        case 5: if (SensorBeamTypes.EL7CUXTP != beamType) { beamType = SensorBeamTypes.EL7CUXTP; return true; } break;
                        default:
                            break;
                    }
                    break;

                // Same mapping for the IL9CUE family. Example: wave form 5 gives shape 3 and
                // IL9CUE_WF45.
                case SensorBeamTypes.IL9CUE:
                case SensorBeamTypes.IL9CUE_WF45:
                case SensorBeamTypes.IL9CUE_WF67:
                case SensorBeamTypes.IL9CUXTU:
                case SensorBeamTypes.ON35IL9CUE:
                    switch (getT44_45WFShape(waveForm))
                    {
                        case 1:     if (SensorBeamTypes.ON35IL9CUE != beamType) { beamType = SensorBeamTypes.ON35IL9CUE; return true; } break;
                        case 2:     if (SensorBeamTypes.IL9CUE != beamType) { beamType = SensorBeamTypes.IL9CUE; return true; } break;
                        case 3:     if (SensorBeamTypes.IL9CUE_WF45 != beamType) { beamType = SensorBeamTypes.IL9CUE_WF45; return true; } break;
                        case 4:     if (SensorBeamTypes.IL9CUE_WF67 != beamType) { beamType = SensorBeamTypes.IL9CUE_WF67; return true; } break;
                        case 5:     if (SensorBeamTypes.IL9CUXTU != beamType) { beamType = SensorBeamTypes.IL9CUXTU; return true; } break;
                        default:
                            break;
                    }
                    break;

                // Same mapping for the IL9CUP family. Example: wave form 1 gives the default shape
                // 2 and IL9CUP.
                case SensorBeamTypes.IL9CUP:
                case SensorBeamTypes.IL9CUP_WF45:
                case SensorBeamTypes.IL9CUP_WF67:
                case SensorBeamTypes.IL9CUXTP:
                case SensorBeamTypes.ON35IL9CUP:
                    switch (getT44_45WFShape(waveForm))
                    {
                        case 1:     if (SensorBeamTypes.ON35IL9CUP != beamType) { beamType = SensorBeamTypes.ON35IL9CUP; return true; } break;
                        case 2:     if (SensorBeamTypes.IL9CUP != beamType) { beamType = SensorBeamTypes.IL9CUP; return true; } break;
                        case 3:     if (SensorBeamTypes.IL9CUP_WF45 != beamType) { beamType = SensorBeamTypes.IL9CUP_WF45; return true; } break;
                        case 4:     if (SensorBeamTypes.IL9CUP_WF67 != beamType) { beamType = SensorBeamTypes.IL9CUP_WF67; return true; } break;
                        case 5:     if (SensorBeamTypes.IL9CUXTP != beamType) { beamType = SensorBeamTypes.IL9CUXTP; return true; } break;
                        default:
                            break;
                    }
                    break;

                case SensorBeamTypes.ERISR25CDR:
                    // The two ERISR25CDR types swap at wave form 1. Wave form 0 keeps ERISR25CDR,
                    // and 1 or more gives ERISR25CDRR.
                    if (1 <= waveForm) { beamType = SensorBeamTypes.ERISR25CDRR; return true; }
                    break;

                case SensorBeamTypes.ERISR25CDRR:
                    if (1 > waveForm) { beamType = SensorBeamTypes.ERISR25CDR; return true; }
                    break;

                default:
                    break;
            }
            return false;
        }

        /// <summary>
        /// Wave forms 5 and 6 share shape 6. Wave forms 0 to 2, and anything above 9, give shape 0,
        /// as do negatives, though AdjustBeamType never passes those.
        /// </summary>
        private static int getT48WFShape(int waveForm)
        {
            switch (waveForm)
            {
                case 3:         return 1;
                case 4:         return 2;
                case 5:
                case 6:         return 6;
                case 7:         return 3;
                case 8:         return 4;
                case 9:         return 5;
                default:        return 0;
            }
        }

        /// <summary>
        /// Only wave form 3 gives shape 1. Every other value gives 0.
        /// </summary>
        private static int getT48liteWFShape(int waveForm)
        {
            switch (waveForm)
            {
                case 3:         return 1;
                default:        return 0;
            }
        }

        /// <summary>
        /// Wave form 0 gives shape 1, 4 and 5 give 3, 6 and 7 give 4, and 8 gives 5. Every other
        /// value, such as 1, 2, 3 or 9, gives 2.
        /// </summary>
        private static int getT44_45WFShape(int waveForm)
        {
            switch (waveForm)
            {
                case 0:         return 1; 
                case 4:
                case 5:         return 3;
                case 6:
                case 7:         return 4;
                case 8:         return 5;
                default:        return 2;
            }
        }
    }
}

/*
 * Turns numeric deletion codes into readable text and builds cached lists of sample objects for
 * the UMRR output target types. A single TargetHelper is created on first use and holds two
 * things: a fixed code-to-text table filled in the constructor, and a cache of ObjectType lists
 * keyed by enum member name. GetTargetEnum and GetTargetEnumList map a UMRROutputTargetListTypes
 * value to a TargetDummyInstanceEnum member and pass it to GetDummyTarget. GetDummyTarget builds
 * the list the first time that member is requested and returns the cached list after that.
 * SafeToInt16 is a static parser that does not use the instance.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using SmartFrame.App.Manager;
using SmartFrame.App.Manager.Helper;

namespace SmartFrame.Modules.DataPro.UMRR.Helper
{
    /// <summary>
    /// Singleton helper. The constructor is private, so Instance is the only way to get an object,
    /// and every caller shares the same deletion-code table and the same ObjectType cache.
    /// </summary>
    public class TargetHelper
    {
        /// <summary>
        /// Stays null until the first read of Instance. After that it holds the one object for the
        /// rest of the process.
        /// </summary>
        private static TargetHelper instance;

        /// <summary>
        /// Creates the helper lazily on the first get, which runs the constructor and fills
        /// delTypeList. Every later get returns that same object.
        /// </summary>
        public static TargetHelper Instance
        {
            get
            {
                // Checks for null so the constructor, and the filling of the deletion table, runs
                // once instead of on every access.
                if (instance == null)
                {
                    instance = new TargetHelper();
                }
                return instance;
            }
        }


        /// <summary>
        /// Maps a deletion code to its display text. The keys are sparse, for example 0 to 8, then
        /// 10 to 12, 20 to 23, and so on up to 800, so a code that lies between two listed ones has
        /// no entry.
        /// </summary>
        private Dictionary<short, String> delTypeList;

        /// <summary>
        /// Fills the deletion table with fixed entries. Dictionary.Add throws on a repeated key, so
        /// a duplicate code added here would make the first read of Instance fail.
        /// </summary>
        private TargetHelper()
        {
            this.delTypeList = new Dictionary<short, string>();

            // Each text repeats its own numeric code at the start, so GetDelType only has to add a
            // prefix.
            this.delTypeList.Add(0, "0: valid Peak");
            this.delTypeList.Add(1, "1: power(antA) < 2");
            this.delTypeList.Add(2, "2: power(antB) < 2");
            this.delTypeList.Add(3, "3: minpower < (2*noise) --> Pegel jeder Antenne muss Mindestwert im vgl. zum Noise haben)");
            this.delTypeList.Add(4, "4: im Modus 13 an Detektionsstelle nur <= 2 Peaks von 6 möglichen! Modus 14: mind. 1 Frequenzschätzung nicht möglich!");
            this.delTypeList.Add(5, "5: Quality-Wert im Modus 13 zu gering -> kein gültiger Zielpeak");
            this.delTypeList.Add(6, "6: Quality zu niedrig und gleichzeitig Binpos in Ant0/Ant1 verschieden");
            this.delTypeList.Add(7, "7: bei Bestimmung der Phasendifferenzen für Winkel stark abweichende Binpositionen");
            this.delTypeList.Add(8, "8: Peak ist Sidelobe eines stärkeren Peaks");
            // Code 9 is skipped. GetDelType(9) therefore returns the unknown-code text.
            this.delTypeList.Add(10, "10: falsche phasenmessung");
            this.delTypeList.Add(11, "11: Spiegel Linie");
            this.delTypeList.Add(12, "12: störende Detektionen auf den Linien +-1");
            this.delTypeList.Add(20, "20: keine gültige binpos gefunden");
            this.delTypeList.Add(21, "21: Varianz Binposmessung zu hoch - Binpositionen weichen zu stark voneinander ab");
            this.delTypeList.Add(22, "22: Binpos zu niedrig -> ungültig -> genauerer Test");
            this.delTypeList.Add(23, "23: Binpos zu hoch -> ungültig -> genauerer Test");
            this.delTypeList.Add(50, "50: keine sinnvolle kombination R/v gefunden");
            this.delTypeList.Add(60, "60: Winkelmessung der M chirps ant0-ant1 zu stark vom mittelwert abweichend");
            this.delTypeList.Add(61, "61: winkelmessung der M chirps ant1-ant2 zu stark vom mittelwert abweichend");
            this.delTypeList.Add(100, "100: zwei benachbarte ziele sind sich zu ähnlich");
            this.delTypeList.Add(120, "120: nur für USM-Chip: Ziel ist potentielles Sidebandziel");
            this.delTypeList.Add(150, "150: Gischt");
            this.delTypeList.Add(180, "180: RDT ( = range dependent threshold) angewendet");
            this.delTypeList.Add(185, "185: Amplitude unter einer positionsabhängigen Schwelle (RCS spezifisch).");
            this.delTypeList.Add(200, "200: par.fsk_sub_threshold = 1 -> ungeclusterte ziele mit power < (2*thr) werden gelöscht");
            this.delTypeList.Add(201, "201: RDT ( = range dependent threshold) angewendet");
            this.delTypeList.Add(202, "202:  alle ungeclusterten ziele werden gelöscht");
            this.delTypeList.Add(204, "204: Ziel,unterhalb eines bestimmten ranges mit bin_distance < 2 wird gelöscht");
            this.delTypeList.Add(206, "206: Ziele mit phi > 45° und r > 20m werden gelöscht");
            this.delTypeList.Add(208, "208: Ziele mit phi > 50° und r > 13m werden gelöscht");
            this.delTypeList.Add(210, "210: Ziel mit leitplanke assoziiert");
            this.delTypeList.Add(212, "212 (SWA): Umbruchziel bei vorhandener planke");
            this.delTypeList.Add(214, "214 (SWA): Umbruchziel ohne vorhandensein einer planke");
            this.delTypeList.Add(216, "216 (SWA): Ziel ist weit jenseits der planke");
            this.delTypeList.Add(218, "218 (SWA): Ziel ist zu nah (par.cb_min_range_to_cb) an der planke");
            this.delTypeList.Add(220, "220 (ACCSG): Ziel mit phi > 45° und r > 10m");
            this.delTypeList.Add(222, "222 (ACCSG): Ziel mit phi > 25° und r > 20m");
            // 224 and 226 are two separate keys that share one combined text, so either code gives
            // the same description.
            this.delTypeList.Add(224, "224/226: Ziel liegt mit seiner geschw.-/winkelkombination ausserhalb eines sinnvollen Bereiches");
            this.delTypeList.Add(226, "224/226: Ziel liegt mit seiner geschw.-/winkelkombination ausserhalb eines sinnvollen Bereiches");
            this.delTypeList.Add(227, "227 (ACC): unerwünschtes Ziel aus Nahbereich, vermutlich Bodenreflexion");
            this.delTypeList.Add(228, "228 (SWA): stationäres Ziel (bodenreflexion) bei phi < 20°");
            this.delTypeList.Add(230, "230: range > par.max_range_for_hi_resolution und bin_distance < 1");
            this.delTypeList.Add(231, "231: Geisterziele im Nahbereich mit v > veigen/2");
            this.delTypeList.Add(240, "240: stationäre Ziele");
            this.delTypeList.Add(250, "250: Ziele, deren quadrierte Amplitude zwischen den einzelnen intertwined Frequenzen einer Antenne bei mindestens einer Antenne stark voneinander abweicht");
            this.delTypeList.Add(251, "251: Ziele, deren quadrierte Amplitude zwischen den beiden Antennen stark voneinander abweicht");
            this.delTypeList.Add(252, "252: Ziele, bei denen mindestens eine der korrespondierenden Differenzphasen zwischen der Antenne 0 und 1  stark voneinander abweicht");
            this.delTypeList.Add(253, "253: Ziele, bei denen mindestens eine der Differenzphasen für die Antenne 0 oder 1 stark voneinander abweicht");
            this.delTypeList.Add(254, "254: Ziele, bei denen mindestens eine der Differenzphasen zwischen der Antenne 0 oder 1 stark von einer anderen abweicht");
            this.delTypeList.Add(300, "300: Ziel ist eine erkannte zweifachreflexion");
            this.delTypeList.Add(301, "301: Ziel ist eine erkannte dreifachreflexion");
            this.delTypeList.Add(400, "400: Ziel entspricht nicht den kriterien für can Äbertragung");
            this.delTypeList.Add(500, "500: Ziel wegen eines STG-Ziels gelöscht (STG: stationary target grid),");
            this.delTypeList.Add(800, "800: Anzahl der Ziele zu groß");
        }
        /// <summary>
        /// Looks up the code and prefixes the stored text with "Del Type ". For example, 8 gives
        /// "Del Type 8: Peak ist Sidelobe eines stärkeren Peaks". A code with no entry, such as 9
        /// or -1, gives the fixed unknown text instead of throwing.
        /// </summary>
        public string GetDelType(short i16_deltype)
        {
            // ContainsKey is checked before indexing because the indexer would throw
            // KeyNotFoundException for a missing code.
            if (this.delTypeList.ContainsKey(i16_deltype))
            {
                return "Del Type " + this.delTypeList[i16_deltype];
            }
            // The fallback has no "Del Type " prefix and does not include the code, so the caller
            // cannot recover which value was unknown.
            return "unbekannter del Type";
        }

        /// <summary>
        /// Cache filled by GetDummyTarget. The key is the TargetDummyInstanceEnum member's
        /// ToString() name, and the value is the list built for it. Callers receive the same list
        /// object on every call, so a change one caller makes to that list is seen by all later
        /// callers.
        /// </summary>
        Dictionary<String, List<DescriptionHelper.ObjectType>> ObjectTypeList = new Dictionary<String, List<DescriptionHelper.ObjectType>>();
        /// <summary>
        /// Parses with the invariant culture and the default integer style, which allows
        /// surrounding whitespace and a leading sign. For example, " -5" gives -5 and true. Any
        /// exception ends in false with the output set to 0: null input, text such as "1.5", or an
        /// out-of-range value such as "32768".
        /// </summary>
        public static Boolean SafeToInt16(String strIn, ref Int16 i16_Out)
        {
            try
            {
                // The invariant culture keeps the result the same whatever the machine's regional
                // settings are.
                i16_Out = Int16.Parse(strIn, CultureInfo.InvariantCulture);
                return true;
            }
            catch
            {
                // The output is reset to 0 so the caller never keeps a stale value after a failed
                // parse.
                i16_Out = 0;
                return false;
            }
        }
        /// <summary>
        /// Members of this enum double as cache keys through ToString(), so renaming one changes
        /// its key.
        /// </summary>
        public enum TargetDummyInstanceEnum
        {
            /// <summary>
            /// Unknow is -1, so the members after it are numbered 0, 1, 2 and so on. The switch in
            /// GetDummyTarget has no case for it, so it yields an empty list.
            /// </summary>
            Unknow = -1,
            PC_DET_EXT_TARGET,
            PC_RAW_TARGET,
            PC_FFT2D_PEAK,
            PC_SPEZIAL_TARGET,
            PC_TR_OBJECT,
            PC_TR_TARGET,
            PC_STG_TARGET,
            DETECTION_OUTPUT,
            DETECTION_OUTPUT_RAWTargets,
            DETECTION_OUTPUT_EXTTargets,
            PC_FFT2D_SC_PEAK,
            DETECTION_OUTPUT_2DFFTPeaks,
            DETECTION_OUTPUT_2DFFTSCPeaks,
            DETECTION_OUTPUT_SpcTargets,
            DETECTION_OUTPUT_TObjects,
            DETECTION_OUTPUT_TTargets,
            DETECTION_OUTPUT_STG_Targets,
            PLLOUTPUT,
            TrackingOUTPUT,
            DetectionOutputFor2DFFT,
            CycleInfo,
            SensorInfo,
            ChipInfo,
            ChipInfoSeq,
            PLLMeasurement,
            VehicleData,
            VehicleDataModelData,
            VehicleDataParameter,
            PC_STG_CELL,
            DETECTION_OUTPUT_TrackingGenCycle
        }

        /// <summary>
        /// Returns the ObjectType list for one dummy type. It builds the list only on the first
        /// request for a given type and then caches it. Single-element cases hold one fresh
        /// instance. The DETECTION_OUTPUT_* cases hold the element type first, followed by a
        /// prepared DETECTION_OUTPUT container. A value with no case, such as Unknow or an integer
        /// cast outside the enum, produces an empty list, and that empty list is cached as well.
        /// </summary>
        public List<DescriptionHelper.ObjectType> GetDummyTarget(TargetDummyInstanceEnum type)
        {
            // Cache hit. The stored list object is returned as it is, with no rebuild and no copy.
            if (this.ObjectTypeList.ContainsKey(type.ToString()))
            {
                return this.ObjectTypeList[type.ToString()];
            }

            // A new list is built for each type that misses the cache. Types that share a case
            // still end up with separate list objects under separate keys.
            List<DescriptionHelper.ObjectType> l = new List<DescriptionHelper.ObjectType>();
            switch (type)
            {
                case TargetDummyInstanceEnum.PC_DET_EXT_TARGET:
                    {
                        l.Add(new DescriptionHelper.ObjectType(new PC_DET_EXT_TARGET(), -1, 25));
                        break;
                    }
                case TargetDummyInstanceEnum.PC_RAW_TARGET:
                    {
                        l.Add(new DescriptionHelper.ObjectType(new PC_RAW_TARGET(), -1, 25));
                        break;
                    }
                // PC_FFT2D_SC_PEAK has no type of its own and reuses a PC_FFT2D_PEAK instance. It
                // is still cached under its own name, apart from PC_FFT2D_PEAK.
                case TargetDummyInstanceEnum.PC_FFT2D_PEAK:
                case TargetDummyInstanceEnum.PC_FFT2D_SC_PEAK:
                    {
                        l.Add(new DescriptionHelper.ObjectType(new PC_FFT2D_PEAK(), -1, 25));
                        break;
                    }
                case TargetDummyInstanceEnum.PC_SPEZIAL_TARGET:
                    {
                        l.Add(new DescriptionHelper.ObjectType(new PC_SPEZIAL_TARGET(), -1, 25));
                        break;
                    }
                case TargetDummyInstanceEnum.PC_TR_OBJECT:
                    {
                        l.Add(new DescriptionHelper.ObjectType(new PC_TR_OBJECT(), -1, 25));
                        break;
                    }
                case TargetDummyInstanceEnum.PC_TR_TARGET:
                    {
                        l.Add(new DescriptionHelper.ObjectType(new PC_TR_TARGET(), -1, 25));
                        break;
                    }
                case TargetDummyInstanceEnum.PC_STG_TARGET:
                    {
                        PC_STG_TARGET s = new PC_STG_TARGET();

                        // The sensor property array is given a fixed length of 16 before the
                        // instance is stored, so anything reading this dummy sees a non-null array
                        // of that size.
                        s.as_tgtSensorProps = new PC_STG_TARGET_UMRR[16];

                        l.Add(new DescriptionHelper.ObjectType(s, -1, 25));
                        break;
                    }
                // Every DETECTION_OUTPUT_* case below follows the same pattern. It creates a
                // container, gives its array fields fixed lengths (16 sensors, 1 cell, 16 PTU
                // entries, 16 Doppler entries), and then adds the element entry before the
                // container entry.
                case TargetDummyInstanceEnum.DETECTION_OUTPUT_EXTTargets:
                    {
                        // A new container is created for each case, so the cached lists do not
                        // share a DETECTION_OUTPUT object.
                        DETECTION_OUTPUT dummy = new DETECTION_OUTPUT();
                        // These four arrays are assigned before the container goes into the list,
                        // so the stored dummy never has these fields unset.
                        dummy.s_stgGrid.as_stgSensor = new PC_STG_UMRR[16];
                        dummy.s_stgGrid.as_cells = new PC_STG_CELL[1];
                        dummy.as_labdata_ptu = new PC_LABDATA_PTU[16];
                        dummy.as_labdata_doppler = new PC_LABDATA_DOPPLERGENERATOR_T[16];

                        // The element entry is added first with the integers -1 and 600. The
                        // container follows with 5 and 25, which is the same pair that the plain
                        // DETECTION_OUTPUT case uses.
                        l.Add(new DescriptionHelper.ObjectType(new PC_DET_EXT_TARGET(), -1, 600));
                        l.Add(new DescriptionHelper.ObjectType(dummy, 5, 25));

                        break;
                    }
                case TargetDummyInstanceEnum.DETECTION_OUTPUT_RAWTargets:
                    {
                        DETECTION_OUTPUT dummy = new DETECTION_OUTPUT();
                        dummy.s_stgGrid.as_stgSensor = new PC_STG_UMRR[16];
                        dummy.s_stgGrid.as_cells = new PC_STG_CELL[1];
                        dummy.as_labdata_ptu = new PC_LABDATA_PTU[16];
                        dummy.as_labdata_doppler = new PC_LABDATA_DOPPLERGENERATOR_T[16];

                        l.Add(new DescriptionHelper.ObjectType(new PC_RAW_TARGET(), -1, 600));
                        l.Add(new DescriptionHelper.ObjectType(dummy, 5, 25));
                        break;
                    }
                // Same construction as the extended-target case. Only the element instance
                // differs.
                case TargetDummyInstanceEnum.DETECTION_OUTPUT_2DFFTPeaks:
                    {
                        DETECTION_OUTPUT dummy = new DETECTION_OUTPUT();
                        dummy.s_stgGrid.as_stgSensor = new PC_STG_UMRR[16];
                        dummy.s_stgGrid.as_cells = new PC_STG_CELL[1];
                        dummy.as_labdata_ptu = new PC_LABDATA_PTU[16];
                        dummy.as_labdata_doppler = new PC_LABDATA_DOPPLERGENERATOR_T[16];

                        l.Add(new DescriptionHelper.ObjectType(new PC_FFT2D_PEAK(), -1, 600));
                        l.Add(new DescriptionHelper.ObjectType(dummy, 5, 25));
                        break;
                    }
                // As with the single-element mapping, the SC peak list reuses PC_FFT2D_PEAK as its
                // element type.
                case TargetDummyInstanceEnum.DETECTION_OUTPUT_2DFFTSCPeaks:
                    {
                        DETECTION_OUTPUT dummy = new DETECTION_OUTPUT();
                        dummy.s_stgGrid.as_stgSensor = new PC_STG_UMRR[16];
                        dummy.s_stgGrid.as_cells = new PC_STG_CELL[1];
                        dummy.as_labdata_ptu = new PC_LABDATA_PTU[16];
                        dummy.as_labdata_doppler = new PC_LABDATA_DOPPLERGENERATOR_T[16];

                        l.Add(new DescriptionHelper.ObjectType(new PC_FFT2D_PEAK(), -1, 600));
                        l.Add(new DescriptionHelper.ObjectType(dummy, 5, 25));
                        break;
                    }
                case TargetDummyInstanceEnum.DETECTION_OUTPUT_SpcTargets:
                    {
                        DETECTION_OUTPUT dummy = new DETECTION_OUTPUT();
                        dummy.s_stgGrid.as_stgSensor = new PC_STG_UMRR[16];
                        dummy.s_stgGrid.as_cells = new PC_STG_CELL[1];
                        dummy.as_labdata_ptu = new PC_LABDATA_PTU[16];
                        dummy.as_labdata_doppler = new PC_LABDATA_DOPPLERGENERATOR_T[16];

                        l.Add(new DescriptionHelper.ObjectType(new PC_SPEZIAL_TARGET(), -1, 600));
                        l.Add(new DescriptionHelper.ObjectType(dummy, 5, 25));
                        break;
                    }
                case TargetDummyInstanceEnum.DETECTION_OUTPUT_TObjects:
                    {
                        DETECTION_OUTPUT dummy = new DETECTION_OUTPUT();
                        dummy.s_stgGrid.as_stgSensor = new PC_STG_UMRR[16];
                        dummy.s_stgGrid.as_cells = new PC_STG_CELL[1];
                        dummy.as_labdata_ptu = new PC_LABDATA_PTU[16];
                        dummy.as_labdata_doppler = new PC_LABDATA_DOPPLERGENERATOR_T[16];

                        l.Add(new DescriptionHelper.ObjectType(new PC_TR_OBJECT(), -1, 600));
                        l.Add(new DescriptionHelper.ObjectType(dummy, 5, 25));

                        break;
                    }
                case TargetDummyInstanceEnum.DETECTION_OUTPUT_TTargets:
                    {
                        DETECTION_OUTPUT dummy = new DETECTION_OUTPUT();
                        dummy.s_stgGrid.as_stgSensor = new PC_STG_UMRR[16];
                        dummy.s_stgGrid.as_cells = new PC_STG_CELL[1];
                        dummy.as_labdata_ptu = new PC_LABDATA_PTU[16];
                        dummy.as_labdata_doppler = new PC_LABDATA_DOPPLERGENERATOR_T[16];

                        l.Add(new DescriptionHelper.ObjectType(new PC_TR_TARGET(), -1, 600));
                        l.Add(new DescriptionHelper.ObjectType(dummy, 5, 25));

                        break;
                    }
                // The element here is PC_TR_TRACK_GEN_CYCLE_OUTPUT, which no single-element case
                // builds. This list is reachable from GetTargetEnumList, but GetTargetEnum has no
                // equivalent.
                case TargetDummyInstanceEnum.DETECTION_OUTPUT_TrackingGenCycle:
                    {
                        DETECTION_OUTPUT dummy = new DETECTION_OUTPUT();
                        dummy.s_stgGrid.as_stgSensor = new PC_STG_UMRR[16];
                        dummy.s_stgGrid.as_cells = new PC_STG_CELL[1];
                        dummy.as_labdata_ptu = new PC_LABDATA_PTU[16];
                        dummy.as_labdata_doppler = new PC_LABDATA_DOPPLERGENERATOR_T[16];

                        l.Add(new DescriptionHelper.ObjectType(new PC_TR_TRACK_GEN_CYCLE_OUTPUT(), -1, 600));
                        l.Add(new DescriptionHelper.ObjectType(dummy, 5, 25));

                        break;
                    }
                case TargetDummyInstanceEnum.DETECTION_OUTPUT_STG_Targets:
                    {
                        DETECTION_OUTPUT dummy = new DETECTION_OUTPUT();
                        dummy.s_stgGrid.as_stgSensor = new PC_STG_UMRR[16];
                        dummy.s_stgGrid.as_cells = new PC_STG_CELL[1];
                        dummy.as_labdata_ptu = new PC_LABDATA_PTU[16];
                        dummy.as_labdata_doppler = new PC_LABDATA_DOPPLERGENERATOR_T[16];


                        // The STG target element needs its own 16-entry sensor property array,
                        // which is set here, in addition to the container's arrays.
                        PC_STG_TARGET s = new PC_STG_TARGET();

                        s.as_tgtSensorProps = new PC_STG_TARGET_UMRR[16];

                        l.Add(new DescriptionHelper.ObjectType(s, -1, 600));
                        l.Add(new DescriptionHelper.ObjectType(dummy, 5, 25));
                        break;
                    }

                // The plain container case adds only the prepared DETECTION_OUTPUT, with no
                // element entry in front of it.
                case TargetDummyInstanceEnum.DETECTION_OUTPUT:
                    {
                        DETECTION_OUTPUT dummy = new DETECTION_OUTPUT();
                        dummy.s_stgGrid.as_stgSensor = new PC_STG_UMRR[16];
                        dummy.s_stgGrid.as_cells = new PC_STG_CELL[1];
                        dummy.as_labdata_ptu = new PC_LABDATA_PTU[16];
                        dummy.as_labdata_doppler = new PC_LABDATA_DOPPLERGENERATOR_T[16];
                        l.Add(new DescriptionHelper.ObjectType(dummy, 5, 25));
                        break;
                    }
                // This case and the ones after it add a single default-constructed instance with
                // -1 and 25 and do not prepare any arrays.
                case TargetDummyInstanceEnum.PLLOUTPUT:
                    {
                        PLL_OUTPUT dummy = new PLL_OUTPUT();
                        l.Add(new DescriptionHelper.ObjectType(dummy, -1, 25));
                        break;
                    }
                case TargetDummyInstanceEnum.TrackingOUTPUT:
                    {
                        TRACKING_OUTPUT dummy = new TRACKING_OUTPUT();
                        l.Add(new DescriptionHelper.ObjectType(dummy, -1, 25));
                        break;
                    }
                case TargetDummyInstanceEnum.DetectionOutputFor2DFFT:
                    {
                        DETECTION_OUTPUT_2DFFT dummy = new DETECTION_OUTPUT_2DFFT();
                        l.Add(new DescriptionHelper.ObjectType(dummy, -1, 25));
                        break;
                    }
                case TargetDummyInstanceEnum.CycleInfo:
                    {
                        l.Add(new DescriptionHelper.ObjectType(new OUTPUT_CYLCE_INFO(), -1, 25));
                        break;
                    }
                case TargetDummyInstanceEnum.SensorInfo:
                    {
                        l.Add(new DescriptionHelper.ObjectType(new OUTPUT_SENSOR_INFO(), -1, 25));
                        break;
                    }
                case TargetDummyInstanceEnum.ChipInfo:
                    {
                        l.Add(new DescriptionHelper.ObjectType(new OUTPUT_CHIP_INFO(), -1, 25));
                        break;
                    }
                case TargetDummyInstanceEnum.ChipInfoSeq:
                    {
                        l.Add(new DescriptionHelper.ObjectType(new OUTPUT_CHIP_INFO_SEQ(), -1, 25));
                        break;
                    }
                case TargetDummyInstanceEnum.PLLMeasurement:
                    {
                        l.Add(new DescriptionHelper.ObjectType(new PC_PLL_MEASUREMENT_DATA(), -1, 25));
                        break;
                    }
                case TargetDummyInstanceEnum.VehicleData:
                    {
                        l.Add(new DescriptionHelper.ObjectType(new PC_VEHICLE_DATA(), -1, 25));
                        break;
                    }
                case TargetDummyInstanceEnum.VehicleDataModelData:
                    {
                        l.Add(new DescriptionHelper.ObjectType(new PC_VEHICLE_MODEL_DATA(), -1, 25));
                        break;
                    }
                case TargetDummyInstanceEnum.VehicleDataParameter:
                    {
                        l.Add(new DescriptionHelper.ObjectType(new PC_VEHICLE_DATA_PARAMETER(), -1, 25));
                        break;
                    }
                // This key is shared with the PC_STG_CELL type name. The entry holds one
                // standalone cell, not the one-element cells array used inside the containers.
                case TargetDummyInstanceEnum.PC_STG_CELL:
                    {
                        l.Add(new DescriptionHelper.ObjectType(new PC_STG_CELL(), -1, 25));
                        break;
                    }
            }


            // Add cannot hit an existing key here because of the ContainsKey check at the top. Two
            // calls interleaving between that check and this line would make Add throw
            // ArgumentException.
            this.ObjectTypeList.Add(type.ToString(), l);

            // Returns the list through the dictionary, which is the same object as the local list
            // that was just stored.
            return this.ObjectTypeList[type.ToString()];
        }

        /// <summary>
        /// Maps a target list type to its single-element dummy list. TrackingGenCycle and any other
        /// unlisted value fall to default and return null, not an empty list, so callers must check
        /// for null.
        /// </summary>
        public List<DescriptionHelper.ObjectType> GetTargetEnum(UMRROutputTargetListTypes type)
        {
            switch (type)
            {
                case UMRROutputTargetListTypes.DET_ExtTargets:
                    {
                        return GetDummyTarget(TargetDummyInstanceEnum.PC_DET_EXT_TARGET);
                    }
                case UMRROutputTargetListTypes.DET_RawTargets:
                    {
                        return GetDummyTarget(TargetDummyInstanceEnum.PC_RAW_TARGET);
                    }
                case UMRROutputTargetListTypes.DET_2DFFTPeaks:
                    {
                        return GetDummyTarget(TargetDummyInstanceEnum.PC_FFT2D_PEAK);
                    }
                case UMRROutputTargetListTypes.DET_2DFFTSCPeaks:
                    {
                        return GetDummyTarget(TargetDummyInstanceEnum.PC_FFT2D_SC_PEAK);
                    }
                case UMRROutputTargetListTypes.DET_SpcTargets:
                    {
                        return GetDummyTarget(TargetDummyInstanceEnum.PC_SPEZIAL_TARGET);
                    }
                case UMRROutputTargetListTypes.STG_Targets:
                    {
                        return GetDummyTarget(TargetDummyInstanceEnum.PC_STG_TARGET);
                    }
                case UMRROutputTargetListTypes.TR_TObjects:
                    {
                        return GetDummyTarget(TargetDummyInstanceEnum.PC_TR_OBJECT);
                    }
                case UMRROutputTargetListTypes.TR_TTargets:
                    {
                        return GetDummyTarget(TargetDummyInstanceEnum.PC_TR_TARGET);
                    }
                // Returns null for unmapped values. GetDummyTarget would instead return an empty
                // list for a type it has no case for.
                default: return null;
            }
        }

        /// <summary>
        /// Maps a target list type to the two-entry list that pairs the element type with its
        /// DETECTION_OUTPUT container. Unlike GetTargetEnum, this mapping covers TrackingGenCycle.
        /// </summary>
        public List<DescriptionHelper.ObjectType> GetTargetEnumList(UMRROutputTargetListTypes type)
        {
            switch (type)
            {
                case UMRROutputTargetListTypes.DET_ExtTargets:
                    {
                        return GetDummyTarget(TargetDummyInstanceEnum.DETECTION_OUTPUT_EXTTargets);
                    }
                case UMRROutputTargetListTypes.DET_RawTargets:
                    {
                        return GetDummyTarget(TargetDummyInstanceEnum.DETECTION_OUTPUT_RAWTargets);
                    }
                case UMRROutputTargetListTypes.DET_2DFFTPeaks:
                    {
                        return GetDummyTarget(TargetDummyInstanceEnum.DETECTION_OUTPUT_2DFFTPeaks);
                    }
                case UMRROutputTargetListTypes.DET_2DFFTSCPeaks:
                    {
                        return GetDummyTarget(TargetDummyInstanceEnum.DETECTION_OUTPUT_2DFFTSCPeaks);
                    }
                case UMRROutputTargetListTypes.DET_SpcTargets:
                    {
                        return GetDummyTarget(TargetDummyInstanceEnum.DETECTION_OUTPUT_SpcTargets);
                    }
                case UMRROutputTargetListTypes.STG_Targets:
                    {
                        return GetDummyTarget(TargetDummyInstanceEnum.DETECTION_OUTPUT_STG_Targets);
                    }
                case UMRROutputTargetListTypes.TR_TObjects:
                    {
                        return GetDummyTarget(TargetDummyInstanceEnum.DETECTION_OUTPUT_TObjects);
                    }
                case UMRROutputTargetListTypes.TR_TTargets:
                    {
                        return GetDummyTarget(TargetDummyInstanceEnum.DETECTION_OUTPUT_TTargets);
                    }
                // TrackingGenCycle has no counterpart in GetTargetEnum, so only this method gives
                // a list for it.
                case UMRROutputTargetListTypes.TrackingGenCycle:
                    {
                        return GetDummyTarget(TargetDummyInstanceEnum.DETECTION_OUTPUT_TrackingGenCycle);
                    }
                // Any value not listed above returns null, the same as in GetTargetEnum.
                default: return null;
            }
        }
    }
}

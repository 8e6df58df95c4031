/*
 * Decides which debug single-line layers are drawn, using two levels of on/off flags: one per
 * source value and one per category. A static template, built once, groups sources into named
 * categories. It sends every enum value not listed in another category to the -1 "Unknown Layer"
 * category. The ShowDebugLineLayer overloads look up a source or category id in that template, add
 * a true flag for any id they have not seen, and combine the flags. The two flag maps and a
 * class-by-track-state option are saved and restored through ISerializable.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.Collections;
using System.ComponentModel;

using SmartFrame.Basic;




using SmartFrame.Modules.DataPro.UMRR;


namespace SmartFrame.App.Settings.Module.View
{
	[Serializable()]
    [TypeConverter(typeof(TrackingDataDrawingSettingsConverter))]
    public class TrackingDataDrawingSettings : ISerializable
	{
        public TrackingDataDrawingSettings()
        {
        }

        /// <summary>
        /// Reads the option, then the per-source map, and reads the category map only when more
        /// than two members were written; data with two members keeps an empty category map. Any
        /// exception is swallowed, leaving the remaining values at their defaults.
        /// </summary>
        public TrackingDataDrawingSettings(SerializationInfo info, StreamingContext context)
        {
            try
            {
                // The option is stored under the key "ShowBusyTracks", the same key GetObjectData
                // writes, so the two sides must stay in step.
                TObjectsUseTrackStateForClass = info.GetBoolean("ShowBusyTracks");
                showDebugLineLayers = (Dictionary<int, bool>)info.GetValue("ShowDebugLineLayers", showDebugLineLayers.GetType());
                if (info.MemberCount > 2)
                    showDebugLineLayersCategory = (Dictionary<int, bool>)info.GetValue("ShowDebugLineLayersCategory", showDebugLineLayersCategory.GetType());
            }
            catch { };
        }
        /// <summary>
        /// Maps a category id to its display name and its list of sources; id -1 holds the sources
        /// that no other list names.
        /// </summary>
        private static Dictionary<int, Tuple<string, List<SINGLELINE_SOURCES>>> TrackingDataMenuTemplate;
        [LocalizableDescription("In case of object-class specific drawing: choose whether the class or the track state of TObjects should be used for class", typeof(AutomotiveSettings))]
        [LocalizableDisplayName("TObjects: UseTrackStateForClass", typeof(AutomotiveSettings))]
        public bool TObjectsUseTrackStateForClass { get; set; } = true;
        /// <summary>
        /// Per-source visibility keyed by the source's int value; a missing key counts as shown and
        /// is added on its first lookup.
        /// </summary>
        private Dictionary<int, bool> showDebugLineLayers = new Dictionary<int, bool>();

        /// <summary>
        /// Per-category visibility keyed by template id, with the same default of true for missing
        /// keys.
        /// </summary>
        private Dictionary<int, bool> showDebugLineLayersCategory = new Dictionary<int, bool>();

        /// <summary>
        /// Returns a new list on every call, so callers can change it without touching the
        /// template.
        /// </summary>
        public static IList<int> Categories
        {
            get
            {
                return new List<int>(TrackingDataMenuTemplate.Keys);
            }
        }

        /// <summary>
        /// An id that is not in the template, such as 42, returns the source list of the -1 unknown
        /// category.
        /// </summary>
        public static IList<SINGLELINE_SOURCES> getCategoryItems(int id)
        {
            if (!TrackingDataMenuTemplate.ContainsKey(id))
                return TrackingDataMenuTemplate[-1].Item2;
            return TrackingDataMenuTemplate[id].Item2;
        }
        /// <summary>
        /// Like getCategoryItems, an id missing from the template falls back to the -1 entry, whose
        /// name is "Unknown Layer".
        /// </summary>
        public static string getCategoryName(int id)
        {
            if (!TrackingDataMenuTemplate.ContainsKey(id))
                return TrackingDataMenuTemplate[-1].Item1;
            return TrackingDataMenuTemplate[id].Item1;
        }

        [Browsable(false)]
        public Dictionary<int, bool> ShowDebugLineLayers { get { return showDebugLineLayers; } set { showDebugLineLayers = value; } }
        [Browsable(false)]
        public Dictionary<int, bool> ShowDebugLineLayersCategory { get { return showDebugLineLayersCategory; } set { showDebugLineLayersCategory = value; } }

        /// <summary>
        /// Source values and category ids share the int range. A value defined in the enum is
        /// always treated as a source, and only other values are read as category ids. A value that
        /// is neither falls back to -1. Reading also adds a true entry for each new id, so the
        /// category map grows through plain queries, and GetObjectData writes those entries.
        /// </summary>
        public bool ShowDebugLineLayer(int srcId)
        {
            if(Enum.IsDefined(typeof(SINGLELINE_SOURCES), srcId))
                return ShowDebugLineLayer((SINGLELINE_SOURCES)srcId);

            if (!TrackingDataMenuTemplate.ContainsKey(srcId))
                srcId = -1; // unknown

            if (!ShowDebugLineLayersCategory.ContainsKey(srcId))
                ShowDebugLineLayersCategory[srcId] = true;

            return ShowDebugLineLayersCategory[srcId];
        }
        /// <summary>
        /// A source is shown only when its own flag and the flag of the first category that lists
        /// it are both true; a source flag of true with a category flag of false gives false.
        /// </summary>
        public bool ShowDebugLineLayer(SINGLELINE_SOURCES source)
        {
            if (!ShowDebugLineLayers.ContainsKey((int)source))
                ShowDebugLineLayers[(int)source] = true;

            bool layer = ShowDebugLineLayers[(int)source];

            // Each category checked before the match gets a default true flag, so a single call
            // can add several entries to the category map.
            foreach (int key in TrackingDataMenuTemplate.Keys.ToList())
            {
                if (!ShowDebugLineLayersCategory.ContainsKey(key))
                    ShowDebugLineLayersCategory[key] = true;
                    
                if(TrackingDataMenuTemplate[key].Item2.Contains(source))
                return layer & ShowDebugLineLayersCategory[key];
            }

            // The -1 list takes every defined enum value that no other list names, so only values
            // found in no list reach this point, such as an undefined int cast to the enum.
            // Unknown then returns false, and any other value is passed as -1 to the int overload.
            if (SINGLELINE_SOURCES.Unknown == source)
                return false;
            return ShowDebugLineLayer(-1); // unknown layers
        }

        /// <summary>
        /// Runs once before the type is first used, so the template is ready for the static members
        /// and for every instance.
        /// </summary>
        static TrackingDataDrawingSettings()
        {
            // Created first so the -1 entry can hold it. It is filled after the dictionary is
            // built, and the entry sees the additions because it keeps this same list.
            List<SINGLELINE_SOURCES> unknownLayers = new List<SINGLELINE_SOURCES>();
            // Some entries are given as casts from int instead of named members; they count as
            // listed and stay out of the unknown list. The 555 entry has an empty list, so no
            // source maps to it through the enum overload.
            TrackingDataMenuTemplate = new Dictionary<int, Tuple<string, List<SINGLELINE_SOURCES>>>{
                { 0, new Tuple<string, List<SINGLELINE_SOURCES>>("Association", new List<SINGLELINE_SOURCES>{
                    SINGLELINE_SOURCES.SINGLELINE_SRC_ASSO_ASSIGNMENT,
                    SINGLELINE_SOURCES.SINGLELINE_SRC_ASSO_BEST_POSITION,
                    SINGLELINE_SOURCES.SINGLELINE_SRC_ASSO_BEST_POSITION_ASSIGNED,
                    SINGLELINE_SOURCES.SINGLELINE_SRC_RAIL_ASSO_INDUSTRIAL_PLANT_TRACK_PATH,
                    SINGLELINE_SOURCES.SINGLELINE_SRC_RAIL_ASSO_INDUSTRIAL_PLANT_TRACK_BBOX,
                    SINGLELINE_SOURCES.SINGLELINE_SRC_ASSO_POSITION_BB_LINE
                    }) },
                { 1, new Tuple<string, List<SINGLELINE_SOURCES>>("Classification", new List<SINGLELINE_SOURCES>{
                    SINGLELINE_SOURCES.SINGLELINE_SRC_NEW_CLASSIFICATION_PATCHES,
                    SINGLELINE_SOURCES.SINGLELINE_SRC_FPM_OBJ_CEN_LOW_VEL
                    }) },
                { 2, new Tuple<string, List<SINGLELINE_SOURCES>>("Cluster", new List<SINGLELINE_SOURCES>{
                    SINGLELINE_SOURCES.CLUSTER,
                    SINGLELINE_SOURCES.SINGLELINE_SRC_OBSTACLE_CLUSTER,
                    (SINGLELINE_SOURCES)20,
                    SINGLELINE_SOURCES.SINGLELINE_SRC_CLUSTER_COMPENSATION_ABOVE,
                    SINGLELINE_SOURCES.SINGLELINE_SRC_CLUSTER_COMPENSATION_BELOW,
                    SINGLELINE_SOURCES.SINGLELINE_SRC_CLUSTER_COMPENSATION_LEFT,
                    SINGLELINE_SOURCES.SINGLELINE_SRC_CLUSTER_COMPENSATION_RIGHT,
                    (SINGLELINE_SOURCES)16,
                    (SINGLELINE_SOURCES)17,
                    SINGLELINE_SOURCES.SINGLELINE_SRC_PLANNED_OBJECTIVE_CLUSTER_BOUNDING_BOX,
                    SINGLELINE_SOURCES.SINGLELINE_SRC_OBJECTIVE_CLUSTER_BOUNDING_BOX
                    }) },
                { 3, new Tuple<string, List<SINGLELINE_SOURCES>>("Environmental Model", new List<SINGLELINE_SOURCES>{
                    SINGLELINE_SOURCES.SINGLELINE_SRC_STORE_CEN_PDF_MAX_RANGE,
                    SINGLELINE_SOURCES.SINGLELINE_SRC_CEN_TRACK_PROBING_PATH,
                    SINGLELINE_SOURCES.SINGLELINE_SRC_FPM_UPDATE_TRACK_FREE_SPACE,
                    SINGLELINE_SOURCES.SINGLELINE_SRC_FPM_UPDATE_FREESPACE_OBJ_POLYLINE,
                    SINGLELINE_SOURCES.SINGLELINE_SRC_FPM_UPDATE_FREESPACE_GROUND_TRU_POLYLINE,
                    SINGLELINE_SOURCES.SINGLELINE_SRC_TOBJ_UPDATE_NEW_CYCLE_RAY,
                    SINGLELINE_SOURCES.SINGLELINE_SRC_OBJ_POS_HORIZON_GRID,
                    SINGLELINE_SOURCES.SINGLELINE_SRC_RAY_MEASUREMENT_ANCHOR,
                    SINGLELINE_SOURCES.SINGLELINE_SRC_SURFACE_EM_DEBUG_RAYS
                    }) },
                { 4, new Tuple<string, List<SINGLELINE_SOURCES>>("Special Functions", new List<SINGLELINE_SOURCES>{
                    SINGLELINE_SOURCES.SINGLELINE_SRC_ASMAVW_MEASUREMENT,
                    SINGLELINE_SOURCES.SINGLELINE_SRC_ASMAVW_TRACKS,
                    SINGLELINE_SOURCES.SINGLELINE_SRC_ASMAVW_SEARCH,
                    SINGLELINE_SOURCES.SINGLELINE_SRC_ASMAVW_MISC,
                    SINGLELINE_SOURCES.SINGLELINE_SRC_ASMAVW_CURVE,
                    SINGLELINE_SOURCES.SINGLELINE_SRC_EXTENDED_OBJECT,
                    SINGLELINE_SOURCES.SINGLELINE_SRC_OPEN_START_CALE,
                    SINGLELINE_SOURCES.SINGLELINE_SRC_LL_INITAL_TRACK_SHAPE_EMPTY_BINS,
                    SINGLELINE_SOURCES.SINGLELINE_SRC_OPEN_START,
                    SINGLELINE_SOURCES.SINGLELINE_SRC_OBJ_POS_HORIZON_DETECTION_ANGLES,
                    SINGLELINE_SOURCES.SINGLELINE_SRC_OBJECTIVE_TRACKER_STONE_SOUP_SPLIT,
                    SINGLELINE_SOURCES.SINGLELINE_SRC_OBJECTIVE_TRACKER_REVERSE_MOTION,
                    SINGLELINE_SOURCES.SINGLELINE_SRC_OBJECTIVE_TRACKER_ROAD_COLLINEARITY
                }) },
                { 5, new Tuple<string, List<SINGLELINE_SOURCES>>("Splines", new List<SINGLELINE_SOURCES>{
                    SINGLELINE_SOURCES.SINGLELINE_SRC_GENERIC_DEBUG_SPLINE,
                    SINGLELINE_SOURCES.SINGLELINE_SRC_TUNNEL_SPLINE_DEBUG,
                    SINGLELINE_SOURCES.SINGLELINE_SRC_ROAD_CONSTRUCTION_MEMBER_SPLINES,
                    SINGLELINE_SOURCES.SINGLELINE_SRC_ROAD_CONSTRUCTION_SPLINE,
                    SINGLELINE_SOURCES.GUARDRAIL,
                    SINGLELINE_SOURCES.SINGLELINE_SRC_CROSSING_VEHICLE
                    }) },
                { 6, new Tuple<string, List<SINGLELINE_SOURCES>>("System Info", new List<SINGLELINE_SOURCES>{
                    SINGLELINE_SOURCES.SINGLELINE_SRC_PRECICTED_OBJECT,
                    SINGLELINE_SOURCES.SINGLELINE_SRC_CENTER_SURFACE_UPDATE_OBSTACLE
                    }) },
                { 7, new Tuple<string, List<SINGLELINE_SOURCES>>("Track", new List<SINGLELINE_SOURCES>{
                    SINGLELINE_SOURCES.SINGLELINE_SRC_TRACK_TO_OBJECT_SHOW_TRACK_STATE_COLOR,
                    SINGLELINE_SOURCES.SINGLELINE_SRC_UPDATE_ASS_TRACK_ASM_ASSIGNED_OBJECT,
                    SINGLELINE_SOURCES.SINGLELINE_SRC_HYPOTHESIS_INIT_SCALE,
                    SINGLELINE_SOURCES.SINGLELINE_SRC_INITIATOR_BBOX,
                    SINGLELINE_SOURCES.SINGLELINE_SRC_INIT_ANGULAR_AREA,
                    SINGLELINE_SOURCES.SINGLELINE_SRC_LL_INITIAL_TRACK_DIRECTIONAL_SHAPE,
                    SINGLELINE_SOURCES.SINGLELINE_SRC_LL_DESIRABLE_TRACK_RELATIONS,
                    SINGLELINE_SOURCES.SINGLELINE_SRC_RAIL_INITIATOR_INDUSTRIAL_PLANT,
                    SINGLELINE_SOURCES.SINGLELINE_SRC_INITIATOR_INTERIM_RANGE_GATE,
                    SINGLELINE_SOURCES.SINGLELINE_SRC_INITIATOR_REMOVED_EMPTY_BBOX,
                    SINGLELINE_SOURCES.SINGLELINE_SRC_PRED_COVARIANCE,
                    SINGLELINE_SOURCES.SINGLELINE_SRC_LIGHT_TRACK_RECT_SENSOR,
                    SINGLELINE_SOURCES.SINGLELINE_SRC_VIDEO_CLASS_SHAPE_ASSUMPTION,
                    SINGLELINE_SOURCES.SINGLELINE_SRC_DIRECT_OBJ_SENSOR_RECTANGLE,
                    SINGLELINE_SOURCES.SINGLELINE_SRC_DIRECT_OBJ_CIRCLES,
                    SINGLELINE_SOURCES.SINGLELINE_SRC_GENERAL_OBJECT_RECTANGLES,
                    SINGLELINE_SOURCES.SINGLELINE_SRC_COV_OBJ,
                    SINGLELINE_SOURCES.SINGLELINE_SRC_COV_OBJ_POS,
                    SINGLELINE_SOURCES.SINGLELINE_SRC_POS_HORIZON_BEST_POS_COVARIANCE,
                    SINGLELINE_SOURCES.SINGLELINE_SRC_POS_HORIZON_COVARIANCE,
                    (SINGLELINE_SOURCES)57
                    }) },
                { 8, new Tuple<string, List<SINGLELINE_SOURCES>>("Track Relation", new List<SINGLELINE_SOURCES>{
                    SINGLELINE_SOURCES.SINGLELINE_SRC_LL_LINE_UPDATE_LINK_TO_FITS,
                    SINGLELINE_SOURCES.SINGLELINE_SRC_LL_DESIRABLE_TRACK_FIT,
                    SINGLELINE_SOURCES.SINGLELINE_SRC_LL_FIT_ANGLE_SHAPE,
                    SINGLELINE_SOURCES.SINGLELINE_SRC_LL_FIT_SLOPE,
                    SINGLELINE_SOURCES.SINGLELINE_SRC_LL_MEASUREMENT_LINE_LL_TRACK_RELATION
                    }) },
                { 9, new Tuple<string, List<SINGLELINE_SOURCES>>("Update", new List<SINGLELINE_SOURCES>{
                    SINGLELINE_SOURCES.SINGLELINE_SRC_STORE_CEN_PDF_UPDATE,
                    SINGLELINE_SOURCES.SINGLELINE_SRC_LL_CSAMPLES_UPDATE,
                    SINGLELINE_SOURCES.SINGLELINE_SRC_LL_DESIRABLE_TRACK_FIT_EVALUATION
                }) },
                { 10, new Tuple<string, List<SINGLELINE_SOURCES>>("Behavior", new List<SINGLELINE_SOURCES>{
                    SINGLELINE_SOURCES.SINGLELINE_SRC_NON_LINEAR_OBJECTIVE_VEL_REDUCTION
                    }) },
                { 555, new Tuple<string, List<SINGLELINE_SOURCES>>("Driveway", new List<SINGLELINE_SOURCES>{

                    }) },
                { -1, new Tuple<string, List<SINGLELINE_SOURCES>>("Unknown Layer", unknownLayers) },
            };

            // For each defined enum value, searches every list, including the growing -1 list; the
            // inner loop stops at the first list that contains the value, and values found in no
            // list are appended to the unknown list.
            foreach (SINGLELINE_SOURCES source in (SINGLELINE_SOURCES[])Enum.GetValues(typeof(SINGLELINE_SOURCES)))
            {
                bool found = false;
                foreach (Tuple<string, List<SINGLELINE_SOURCES>> entry in TrackingDataMenuTemplate.Values)
                {
                    if (entry.Item2.Contains(source))
                    {
                        found = true;
                        break;
                    }
                }

                if (!found)
                    unknownLayers.Add(source);
            }
        }

        #region ISerializable Members
        /// <summary>
        /// Writes three members. The deserialization constructor relies on that count to decide
        /// whether the category map is present.
        /// </summary>
        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("ShowBusyTracks", TObjectsUseTrackStateForClass);
            info.AddValue("ShowDebugLineLayers", showDebugLineLayers);
            info.AddValue("ShowDebugLineLayersCategory", showDebugLineLayersCategory);
        }
        #endregion     
    }
}

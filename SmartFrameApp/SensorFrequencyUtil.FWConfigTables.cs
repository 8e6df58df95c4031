/*
 * Builds nine static lookup tables of predefined firmware configurations, one per sensor family,
 * inside the static constructor of the nested FWConfigPredefs class. Each table is a
 * Dictionary<int, FWConfigPredefs>, and each entry bundles an ID, an application, a region, a
 * DBMList, an ordered FBList and an ordered array of beam types. A single local dictionary is
 * filled with Add calls and assigned to one static member, then replaced by a new dictionary
 * before the next table starts, so no two tables share an instance. The runtime runs the static
 * constructor once, before the type is first used, so all nine tables are in place before any code
 * outside this constructor can reach them.
 */
using System.Collections.Generic;

namespace SmartFrame
{
    public static partial class SensorFrequencyUtil
    {
        private partial class FWConfigPredefs
        {
            /// <summary>
            /// Runs once, before the first use of FWConfigPredefs, and all work below happens
            /// inside it. Each table is filled with Dictionary.Add, which throws ArgumentException
            /// when a key is added twice to the same dictionary. An exception escaping a static
            /// constructor surfaces as TypeInitializationException, and the type then stays
            /// unusable, so every later access fails as well. Keys must therefore be unique between
            /// each new Dictionary and the assignment that publishes it. The same key may appear in
            /// several tables, and many do, because uniqueness is checked per dictionary instance.
            /// </summary>
            static FWConfigPredefs()
            {
                // One local variable carries all nine tables in turn: it is filled, handed to a
                // static member, then pointed at a fresh Dictionary. Its element type is this same
                // class, so each entry is built with a parameterless construction followed by an
                // object initializer that sets ID, App, Region, DBMList, FBList and Beams. While
                // the constructor runs, the tables assigned further down are still unassigned,
                // because the assignments happen one by one in file order.
                Dictionary<int, FWConfigPredefs> configs = new Dictionary<int, FWConfigPredefs>();

                // Key 0 is the only entry in this 24 GHz table whose Region is Unknown, and the
                // only one with eight FB values, 0 to 7, listed as 0, 2, 1, 3, 4, 5, 6, 7. It
                // carries eight beams, the WF1, WF2, WF2ES and WF2EN variants of antenna types 44
                // and 45. It does not list FB 8, which only the WF1E entries use. FBList and Beams
                // both have eight items here, but many later entries have arrays of unequal
                // length, so the two arrays cannot be paired by index in general.
                configs.Add(0, new FWConfigPredefs
                {
                    ID = 0,
                    App = TMApplication.IS,
                    Region = ConfigRegion.Unknown,
                    DBMList = new int[] { 20, 13 },
                    FBList = new int[] { 0, 2, 1, 3, 4, 5, 6, 7 },
                    Beams = new SensorBeamTypes[] {
                        SensorBeamTypes.AntennaType44_HighPower_WF1,
                        SensorBeamTypes.AntennaType45_HighPower_WF1,
                        SensorBeamTypes.AntennaType44_HighPower_WF2,
                        SensorBeamTypes.AntennaType45_HighPower_WF2,
                        SensorBeamTypes.AntennaType44_HighPower_WF2ES,
                        SensorBeamTypes.AntennaType44_HighPower_WF2EN,
                        SensorBeamTypes.AntennaType45_HighPower_WF2ES,
                        SensorBeamTypes.AntennaType45_HighPower_WF2EN,}
                });

                // Keys 1 and 2 share App, Region, DBMList and beams, and both list the FB set {0,
                // 1, 2, 3}. They differ only in FBList order: 0, 2, 1, 3 here and 2, 1, 0, 3 in
                // key 2. The arrays are stored exactly as written, so the order is part of each
                // entry's data. Re-sorting either list would leave the two entries identical apart
                // from ID.
                configs.Add(1, new FWConfigPredefs
                {
                    ID = 1,
                    App = TMApplication.IS,
                    Region = ConfigRegion.EU,
                    DBMList = new int[] { 20, 13 },
                    FBList = new int[] { 0, 2, 1, 3 },
                    Beams = new SensorBeamTypes[] {
                        SensorBeamTypes.AntennaType44_HighPower_WF1,
                        SensorBeamTypes.AntennaType45_HighPower_WF1,
                        SensorBeamTypes.AntennaType44_HighPower_WF2,
                        SensorBeamTypes.AntennaType45_HighPower_WF2}
                });

                // The FB order 2, 1, 0, 3 of key 2 recurs in the IS China entry 5, the HW entries
                // 9 and 11, the Enf entries 14, 15 and 18, and the RedLightEnf entries 23 and 25.
                // In all of these the region is EU or China and the beams are the four WF1/WF2
                // variants. Key 1 is the only EU entry in the 1 to 45 range that uses 0, 2, 1, 3
                // instead.
                configs.Add(2, new FWConfigPredefs
                {
                    ID = 2,
                    App = TMApplication.IS,
                    Region = ConfigRegion.EU,
                    DBMList = new int[] { 20, 13 },
                    FBList = new int[] {  2, 1, 0, 3 },
                    Beams = new SensorBeamTypes[] {
                        SensorBeamTypes.AntennaType44_HighPower_WF1,
                        SensorBeamTypes.AntennaType45_HighPower_WF1,
                        SensorBeamTypes.AntennaType44_HighPower_WF2,
                        SensorBeamTypes.AntennaType45_HighPower_WF2}
                });

                // Key 3 lists FB in descending order, 3, 2, 1, 0. Every US or Canada entry between
                // 1 and 45 whose DBMList is 20 then 13 uses exactly this FBList: 3, 7, 10, 13, 16,
                // 21, 24 and 27. A change to one of them therefore breaks a pattern the other
                // seven still follow.
                configs.Add(3, new FWConfigPredefs
                {
                    ID = 3,
                    App = TMApplication.IS,
                    Region = ConfigRegion.US,
                    DBMList = new int[] { 20, 13 },
                    FBList = new int[] {  3, 2, 1, 0 },
                    Beams = new SensorBeamTypes[] {
                        SensorBeamTypes.AntennaType44_HighPower_WF1,
                        SensorBeamTypes.AntennaType45_HighPower_WF1,
                        SensorBeamTypes.AntennaType44_HighPower_WF2,
                        SensorBeamTypes.AntennaType45_HighPower_WF2}
                });

                // Key 4 is key 3 with both lists reordered: DBMList 13 then 20 and FBList 2, 1, 3,
                // 0. Keys 8, 17 and 22, the other US and Canada WF1/WF2 entries that lead with 13,
                // use the same pair of lists. The exceptions are keys 43 and 44, which also lead
                // with 13 but use FB order 0, 2, 1, 3.
                configs.Add(4, new FWConfigPredefs
                {
                    ID = 4,
                    App = TMApplication.IS,
                    Region = ConfigRegion.US,
                    DBMList = new int[] { 13, 20 },
                    FBList = new int[] {  2, 1, 3, 0 },
                    Beams = new SensorBeamTypes[] {
                        SensorBeamTypes.AntennaType44_HighPower_WF1,
                        SensorBeamTypes.AntennaType45_HighPower_WF1,
                        SensorBeamTypes.AntennaType44_HighPower_WF2,
                        SensorBeamTypes.AntennaType45_HighPower_WF2}
                });

                // Every China entry in this table lists DBMList 13 alone: 5, 11, 18, 25, 30, 38,
                // 42 and 45, and their copies 105 to 145. Key 5 pairs that list with the four
                // WF1/WF2 beams and FB order 2, 1, 0, 3. The China entries never carry a second
                // DBMList value, unlike the EU and Turkey entries.
                configs.Add(5, new FWConfigPredefs
                {
                    ID = 5,
                    App = TMApplication.IS,
                    Region = ConfigRegion.China,
                    DBMList = new int[] { 13 },
                    FBList = new int[] {  2, 1, 0, 3 },
                    Beams = new SensorBeamTypes[] {
                        SensorBeamTypes.AntennaType44_HighPower_WF1,
                        SensorBeamTypes.AntennaType45_HighPower_WF1,
                        SensorBeamTypes.AntennaType44_HighPower_WF2,
                        SensorBeamTypes.AntennaType45_HighPower_WF2}
                });

                // Key 6, the first Turkey entry, narrows FBList to the single value 2 but still
                // lists two beams, the WF2 variants of antenna types 44 and 45. FBList.Length is 1
                // here while Beams.Length is 2. The Turkey entries 6, 12, 19, 20 and 26 share this
                // FB and beam pair. Turkey key 31 uses FB 5 with the WF2ES pair instead.
                configs.Add(6, new FWConfigPredefs
                {
                    ID = 6,
                    App = TMApplication.IS,
                    Region = ConfigRegion.Turkey,
                    DBMList = new int[] { 20, 13 },
                    FBList = new int[] {  2 },
                    Beams = new SensorBeamTypes[] {
                        SensorBeamTypes.AntennaType44_HighPower_WF2,
                        SensorBeamTypes.AntennaType45_HighPower_WF2}
                });

                // Key 7 equals key 3 in every field except ID and Region, Canada instead of US.
                // The same US/Canada twinning runs through the table: 8 matches 4, 13 matches 10,
                // 21 matches 16, 22 matches 17, 27 matches 24, 32 matches 29, 37 matches 36, 41
                // matches 40 and 44 matches 43. Each twin is written out separately, so a change
                // to one side does not carry over to the other.
                configs.Add(7, new FWConfigPredefs
                {
                    ID = 7,
                    App = TMApplication.IS,
                    Region = ConfigRegion.Canada,
                    DBMList = new int[] { 20, 13 },
                    FBList = new int[] {  3, 2, 1, 0 },
                    Beams = new SensorBeamTypes[] {
                        SensorBeamTypes.AntennaType44_HighPower_WF1,
                        SensorBeamTypes.AntennaType45_HighPower_WF1,
                        SensorBeamTypes.AntennaType44_HighPower_WF2,
                        SensorBeamTypes.AntennaType45_HighPower_WF2}
                });

                // Key 8 holds the same lists as key 4. Dictionary.Add rejects only a repeated key,
                // never a repeated value, so entries with identical content may coexist as long as
                // their keys differ. Telling such entries apart rests entirely on the key, the ID
                // and the Region.
                configs.Add(8, new FWConfigPredefs
                {
                    ID = 8,
                    App = TMApplication.IS,
                    Region = ConfigRegion.Canada,
                    DBMList = new int[] { 13, 20 },
                    FBList = new int[] {  2, 1, 3, 0 },
                    Beams = new SensorBeamTypes[] {
                        SensorBeamTypes.AntennaType44_HighPower_WF1,
                        SensorBeamTypes.AntennaType45_HighPower_WF1,
                        SensorBeamTypes.AntennaType44_HighPower_WF2,
                        SensorBeamTypes.AntennaType45_HighPower_WF2}
                });

                // Keys 9 to 13 are the HW entries, one per region in the order EU, US, China,
                // Turkey, Canada. Each copies the DBMList, FBList and beams of an IS entry: 9
                // matches 2, 10 matches 3, 11 matches 5, 12 matches 6 and 13 matches 7. Only App,
                // Region and ID differ.
                configs.Add(9, new FWConfigPredefs
                {
                    ID = 9,
                    App = TMApplication.HW,
                    Region = ConfigRegion.EU,
                    DBMList = new int[] { 20, 13 },
                    FBList = new int[] {  2, 1, 0, 3 },
                    Beams = new SensorBeamTypes[] {
                        SensorBeamTypes.AntennaType44_HighPower_WF1,
                        SensorBeamTypes.AntennaType45_HighPower_WF1,
                        SensorBeamTypes.AntennaType44_HighPower_WF2,
                        SensorBeamTypes.AntennaType45_HighPower_WF2}
                });

                // Key 10 carries the US pattern for HW: DBMList 20, 13 with FBList 3, 2, 1, 0, the
                // same lists as IS key 3. Unlike the IS and Enf blocks, HW has one US entry and
                // one Canada entry, with no variant that lists 13 first.
                configs.Add(10, new FWConfigPredefs
                {
                    ID = 10,
                    App = TMApplication.HW,
                    Region = ConfigRegion.US,
                    DBMList = new int[] { 20, 13 },
                    FBList = new int[] {  3, 2, 1, 0 },
                    Beams = new SensorBeamTypes[] {
                        SensorBeamTypes.AntennaType44_HighPower_WF1,
                        SensorBeamTypes.AntennaType45_HighPower_WF1,
                        SensorBeamTypes.AntennaType44_HighPower_WF2,
                        SensorBeamTypes.AntennaType45_HighPower_WF2}
                });

                // Key 11, HW for China, keeps DBMList 13 alone and FB order 2, 1, 0, 3. Among the
                // China entries that carry the WF1/WF2 beams, only 45 and its copy 145 use the
                // order 0, 2, 1, 3 instead.
                configs.Add(11, new FWConfigPredefs
                {
                    ID = 11,
                    App = TMApplication.HW,
                    Region = ConfigRegion.China,
                    DBMList = new int[] { 13 },
                    FBList = new int[] {  2, 1, 0, 3 },
                    Beams = new SensorBeamTypes[] {
                        SensorBeamTypes.AntennaType44_HighPower_WF1,
                        SensorBeamTypes.AntennaType45_HighPower_WF1,
                        SensorBeamTypes.AntennaType44_HighPower_WF2,
                        SensorBeamTypes.AntennaType45_HighPower_WF2}
                });

                // Key 12 has the same shape as key 6: FBList holds the one value 2, while Beams
                // holds the two WF2 variants. Its DBMList is 20, 13, like every Turkey entry in
                // this table except 20 and 31, which list 13 first.
                configs.Add(12, new FWConfigPredefs
                {
                    ID = 12,
                    App = TMApplication.HW,
                    Region = ConfigRegion.Turkey,
                    DBMList = new int[] { 20, 13 },
                    FBList = new int[] {  2 },
                    Beams = new SensorBeamTypes[] {
                        SensorBeamTypes.AntennaType44_HighPower_WF2,
                        SensorBeamTypes.AntennaType45_HighPower_WF2}
                });

                // Key 13, the HW Canada entry, equals key 10 apart from Region and ID. This
                // mirrors the way IS key 7 copies IS key 3.
                configs.Add(13, new FWConfigPredefs
                {
                    ID = 13,
                    App = TMApplication.HW,
                    Region = ConfigRegion.Canada,
                    DBMList = new int[] { 20, 13 },
                    FBList = new int[] {  3, 2, 1, 0 },
                    Beams = new SensorBeamTypes[] {
                        SensorBeamTypes.AntennaType44_HighPower_WF1,
                        SensorBeamTypes.AntennaType45_HighPower_WF1,
                        SensorBeamTypes.AntennaType44_HighPower_WF2,
                        SensorBeamTypes.AntennaType45_HighPower_WF2}
                });

                // Keys 14 to 22 are the Enf entries for the WF1/WF2 beams. EU, US, Turkey and
                // Canada each get two entries whose DBMList orders differ, 20, 13 against 13, 20,
                // while China gets a single entry with 13 alone. EU keeps FB order 2, 1, 0, 3 in
                // both its entries. The US and Canada pairs switch FB order together with DBMList,
                // from 3, 2, 1, 0 to 2, 1, 3, 0.
                configs.Add(14, new FWConfigPredefs
                {
                    ID = 14,
                    App = TMApplication.Enf,
                    Region = ConfigRegion.EU,
                    DBMList = new int[] { 20, 13 },
                    FBList = new int[] {  2, 1, 0, 3 },
                    Beams = new SensorBeamTypes[] {
                        SensorBeamTypes.AntennaType44_HighPower_WF1,
                        SensorBeamTypes.AntennaType45_HighPower_WF1,
                        SensorBeamTypes.AntennaType44_HighPower_WF2,
                        SensorBeamTypes.AntennaType45_HighPower_WF2}
                });

                // Key 15 is key 14 with DBMList reversed to 13, 20, and FBList stays 2, 1, 0, 3.
                // For the EU Enf WF1/WF2 entries, DBMList order is therefore the only field
                // besides ID that separates 14 from 15.
                configs.Add(15, new FWConfigPredefs
                {
                    ID = 15,
                    App = TMApplication.Enf,
                    Region = ConfigRegion.EU,
                    DBMList = new int[] { 13, 20 },
                    FBList = new int[] {  2, 1, 0, 3 },
                    Beams = new SensorBeamTypes[] {
                        SensorBeamTypes.AntennaType44_HighPower_WF1,
                        SensorBeamTypes.AntennaType45_HighPower_WF1,
                        SensorBeamTypes.AntennaType44_HighPower_WF2,
                        SensorBeamTypes.AntennaType45_HighPower_WF2}
                });

                // Key 16 has the same lists as IS key 3 and HW key 10. Only App and ID set these
                // three entries apart, so the key, not the list contents, identifies which one is
                // meant.
                configs.Add(16, new FWConfigPredefs
                {
                    ID = 16,
                    App = TMApplication.Enf,
                    Region = ConfigRegion.US,
                    DBMList = new int[] { 20, 13 },
                    FBList = new int[] {  3, 2, 1, 0 },
                    Beams = new SensorBeamTypes[] {
                        SensorBeamTypes.AntennaType44_HighPower_WF1,
                        SensorBeamTypes.AntennaType45_HighPower_WF1,
                        SensorBeamTypes.AntennaType44_HighPower_WF2,
                        SensorBeamTypes.AntennaType45_HighPower_WF2}
                });

                // Key 17 matches IS key 4 list for list, with DBMList 13, 20 and FBList 2, 1, 3,
                // 0. It pairs with key 16 the same way key 4 pairs with key 3.
                configs.Add(17, new FWConfigPredefs
                {
                    ID = 17,
                    App = TMApplication.Enf,
                    Region = ConfigRegion.US,
                    DBMList = new int[] { 13, 20 },
                    FBList = new int[] {  2, 1, 3, 0 },
                    Beams = new SensorBeamTypes[] {
                        SensorBeamTypes.AntennaType44_HighPower_WF1,
                        SensorBeamTypes.AntennaType45_HighPower_WF1,
                        SensorBeamTypes.AntennaType44_HighPower_WF2,
                        SensorBeamTypes.AntennaType45_HighPower_WF2}
                });

                // Key 18 is the single Enf China entry for the WF1/WF2 beams. As with every China
                // entry here, DBMList holds 13 alone, and FB order is 2, 1, 0, 3.
                configs.Add(18, new FWConfigPredefs
                {
                    ID = 18,
                    App = TMApplication.Enf,
                    Region = ConfigRegion.China,
                    DBMList = new int[] { 13 },
                    FBList = new int[] {  2, 1, 0, 3 },
                    Beams = new SensorBeamTypes[] {
                        SensorBeamTypes.AntennaType44_HighPower_WF1,
                        SensorBeamTypes.AntennaType45_HighPower_WF1,
                        SensorBeamTypes.AntennaType44_HighPower_WF2,
                        SensorBeamTypes.AntennaType45_HighPower_WF2}
                });

                // Keys 19 and 20 are the Enf Turkey pair. As in the other two-entry regions of
                // this block, they differ only in DBMList order, 20, 13 against 13, 20. Both have
                // FB 2 alone and the two WF2 beams.
                configs.Add(19, new FWConfigPredefs
                {
                    ID = 19,
                    App = TMApplication.Enf,
                    Region = ConfigRegion.Turkey,
                    DBMList = new int[] { 20, 13 },
                    FBList = new int[] {  2 },
                    Beams = new SensorBeamTypes[] {
                        SensorBeamTypes.AntennaType44_HighPower_WF2,
                        SensorBeamTypes.AntennaType45_HighPower_WF2}
                });

                // Key 20 is the only Turkey entry in this table that lists 13 before 20 with the
                // WF2 beams. Enf key 31, also Turkey, lists 13, 20 as well, but with the WF2ES
                // beams and FB 5.
                configs.Add(20, new FWConfigPredefs
                {
                    ID = 20,
                    App = TMApplication.Enf,
                    Region = ConfigRegion.Turkey,
                    DBMList = new int[] { 13, 20 },
                    FBList = new int[] {  2 },
                    Beams = new SensorBeamTypes[] {
                        SensorBeamTypes.AntennaType44_HighPower_WF2,
                        SensorBeamTypes.AntennaType45_HighPower_WF2}
                });

                // Keys 21 and 22 copy 16 and 17 with Region Canada. They repeat the US/Canada
                // symmetry of the IS block: 20, 13 goes with 3, 2, 1, 0, and 13, 20 goes with 2,
                // 1, 3, 0.
                configs.Add(21, new FWConfigPredefs
                {
                    ID = 21,
                    App = TMApplication.Enf,
                    Region = ConfigRegion.Canada,
                    DBMList = new int[] { 20, 13 },
                    FBList = new int[] {  3, 2, 1, 0 },
                    Beams = new SensorBeamTypes[] {
                        SensorBeamTypes.AntennaType44_HighPower_WF1,
                        SensorBeamTypes.AntennaType45_HighPower_WF1,
                        SensorBeamTypes.AntennaType44_HighPower_WF2,
                        SensorBeamTypes.AntennaType45_HighPower_WF2}
                });

                // Key 22 ends the Enf WF1/WF2 run. Together with key 21 it gives Canada the same
                // two-entry layout that US has through keys 16 and 17.
                configs.Add(22, new FWConfigPredefs
                {
                    ID = 22,
                    App = TMApplication.Enf,
                    Region = ConfigRegion.Canada,
                    DBMList = new int[] { 13, 20 },
                    FBList = new int[] {  2, 1, 3, 0 },
                    Beams = new SensorBeamTypes[] {
                        SensorBeamTypes.AntennaType44_HighPower_WF1,
                        SensorBeamTypes.AntennaType45_HighPower_WF1,
                        SensorBeamTypes.AntennaType44_HighPower_WF2,
                        SensorBeamTypes.AntennaType45_HighPower_WF2}
                });

                // Keys 23 to 27 give RedLightEnf one entry per region, in the order EU, US, China,
                // Turkey, Canada, with the WF1/WF2 beams. They match the HW entries 9 to 13 list
                // for list, so only App and ID distinguish, for example, 23 from 9.
                configs.Add(23, new FWConfigPredefs
                {
                    ID = 23,
                    App = TMApplication.RedLightEnf,
                    Region = ConfigRegion.EU,
                    DBMList = new int[] { 20, 13 },
                    FBList = new int[] {  2, 1, 0, 3 },
                    Beams = new SensorBeamTypes[] {
                        SensorBeamTypes.AntennaType44_HighPower_WF1,
                        SensorBeamTypes.AntennaType45_HighPower_WF1,
                        SensorBeamTypes.AntennaType44_HighPower_WF2,
                        SensorBeamTypes.AntennaType45_HighPower_WF2}
                });

                // Key 24, the RedLightEnf US entry, uses DBMList 20, 13 and FB 3, 2, 1, 0,
                // following the rule that every US or Canada entry leading with 20 takes the
                // descending FB order.
                configs.Add(24, new FWConfigPredefs
                {
                    ID = 24,
                    App = TMApplication.RedLightEnf,
                    Region = ConfigRegion.US,
                    DBMList = new int[] { 20, 13 },
                    FBList = new int[] {  3, 2, 1, 0 },
                    Beams = new SensorBeamTypes[] {
                        SensorBeamTypes.AntennaType44_HighPower_WF1,
                        SensorBeamTypes.AntennaType45_HighPower_WF1,
                        SensorBeamTypes.AntennaType44_HighPower_WF2,
                        SensorBeamTypes.AntennaType45_HighPower_WF2}
                });

                // Key 25 is the RedLightEnf China entry: DBMList 13 alone and FB 2, 1, 0, 3, the
                // same lists as HW key 11 and IS key 5.
                configs.Add(25, new FWConfigPredefs
                {
                    ID = 25,
                    App = TMApplication.RedLightEnf,
                    Region = ConfigRegion.China,
                    DBMList = new int[] { 13 },
                    FBList = new int[] {  2, 1, 0, 3 },
                    Beams = new SensorBeamTypes[] {
                        SensorBeamTypes.AntennaType44_HighPower_WF1,
                        SensorBeamTypes.AntennaType45_HighPower_WF1,
                        SensorBeamTypes.AntennaType44_HighPower_WF2,
                        SensorBeamTypes.AntennaType45_HighPower_WF2}
                });

                // Key 26, the RedLightEnf Turkey entry, keeps the one-FB, two-beam shape, FB 2
                // with the WF2 beams, and DBMList 20, 13.
                configs.Add(26, new FWConfigPredefs
                {
                    ID = 26,
                    App = TMApplication.RedLightEnf,
                    Region = ConfigRegion.Turkey,
                    DBMList = new int[] { 20, 13 },
                    FBList = new int[] {  2 },
                    Beams = new SensorBeamTypes[] {
                        SensorBeamTypes.AntennaType44_HighPower_WF2,
                        SensorBeamTypes.AntennaType45_HighPower_WF2}
                });

                // Key 27 closes the run of WF1/WF2 entries. Keys 28 to 42 use only the WF2ES,
                // WF2EN or WF1E beams, and the WF1/WF2 beams return at key 43. The closing brace
                // of its Beams array sits on its own line, which changes nothing: the array still
                // has four elements.
                configs.Add(27, new FWConfigPredefs
                {
                    ID = 27,
                    App = TMApplication.RedLightEnf,
                    Region = ConfigRegion.Canada,
                    DBMList = new int[] { 20, 13 },
                    FBList = new int[] {  3, 2, 1, 0 },
                    Beams = new SensorBeamTypes[] {
                        SensorBeamTypes.AntennaType44_HighPower_WF1,
                        SensorBeamTypes.AntennaType45_HighPower_WF1,
                        SensorBeamTypes.AntennaType44_HighPower_WF2,
                        SensorBeamTypes.AntennaType45_HighPower_WF2
                    }
                });

                // Keys 28 to 32 switch the Enf entries to the WF2ES beam pair with FB 4 and 5.
                // Across this table, FB 4 and 5 appear only in entries whose beams include the
                // WF2ES variants: 0, 28 to 33 and 128 to 133. Key 28, the EU entry, lists DBMList
                // 13 then 20.
                configs.Add(28, new FWConfigPredefs
                {
                    ID = 28,
                    App = TMApplication.Enf,
                    Region = ConfigRegion.EU,
                    DBMList = new int[] { 13, 20 },
                    FBList = new int[] {  4, 5 },
                    Beams = new SensorBeamTypes[] {
                        SensorBeamTypes.AntennaType44_HighPower_WF2ES,
                        SensorBeamTypes.AntennaType45_HighPower_WF2ES}
                });

                // Key 29 is the US entry of the ES block. US, China and Canada in this block (29,
                // 30, 32) carry DBMList 13 alone, while EU (28) and Turkey (31) list 13 then 20.
                configs.Add(29, new FWConfigPredefs
                {
                    ID = 29,
                    App = TMApplication.Enf,
                    Region = ConfigRegion.US,
                    DBMList = new int[] { 13 },    //Only SingleMode
                    FBList = new int[] {4, 5 },
                    Beams = new SensorBeamTypes[] {
                        SensorBeamTypes.AntennaType44_HighPower_WF2ES,
                        SensorBeamTypes.AntennaType45_HighPower_WF2ES}
                });

                // Key 30 is the China ES entry. Its lists equal those of US key 29 and Canada key
                // 32: DBMList 13, FB 4, 5 and the two WF2ES beams.
                configs.Add(30, new FWConfigPredefs
                {
                    ID = 30,
                    App = TMApplication.Enf,
                    Region = ConfigRegion.China,
                    DBMList = new int[] { 13 },  //Only SingleMode
                    FBList = new int[] {  4, 5 },
                    Beams = new SensorBeamTypes[] {
                        SensorBeamTypes.AntennaType44_HighPower_WF2ES,
                        SensorBeamTypes.AntennaType45_HighPower_WF2ES}
                });

                // Key 31 keeps only FB 5 of the pair 4, 5. That gives one FB value against two
                // WF2ES beams, the same length mismatch as the WF2 Turkey entries, but with a
                // different FB value.
                configs.Add(31, new FWConfigPredefs
                {
                    ID = 31,
                    App = TMApplication.Enf,
                    Region = ConfigRegion.Turkey,
                    DBMList = new int[] { 13, 20 },
                    FBList = new int[] {  5 },
                    Beams = new SensorBeamTypes[] {
                        SensorBeamTypes.AntennaType44_HighPower_WF2ES,
                        SensorBeamTypes.AntennaType45_HighPower_WF2ES}
                });

                // Key 32 copies key 29 with Region Canada, so the ES block keeps the US/Canada
                // twinning used throughout the table.
                configs.Add(32, new FWConfigPredefs
                {
                    ID = 32,
                    App = TMApplication.Enf,
                    Region = ConfigRegion.Canada,
                    DBMList = new int[] { 13 },    //Only SingleMode
                    FBList = new int[] {  4, 5 },
                    Beams = new SensorBeamTypes[] {
                        SensorBeamTypes.AntennaType44_HighPower_WF2ES,
                        SensorBeamTypes.AntennaType45_HighPower_WF2ES}
                });

                // Besides key 0, keys 33 and 133 are the only entries in this table that combine
                // ES and EN beams. They list FB 4 to 7 and four beams in the same order key 0 uses
                // for them: 44 ES, 44 EN, 45 ES, 45 EN. DBMList is 13, 20, as in the other EU
                // entries from 28 to 34.
                configs.Add(33, new FWConfigPredefs  //Enf-ES + RedLightEnf-EN
                {
                    ID = 33,
                    App = TMApplication.RedLightEnf,
                    Region = ConfigRegion.EU,
                    DBMList = new int[] { 13, 20 },
                    FBList = new int[] {  4, 5, 6, 7 },
                    Beams = new SensorBeamTypes[] {
                        SensorBeamTypes.AntennaType44_HighPower_WF2ES,
                        SensorBeamTypes.AntennaType44_HighPower_WF2EN,
                        SensorBeamTypes.AntennaType45_HighPower_WF2ES,
                        SensorBeamTypes.AntennaType45_HighPower_WF2EN}
                });

                // Key 34 carries only the two WF2EN beams with FB 6 and 7. Across this table, FB 6
                // and 7 occur only in entries that include the WF2EN beams: 0, 33, 34, 133 and
                // 134.
                configs.Add(34, new FWConfigPredefs  //RedLightEnf-EN
                {
                    ID = 34,
                    App = TMApplication.Enf,
                    Region = ConfigRegion.EU,
                    DBMList = new int[] { 13, 20 },
                    FBList = new int[] {  6, 7 },
                    Beams = new SensorBeamTypes[] {
                        SensorBeamTypes.AntennaType44_HighPower_WF2EN,
                        SensorBeamTypes.AntennaType45_HighPower_WF2EN}
                });

                // Keys 35 to 42 pair FB 8, the one FB value key 0 does not list, with the WF1E
                // beam pair. Every entry in this table that lists FB 8 uses the WF1E beams, and
                // none of them lists another FB value. EU entries here (35, 39) keep DBMList 20,
                // 13.
                configs.Add(35, new FWConfigPredefs
                {
                    ID = 35,
                    App = TMApplication.Enf,
                    Region = ConfigRegion.EU,
                    DBMList = new int[] { 20, 13 },
                    FBList = new int[] {  8 },
                    Beams = new SensorBeamTypes[] {
                        SensorBeamTypes.AntennaType44_HighPower_WF1E,
                        SensorBeamTypes.AntennaType45_HighPower_WF1E}
                });

                // Keys 36 to 38 are the WF1E Enf entries for US, Canada and China, each with
                // DBMList 13 alone. Here the region order is US, Canada, China, and no Turkey
                // entry anywhere in the table uses the WF1E beams.
                configs.Add(36, new FWConfigPredefs
                {
                    ID = 36,
                    App = TMApplication.Enf,
                    Region = ConfigRegion.US,
                    DBMList = new int[] { 13 },
                    FBList = new int[] {  8 },
                    Beams = new SensorBeamTypes[] {
                        SensorBeamTypes.AntennaType44_HighPower_WF1E,
                        SensorBeamTypes.AntennaType45_HighPower_WF1E}
                });

                // Key 37 equals key 36 apart from Region Canada: DBMList 13, FB 8 and the WF1E
                // beams.
                configs.Add(37, new FWConfigPredefs
                {
                    ID = 37,
                    App = TMApplication.Enf,
                    Region = ConfigRegion.Canada,
                    DBMList = new int[] { 13 },
                    FBList = new int[] {  8 },
                    Beams = new SensorBeamTypes[] {
                        SensorBeamTypes.AntennaType44_HighPower_WF1E,
                        SensorBeamTypes.AntennaType45_HighPower_WF1E}
                });

                // Key 38 completes the Enf WF1E group for China. Its lists are the same as US key
                // 36 and Canada key 37, so in this group Region alone tells the three entries
                // apart.
                configs.Add(38, new FWConfigPredefs
                {
                    ID = 38,
                    App = TMApplication.Enf,
                    Region = ConfigRegion.China,
                    DBMList = new int[] { 13 },
                    FBList = new int[] {  8 },
                    Beams = new SensorBeamTypes[] {
                        SensorBeamTypes.AntennaType44_HighPower_WF1E,
                        SensorBeamTypes.AntennaType45_HighPower_WF1E}
                });

                // Keys 39 to 42 repeat 35 to 38 region for region for RedLightEnf. Key 39 matches
                // key 35, with EU and DBMList 20, 13, and the following three match 36 to 38.
                configs.Add(39, new FWConfigPredefs
                {
                    ID = 39,
                    App = TMApplication.RedLightEnf,
                    Region = ConfigRegion.EU,
                    DBMList = new int[] { 20, 13 },
                    FBList = new int[] {  8 },
                    Beams = new SensorBeamTypes[] {
                        SensorBeamTypes.AntennaType44_HighPower_WF1E,
                        SensorBeamTypes.AntennaType45_HighPower_WF1E}
                });

                // Key 40, the RedLightEnf US entry with the WF1E beams, lists only 13 in DBMList
                // and only 8 in FBList.
                configs.Add(40, new FWConfigPredefs
                {
                    ID = 40,
                    App = TMApplication.RedLightEnf,
                    Region = ConfigRegion.US,
                    DBMList = new int[] { 13 },
                    FBList = new int[] {  8 },
                    Beams = new SensorBeamTypes[] {
                        SensorBeamTypes.AntennaType44_HighPower_WF1E,
                        SensorBeamTypes.AntennaType45_HighPower_WF1E}
                });

                // Key 41 is the Canada twin of key 40.
                configs.Add(41, new FWConfigPredefs
                {
                    ID = 41,
                    App = TMApplication.RedLightEnf,
                    Region = ConfigRegion.Canada,
                    DBMList = new int[] { 13 },
                    FBList = new int[] {  8 },
                    Beams = new SensorBeamTypes[] {
                        SensorBeamTypes.AntennaType44_HighPower_WF1E,
                        SensorBeamTypes.AntennaType45_HighPower_WF1E}
                });

                // Key 42 is the last RedLightEnf WF1E entry, for China, and again uses DBMList 13
                // alone.
                configs.Add(42, new FWConfigPredefs
                {
                    ID = 42,
                    App = TMApplication.RedLightEnf,
                    Region = ConfigRegion.China,
                    DBMList = new int[] { 13 },
                    FBList = new int[] {  8 },
                    Beams = new SensorBeamTypes[] {
                        SensorBeamTypes.AntennaType44_HighPower_WF1E,
                        SensorBeamTypes.AntennaType45_HighPower_WF1E}
                });

                // Keys 43 to 45 add IS entries that all use FB order 0, 2, 1, 3, the order of key
                // 1. US (43) and Canada (44) lead DBMList with 13, and China (45) lists 13 alone.
                // These three are the only US, Canada or China entries that use this FB order.
                configs.Add(43, new FWConfigPredefs
                {
                    ID = 43,
                    App = TMApplication.IS,
                    Region = ConfigRegion.US,
                    DBMList = new int[] { 13, 20 },
                    FBList = new int[] {0, 2, 1, 3 },
                    Beams = new SensorBeamTypes[] {
                        SensorBeamTypes.AntennaType44_HighPower_WF1,
                        SensorBeamTypes.AntennaType45_HighPower_WF1,
                        SensorBeamTypes.AntennaType44_HighPower_WF2,
                        SensorBeamTypes.AntennaType45_HighPower_WF2}
                });

                // Key 44 is key 43 with Region Canada, keeping DBMList 13, 20 and FB 0, 2, 1, 3.
                configs.Add(44, new FWConfigPredefs
                {
                    ID = 44,
                    App = TMApplication.IS,
                    Region = ConfigRegion.Canada,
                    DBMList = new int[] { 13, 20 },
                    FBList = new int[] { 0, 2, 1, 3 },
                    Beams = new SensorBeamTypes[] {
                        SensorBeamTypes.AntennaType44_HighPower_WF1,
                        SensorBeamTypes.AntennaType45_HighPower_WF1,
                        SensorBeamTypes.AntennaType44_HighPower_WF2,
                        SensorBeamTypes.AntennaType45_HighPower_WF2}
                });

                // Key 45 is the China entry of this late IS group. It is the only China WF1/WF2
                // entry in the 1 to 45 range whose FBList starts with 0 rather than 2.
                configs.Add(45, new FWConfigPredefs
                {
                    ID = 45,
                    App = TMApplication.IS,
                    Region = ConfigRegion.China,
                    DBMList = new int[] { 13},
                    FBList = new int[] { 0, 2, 1, 3 },
                    Beams = new SensorBeamTypes[] {
                        SensorBeamTypes.AntennaType44_HighPower_WF1,
                        SensorBeamTypes.AntennaType45_HighPower_WF1,
                        SensorBeamTypes.AntennaType44_HighPower_WF2,
                        SensorBeamTypes.AntennaType45_HighPower_WF2}
                });

                // Keys 101 to 145 copy keys 1 to 45 one for one. Each entry's App, Region,
                // DBMList, FBList and Beams equal those of the entry 100 keys lower, and ID is set
                // equal to the key. This table has no key 100, so the key-0 entry has no
                // counterpart in this range. Every array is its own new instance, so changing one
                // entry's FBList at runtime would not alter its twin.
                configs.Add(101, new FWConfigPredefs
                {
                    ID = 101,
                    App = TMApplication.IS,
                    Region = ConfigRegion.EU,
                    DBMList = new int[] { 20, 13 },
                    FBList = new int[] { 0, 2, 1, 3 },
                    Beams = new SensorBeamTypes[] {
                        SensorBeamTypes.AntennaType44_HighPower_WF1,
                        SensorBeamTypes.AntennaType45_HighPower_WF1,
                        SensorBeamTypes.AntennaType44_HighPower_WF2,
                        SensorBeamTypes.AntennaType45_HighPower_WF2}
                });

                // Key 102 mirrors key 2, with FB 2, 1, 0, 3. Key 502 further down holds the same
                // lists again, so three keys (2, 102, 502) share identical content apart from ID.
                configs.Add(102, new FWConfigPredefs
                {
                    ID = 102,
                    App = TMApplication.IS,
                    Region = ConfigRegion.EU,
                    DBMList = new int[] { 20, 13 },
                    FBList = new int[] { 2, 1, 0, 3 },
                    Beams = new SensorBeamTypes[] {
                        SensorBeamTypes.AntennaType44_HighPower_WF1,
                        SensorBeamTypes.AntennaType45_HighPower_WF1,
                        SensorBeamTypes.AntennaType44_HighPower_WF2,
                        SensorBeamTypes.AntennaType45_HighPower_WF2}
                });

                // Key 103 mirrors key 3, US with FB 3, 2, 1, 0. The copies are written out, not
                // derived, so a change to a base entry such as 3 leaves 103 unchanged.
                configs.Add(103, new FWConfigPredefs
                {
                    ID = 103,
                    App = TMApplication.IS,
                    Region = ConfigRegion.US,
                    DBMList = new int[] { 20, 13 },
                    FBList = new int[] { 3, 2, 1, 0 },
                    Beams = new SensorBeamTypes[] {
                        SensorBeamTypes.AntennaType44_HighPower_WF1,
                        SensorBeamTypes.AntennaType45_HighPower_WF1,
                        SensorBeamTypes.AntennaType44_HighPower_WF2,
                        SensorBeamTypes.AntennaType45_HighPower_WF2}
                });

                // Key 104 mirrors key 4, keeping the pairing of DBMList 13, 20 with FBList 2, 1,
                // 3, 0.
                configs.Add(104, new FWConfigPredefs
                {
                    ID = 104,
                    App = TMApplication.IS,
                    Region = ConfigRegion.US,
                    DBMList = new int[] { 13, 20 },
                    FBList = new int[] { 2, 1, 3, 0 },
                    Beams = new SensorBeamTypes[] {
                        SensorBeamTypes.AntennaType44_HighPower_WF1,
                        SensorBeamTypes.AntennaType45_HighPower_WF1,
                        SensorBeamTypes.AntennaType44_HighPower_WF2,
                        SensorBeamTypes.AntennaType45_HighPower_WF2}
                });

                // Key 105 mirrors China key 5, with DBMList 13 alone.
                configs.Add(105, new FWConfigPredefs
                {
                    ID = 105,
                    App = TMApplication.IS,
                    Region = ConfigRegion.China,
                    DBMList = new int[] { 13},
                    FBList = new int[] { 2, 1, 0, 3 },
                    Beams = new SensorBeamTypes[] {
                        SensorBeamTypes.AntennaType44_HighPower_WF1,
                        SensorBeamTypes.AntennaType45_HighPower_WF1,
                        SensorBeamTypes.AntennaType44_HighPower_WF2,
                        SensorBeamTypes.AntennaType45_HighPower_WF2}
                });

                // Key 106 mirrors Turkey key 6: one FB value, 2, against two WF2 beams.
                configs.Add(106, new FWConfigPredefs
                {
                    ID = 106,
                    App = TMApplication.IS,
                    Region = ConfigRegion.Turkey,
                    DBMList = new int[] { 20, 13 },
                    FBList = new int[] { 2 },
                    Beams = new SensorBeamTypes[] {
                        SensorBeamTypes.AntennaType44_HighPower_WF2,
                        SensorBeamTypes.AntennaType45_HighPower_WF2}
                });

                // Key 107 mirrors key 7 and is therefore also the Canada twin of key 103.
                configs.Add(107, new FWConfigPredefs
                {
                    ID = 107,
                    App = TMApplication.IS,
                    Region = ConfigRegion.Canada,
                    DBMList = new int[] { 20, 13 },
                    FBList = new int[] { 3, 2, 1, 0 },
                    Beams = new SensorBeamTypes[] {
                        SensorBeamTypes.AntennaType44_HighPower_WF1,
                        SensorBeamTypes.AntennaType45_HighPower_WF1,
                        SensorBeamTypes.AntennaType44_HighPower_WF2,
                        SensorBeamTypes.AntennaType45_HighPower_WF2}
                });

                configs.Add(108, new FWConfigPredefs
                {
                    ID = 108,
                    App = TMApplication.IS,
                    Region = ConfigRegion.Canada,
                    DBMList = new int[] { 13, 20 },
                    FBList = new int[] { 2, 1, 3, 0 },
                    Beams = new SensorBeamTypes[] {
                        SensorBeamTypes.AntennaType44_HighPower_WF1,
                        SensorBeamTypes.AntennaType45_HighPower_WF1,
                        SensorBeamTypes.AntennaType44_HighPower_WF2,
                        SensorBeamTypes.AntennaType45_HighPower_WF2}
                });

                // Keys 109 to 113 copy the HW entries 9 to 13, and so carry the same lists as IS
                // keys 102, 103, 105, 106 and 107.
                configs.Add(109, new FWConfigPredefs
                {
                    ID = 109,
                    App = TMApplication.HW,
                    Region = ConfigRegion.EU,
                    DBMList = new int[] { 20, 13 },
                    FBList = new int[] {  2, 1, 0, 3 },
                    Beams = new SensorBeamTypes[] {
                        SensorBeamTypes.AntennaType44_HighPower_WF1,
                        SensorBeamTypes.AntennaType45_HighPower_WF1,
                        SensorBeamTypes.AntennaType44_HighPower_WF2,
                        SensorBeamTypes.AntennaType45_HighPower_WF2}
                });

                configs.Add(110, new FWConfigPredefs
                {
                    ID = 110,
                    App = TMApplication.HW,
                    Region = ConfigRegion.US,
                    DBMList = new int[] { 20,13  },
                    FBList = new int[] {  3, 2, 1, 0 },
                    Beams = new SensorBeamTypes[] {
                        SensorBeamTypes.AntennaType44_HighPower_WF1,
                        SensorBeamTypes.AntennaType45_HighPower_WF1,
                        SensorBeamTypes.AntennaType44_HighPower_WF2,
                        SensorBeamTypes.AntennaType45_HighPower_WF2}
                });

                configs.Add(111, new FWConfigPredefs
                {
                    ID = 111,
                    App = TMApplication.HW,
                    Region = ConfigRegion.China,
                    DBMList = new int[] { 13},
                    FBList = new int[] {  2, 1, 0, 3 },
                    Beams = new SensorBeamTypes[] {
                        SensorBeamTypes.AntennaType44_HighPower_WF1,
                        SensorBeamTypes.AntennaType45_HighPower_WF1,
                        SensorBeamTypes.AntennaType44_HighPower_WF2,
                        SensorBeamTypes.AntennaType45_HighPower_WF2}
                });

                configs.Add(112, new FWConfigPredefs
                {
                    ID = 112,
                    App = TMApplication.HW,
                    Region = ConfigRegion.Turkey,
                    DBMList = new int[] { 20, 13 },
                    FBList = new int[] {  2 },
                    Beams = new SensorBeamTypes[] {
                        SensorBeamTypes.AntennaType44_HighPower_WF2,
                        SensorBeamTypes.AntennaType45_HighPower_WF2}
                });

                configs.Add(113, new FWConfigPredefs
                {
                    ID = 113,
                    App = TMApplication.HW,
                    Region = ConfigRegion.Canada,
                    DBMList = new int[] { 20, 13 },
                    FBList = new int[] {  3, 2, 1, 0 },
                    Beams = new SensorBeamTypes[] {
                        SensorBeamTypes.AntennaType44_HighPower_WF1,
                        SensorBeamTypes.AntennaType45_HighPower_WF1,
                        SensorBeamTypes.AntennaType44_HighPower_WF2,
                        SensorBeamTypes.AntennaType45_HighPower_WF2}
                });

                // Keys 114 to 122 copy the Enf WF1/WF2 entries 14 to 22, including the
                // DBMList-order pairs for EU (114, 115), US (116, 117), Turkey (119, 120) and
                // Canada (121, 122).
                configs.Add(114, new FWConfigPredefs
                {
                    ID = 114,
                    App = TMApplication.Enf,
                    Region = ConfigRegion.EU,
                    DBMList = new int[] { 20, 13 },
                    FBList = new int[] {  2, 1, 0, 3 },
                    Beams = new SensorBeamTypes[] {
                        SensorBeamTypes.AntennaType44_HighPower_WF1,
                        SensorBeamTypes.AntennaType45_HighPower_WF1,
                        SensorBeamTypes.AntennaType44_HighPower_WF2,
                        SensorBeamTypes.AntennaType45_HighPower_WF2}
                });

                configs.Add(115, new FWConfigPredefs
                {
                    ID = 115,
                    App = TMApplication.Enf,
                    Region = ConfigRegion.EU,
                    DBMList = new int[] { 13, 20 },
                    FBList = new int[] { 2, 1, 0, 3 },
                    Beams = new SensorBeamTypes[] {
                        SensorBeamTypes.AntennaType44_HighPower_WF1,
                        SensorBeamTypes.AntennaType45_HighPower_WF1,
                        SensorBeamTypes.AntennaType44_HighPower_WF2,
                        SensorBeamTypes.AntennaType45_HighPower_WF2}
                });

                configs.Add(116, new FWConfigPredefs
                {
                    ID = 116,
                    App = TMApplication.Enf,
                    Region = ConfigRegion.US,
                    DBMList = new int[] { 20, 13 },
                    FBList = new int[] {  3, 2, 1, 0 },
                    Beams = new SensorBeamTypes[] {
                        SensorBeamTypes.AntennaType44_HighPower_WF1,
                        SensorBeamTypes.AntennaType45_HighPower_WF1,
                        SensorBeamTypes.AntennaType44_HighPower_WF2,
                        SensorBeamTypes.AntennaType45_HighPower_WF2}
                });

                configs.Add(117, new FWConfigPredefs
                {
                    ID = 117,
                    App = TMApplication.Enf,
                    Region = ConfigRegion.US,
                    DBMList = new int[] { 13, 20 },
                    FBList = new int[] {  2, 1, 3, 0 },
                    Beams = new SensorBeamTypes[] {
                        SensorBeamTypes.AntennaType44_HighPower_WF1,
                        SensorBeamTypes.AntennaType45_HighPower_WF1,
                        SensorBeamTypes.AntennaType44_HighPower_WF2,
                        SensorBeamTypes.AntennaType45_HighPower_WF2}
                });

                configs.Add(118, new FWConfigPredefs
                {
                    ID = 118,
                    App = TMApplication.Enf,
                    Region = ConfigRegion.China,
                    DBMList = new int[] { 13 },
                    FBList = new int[] {  2, 1, 0, 3 },
                    Beams = new SensorBeamTypes[] {
                        SensorBeamTypes.AntennaType44_HighPower_WF1,
                        SensorBeamTypes.AntennaType45_HighPower_WF1,
                        SensorBeamTypes.AntennaType44_HighPower_WF2,
                        SensorBeamTypes.AntennaType45_HighPower_WF2}
                });

                configs.Add(119, new FWConfigPredefs
                {
                    ID = 119,
                    App = TMApplication.Enf,
                    Region = ConfigRegion.Turkey,
                    DBMList = new int[] { 20, 13 },
                    FBList = new int[] {  2 },
                    Beams = new SensorBeamTypes[] {
                        SensorBeamTypes.AntennaType44_HighPower_WF2,
                        SensorBeamTypes.AntennaType45_HighPower_WF2}
                });

                // Key 120 mirrors key 20, the only Turkey WF2 entry in this range that lists 13
                // before 20.
                configs.Add(120, new FWConfigPredefs
                {
                    ID = 120,
                    App = TMApplication.Enf,
                    Region = ConfigRegion.Turkey,
                    DBMList = new int[] { 13, 20 },
                    FBList = new int[] {  2 },
                    Beams = new SensorBeamTypes[] {
                        SensorBeamTypes.AntennaType44_HighPower_WF2,
                        SensorBeamTypes.AntennaType45_HighPower_WF2}
                });

                configs.Add(121, new FWConfigPredefs
                {
                    ID = 121,
                    App = TMApplication.Enf,
                    Region = ConfigRegion.Canada,
                    DBMList = new int[] { 20, 13 },
                    FBList = new int[] {  3, 2, 1, 0 },
                    Beams = new SensorBeamTypes[] {
                        SensorBeamTypes.AntennaType44_HighPower_WF1,
                        SensorBeamTypes.AntennaType45_HighPower_WF1,
                        SensorBeamTypes.AntennaType44_HighPower_WF2,
                        SensorBeamTypes.AntennaType45_HighPower_WF2}
                });

                configs.Add(122, new FWConfigPredefs
                {
                    ID = 122,
                    App = TMApplication.Enf,
                    Region = ConfigRegion.Canada,
                    DBMList = new int[] { 13, 20 },
                    FBList = new int[] {  2, 1, 3, 0 },
                    Beams = new SensorBeamTypes[] {
                        SensorBeamTypes.AntennaType44_HighPower_WF1,
                        SensorBeamTypes.AntennaType45_HighPower_WF1,
                        SensorBeamTypes.AntennaType44_HighPower_WF2,
                        SensorBeamTypes.AntennaType45_HighPower_WF2}
                });

                // Keys 123 to 127 copy the RedLightEnf WF1/WF2 entries 23 to 27, and so also match
                // HW keys 109 to 113 list for list.
                configs.Add(123, new FWConfigPredefs
                {
                    ID = 123,
                    App = TMApplication.RedLightEnf,
                    Region = ConfigRegion.EU,
                    DBMList = new int[] { 20, 13 },
                    FBList = new int[] {  2, 1, 0, 3 },
                    Beams = new SensorBeamTypes[] {
                        SensorBeamTypes.AntennaType44_HighPower_WF1,
                        SensorBeamTypes.AntennaType45_HighPower_WF1,
                        SensorBeamTypes.AntennaType44_HighPower_WF2,
                        SensorBeamTypes.AntennaType45_HighPower_WF2}
                });

                configs.Add(124, new FWConfigPredefs
                {
                    ID = 124,
                    App = TMApplication.RedLightEnf,
                    Region = ConfigRegion.US,
                    DBMList = new int[] { 20, 13 },
                    FBList = new int[] {  3, 2, 1, 0 },
                    Beams = new SensorBeamTypes[] {
                        SensorBeamTypes.AntennaType44_HighPower_WF1,
                        SensorBeamTypes.AntennaType45_HighPower_WF1,
                        SensorBeamTypes.AntennaType44_HighPower_WF2,
                        SensorBeamTypes.AntennaType45_HighPower_WF2}
                });

                configs.Add(125, new FWConfigPredefs
                {
                    ID = 125,
                    App = TMApplication.RedLightEnf,
                    Region = ConfigRegion.China,
                    DBMList = new int[] { 13 },
                    FBList = new int[] {  2, 1, 0, 3 },
                    Beams = new SensorBeamTypes[] {
                        SensorBeamTypes.AntennaType44_HighPower_WF1,
                        SensorBeamTypes.AntennaType45_HighPower_WF1,
                        SensorBeamTypes.AntennaType44_HighPower_WF2,
                        SensorBeamTypes.AntennaType45_HighPower_WF2}
                });

                configs.Add(126, new FWConfigPredefs
                {
                    ID = 126,
                    App = TMApplication.RedLightEnf,
                    Region = ConfigRegion.Turkey,
                    DBMList = new int[] { 20, 13 },
                    FBList = new int[] {  2 },
                    Beams = new SensorBeamTypes[] {
                        SensorBeamTypes.AntennaType44_HighPower_WF2,
                        SensorBeamTypes.AntennaType45_HighPower_WF2}
                });

                configs.Add(127, new FWConfigPredefs
                {
                    ID = 127,
                    App = TMApplication.RedLightEnf,
                    Region = ConfigRegion.Canada,
                    DBMList = new int[] { 20, 13 },
                    FBList = new int[] {  3, 2, 1, 0 },
                    Beams = new SensorBeamTypes[] {
                        SensorBeamTypes.AntennaType44_HighPower_WF1,
                        SensorBeamTypes.AntennaType45_HighPower_WF1,
                        SensorBeamTypes.AntennaType44_HighPower_WF2,
                        SensorBeamTypes.AntennaType45_HighPower_WF2}
                });

                // Keys 128 to 132 repeat the WF2ES entries 28 to 32, including DBMList 13 alone
                // for US (129), China (130) and Canada (132), and the single FB 5 for Turkey
                // (131).
                configs.Add(128, new FWConfigPredefs
                {
                    ID = 128,
                    App = TMApplication.Enf,
                    Region = ConfigRegion.EU,
                    DBMList = new int[] { 13, 20 },
                    FBList = new int[] {  4, 5 },
                    Beams = new SensorBeamTypes[] {
                        SensorBeamTypes.AntennaType44_HighPower_WF2ES,
                        SensorBeamTypes.AntennaType45_HighPower_WF2ES}
                });

                configs.Add(129, new FWConfigPredefs
                {
                    ID = 129,
                    App = TMApplication.Enf,
                    Region = ConfigRegion.US,
                    DBMList = new int[] { 13 },    //Only SingleMode
                    FBList = new int[] {4, 5 },
                    Beams = new SensorBeamTypes[] {
                        SensorBeamTypes.AntennaType44_HighPower_WF2ES,
                        SensorBeamTypes.AntennaType45_HighPower_WF2ES}
                });

                configs.Add(130, new FWConfigPredefs
                {
                    ID = 130,
                    App = TMApplication.Enf,
                    Region = ConfigRegion.China,
                    DBMList = new int[] { 13 },  //Only SingleMode
                    FBList = new int[] {  4, 5 },
                    Beams = new SensorBeamTypes[] {
                        SensorBeamTypes.AntennaType44_HighPower_WF2ES,
                        SensorBeamTypes.AntennaType45_HighPower_WF2ES}
                });

                configs.Add(131, new FWConfigPredefs
                {
                    ID = 131,
                    App = TMApplication.Enf,
                    Region = ConfigRegion.Turkey,
                    DBMList = new int[] { 13, 20 },
                    FBList = new int[] {  5 },
                    Beams = new SensorBeamTypes[] {
                        SensorBeamTypes.AntennaType44_HighPower_WF2ES,
                        SensorBeamTypes.AntennaType45_HighPower_WF2ES}
                });

                configs.Add(132, new FWConfigPredefs
                {
                    ID = 132,
                    App = TMApplication.Enf,
                    Region = ConfigRegion.Canada,
                    DBMList = new int[] { 13 },    //Only SingleMode
                    FBList = new int[] {  4, 5 },
                    Beams = new SensorBeamTypes[] {
                        SensorBeamTypes.AntennaType44_HighPower_WF2ES,
                        SensorBeamTypes.AntennaType45_HighPower_WF2ES}
                });

                // Key 133 mirrors key 33: FB 4 to 7 with the four ES and EN beams in the order 44
                // ES, 44 EN, 45 ES, 45 EN.
                configs.Add(133, new FWConfigPredefs    //Enf-ES + RedLightEnf-EN
                {
                    ID = 133,
                    App = TMApplication.RedLightEnf,
                    Region = ConfigRegion.EU,
                    DBMList = new int[] { 13, 20 },
                    FBList = new int[] {  4, 5, 6, 7 },
                    Beams = new SensorBeamTypes[] {
                        SensorBeamTypes.AntennaType44_HighPower_WF2ES,
                        SensorBeamTypes.AntennaType44_HighPower_WF2EN,
                        SensorBeamTypes.AntennaType45_HighPower_WF2ES,
                        SensorBeamTypes.AntennaType45_HighPower_WF2EN}
                });

                // Key 134 mirrors key 34, with FB 6, 7 and only the WF2EN beams.
                configs.Add(134, new FWConfigPredefs    //RedLightEnf-EN
                {
                    ID = 134,
                    App = TMApplication.Enf,
                    Region = ConfigRegion.EU,
                    DBMList = new int[] { 13, 20 },
                    FBList = new int[] {  6, 7 },
                    Beams = new SensorBeamTypes[] {
                        SensorBeamTypes.AntennaType44_HighPower_WF2EN,
                        SensorBeamTypes.AntennaType45_HighPower_WF2EN}
                });

                // Keys 135 to 142 repeat the FB 8 and WF1E entries 35 to 42. Only EU keys 135 and
                // 139 list DBMList 20, 13, and the rest list 13 alone.
                configs.Add(135, new FWConfigPredefs
                {
                    ID = 135,
                    App = TMApplication.Enf,
                    Region = ConfigRegion.EU,
                    DBMList = new int[] { 20, 13 },
                    FBList = new int[] {  8 },
                    Beams = new SensorBeamTypes[] {
                        SensorBeamTypes.AntennaType44_HighPower_WF1E,
                        SensorBeamTypes.AntennaType45_HighPower_WF1E}
                });

                configs.Add(136, new FWConfigPredefs
                {
                    ID = 136,
                    App = TMApplication.Enf,
                    Region = ConfigRegion.US,
                    DBMList = new int[] { 13 },
                    FBList = new int[] {  8 },
                    Beams = new SensorBeamTypes[] {
                        SensorBeamTypes.AntennaType44_HighPower_WF1E,
                        SensorBeamTypes.AntennaType45_HighPower_WF1E}
                });

                configs.Add(137, new FWConfigPredefs
                {
                    ID = 137,
                    App = TMApplication.Enf,
                    Region = ConfigRegion.Canada,
                    DBMList = new int[] { 13 },
                    FBList = new int[] {  8 },
                    Beams = new SensorBeamTypes[] {
                        SensorBeamTypes.AntennaType44_HighPower_WF1E,
                        SensorBeamTypes.AntennaType45_HighPower_WF1E}
                });

                configs.Add(138, new FWConfigPredefs
                {
                    ID = 138,
                    App = TMApplication.Enf,
                    Region = ConfigRegion.China,
                    DBMList = new int[] { 13 },
                    FBList = new int[] {  8 },
                    Beams = new SensorBeamTypes[] {
                        SensorBeamTypes.AntennaType44_HighPower_WF1E,
                        SensorBeamTypes.AntennaType45_HighPower_WF1E}
                });

                configs.Add(139, new FWConfigPredefs
                {
                    ID = 139,
                    App = TMApplication.RedLightEnf,
                    Region = ConfigRegion.EU,
                    DBMList = new int[] { 20, 13 },
                    FBList = new int[] {  8 },
                    Beams = new SensorBeamTypes[] {
                        SensorBeamTypes.AntennaType44_HighPower_WF1E,
                        SensorBeamTypes.AntennaType45_HighPower_WF1E}
                });

                configs.Add(140, new FWConfigPredefs
                {
                    ID = 140,
                    App = TMApplication.RedLightEnf,
                    Region = ConfigRegion.US,
                    DBMList = new int[] { 13 },
                    FBList = new int[] {  8 },
                    Beams = new SensorBeamTypes[] {
                        SensorBeamTypes.AntennaType44_HighPower_WF1E,
                        SensorBeamTypes.AntennaType45_HighPower_WF1E}
                });

                configs.Add(141, new FWConfigPredefs
                {
                    ID = 141,
                    App = TMApplication.RedLightEnf,
                    Region = ConfigRegion.Canada,
                    DBMList = new int[] { 13 },
                    FBList = new int[] {  8 },
                    Beams = new SensorBeamTypes[] {
                        SensorBeamTypes.AntennaType44_HighPower_WF1E,
                        SensorBeamTypes.AntennaType45_HighPower_WF1E}
                });

                configs.Add(142, new FWConfigPredefs
                {
                    ID = 142,
                    App = TMApplication.RedLightEnf,
                    Region = ConfigRegion.China,
                    DBMList = new int[] { 13 },
                    FBList = new int[] {  8 },
                    Beams = new SensorBeamTypes[] {
                        SensorBeamTypes.AntennaType44_HighPower_WF1E,
                        SensorBeamTypes.AntennaType45_HighPower_WF1E}
                });

                // Keys 143 to 145 mirror 43 to 45, the IS entries with FB order 0, 2, 1, 3. Key
                // 145 is the highest key in the 100 range.
                configs.Add(143, new FWConfigPredefs
                {
                    ID = 143,
                    App = TMApplication.IS,
                    Region = ConfigRegion.US,
                    DBMList = new int[] { 13, 20 },
                    FBList = new int[] {0, 2, 1, 3 },
                    Beams = new SensorBeamTypes[] {
                        SensorBeamTypes.AntennaType44_HighPower_WF1,
                        SensorBeamTypes.AntennaType45_HighPower_WF1,
                        SensorBeamTypes.AntennaType44_HighPower_WF2,
                        SensorBeamTypes.AntennaType45_HighPower_WF2}
                });

                configs.Add(144, new FWConfigPredefs
                {
                    ID = 144,
                    App = TMApplication.IS,
                    Region = ConfigRegion.Canada,
                    DBMList = new int[] { 13, 20 },
                    FBList = new int[] { 0, 2, 1, 3 },
                    Beams = new SensorBeamTypes[] {
                        SensorBeamTypes.AntennaType44_HighPower_WF1,
                        SensorBeamTypes.AntennaType45_HighPower_WF1,
                        SensorBeamTypes.AntennaType44_HighPower_WF2,
                        SensorBeamTypes.AntennaType45_HighPower_WF2}
                });

                // Key 145 mirrors China key 45. After it the keys jump to 501, and the table
                // defines no key between 146 and 500.
                configs.Add(145, new FWConfigPredefs
                {
                    ID = 145,
                    App = TMApplication.IS,
                    Region = ConfigRegion.China,
                    DBMList = new int[] { 13 },
                    FBList = new int[] { 0, 2, 1, 3 },
                    Beams = new SensorBeamTypes[] {
                        SensorBeamTypes.AntennaType44_HighPower_WF1,
                        SensorBeamTypes.AntennaType45_HighPower_WF1,
                        SensorBeamTypes.AntennaType44_HighPower_WF2,
                        SensorBeamTypes.AntennaType45_HighPower_WF2}
                });

                // Keys 501 and 502 are a third copy of keys 1 and 2, also equal to 101 and 102,
                // with ID set to the key. Like the other entries, they are separate objects with
                // their own arrays.
                configs.Add(501, new FWConfigPredefs
                {
                    ID = 501,
                    App = TMApplication.IS,
                    Region = ConfigRegion.EU,
                    DBMList = new int[] { 20, 13 },
                    FBList = new int[] { 0, 2, 1, 3 },
                    Beams = new SensorBeamTypes[] {
                        SensorBeamTypes.AntennaType44_HighPower_WF1,
                        SensorBeamTypes.AntennaType45_HighPower_WF1,
                        SensorBeamTypes.AntennaType44_HighPower_WF2,
                        SensorBeamTypes.AntennaType45_HighPower_WF2}
                });

                // Key 502 mirrors key 2 and key 102, so the FB order 2, 1, 0, 3 appears under
                // three keys with otherwise identical content.
                configs.Add(502, new FWConfigPredefs
                {
                    ID = 502,
                    App = TMApplication.IS,
                    Region = ConfigRegion.EU,
                    DBMList = new int[] { 20, 13 },
                    FBList = new int[] { 2, 1, 0, 3 },
                    Beams = new SensorBeamTypes[] {
                        SensorBeamTypes.AntennaType44_HighPower_WF1,
                        SensorBeamTypes.AntennaType45_HighPower_WF1,
                        SensorBeamTypes.AntennaType44_HighPower_WF2,
                        SensorBeamTypes.AntennaType45_HighPower_WF2}
                });
                // Publishes the 24 GHz table. The assignment copies only the reference, which is
                // why the next statement allocates a new dictionary instead of clearing this one:
                // clearing the shared instance would also empty RRFWConfigurations24GHz.
                RRFWConfigurations24GHz = configs;

                // A fresh dictionary starts the 76 GHz table. Keys 0 to 6 and 100 to 106 reappear
                // here with different contents, which Add allows because key uniqueness is checked
                // only within one dictionary instance.
                configs = new Dictionary<int, FWConfigPredefs>();

                // Key 0 combines both beams of antenna type 132, W1 first, with FB 1, 0, 2, 3, 4,
                // 5. The other entries split that set: those with the W1 beam list 1, 0, 2, 3, and
                // those with W0 list 4, 5. Unlike key 0 of the 24 GHz and T48 tables, Region here
                // is EU, and every entry of this table has Region EU and DBMList 20 alone.
                configs.Add(0, new FWConfigPredefs
                {
                    ID = 0,
                    App = TMApplication.IS,
                    Region = ConfigRegion.EU,
                    DBMList = new int[] { 20 },
                    FBList = new int[] { 1, 0, 2, 3, 4, 5 },
                    Beams = new SensorBeamTypes[] {
                        SensorBeamTypes.AntennaType132_W1,
                        SensorBeamTypes.AntennaType132_W0}
                });
                // Key 1 holds the W1 beam with FB 1, 0, 2, 3. The trailing comma after the last
                // beam is accepted by C# inside an array initializer, and the array still has
                // exactly one element.
                configs.Add(1, new FWConfigPredefs
                {
                    ID = 1,
                    App = TMApplication.IS,
                    Region = ConfigRegion.EU,
                    DBMList = new int[] { 20 },
                    FBList = new int[] { 1, 0, 2, 3 },
                    Beams = new SensorBeamTypes[] {
                        SensorBeamTypes.AntennaType132_W1,
                        }
                });
                // Key 2 is the W0 counterpart, with FB 4 and 5. None of the W0 entries lists FB 0
                // to 3, and none of the W1 entries lists 4 or 5.
                configs.Add(2, new FWConfigPredefs
                {
                    ID = 2,
                    App = TMApplication.IS,
                    Region = ConfigRegion.EU,
                    DBMList = new int[] { 20 },
                    FBList = new int[] { 4, 5 },
                    Beams = new SensorBeamTypes[] {
                        SensorBeamTypes.AntennaType132_W0,
                        }
                });
                // Key 3 equals key 1 in every field except ID: IS, EU, W1, FB 1, 0, 2, 3.
                configs.Add(3, new FWConfigPredefs
                {
                    ID = 3,
                    App = TMApplication.IS,
                    Region = ConfigRegion.EU,
                    DBMList = new int[] { 20 },
                    FBList = new int[] { 1, 0, 2, 3 },
                    Beams = new SensorBeamTypes[] {
                        SensorBeamTypes.AntennaType132_W1,
                        }
                });

                // Key 4 is the HW entry and uses the same W1 beam and FB order as IS keys 1 and 3.
                // This table has no HW entry for the W0 beam.
                configs.Add(4, new FWConfigPredefs
                {
                    ID = 4,
                    App = TMApplication.HW,
                    Region = ConfigRegion.EU,
                    DBMList = new int[] { 20 },
                    FBList = new int[] { 1, 0, 2, 3 },
                    Beams = new SensorBeamTypes[] {
                        SensorBeamTypes.AntennaType132_W1,
                        }
                });


                // Key 5 gives Enf the W1 beam with FB 1, 0, 2, 3. Key 6 gives it the W0 beam with
                // 4, 5, so Enf is the only non-IS application that has both beams here.
                configs.Add(5, new FWConfigPredefs
                {
                    ID = 5,
                    App = TMApplication.Enf,
                    Region = ConfigRegion.EU,
                    DBMList = new int[] { 20 },
                    FBList = new int[] { 1, 0, 2, 3 },
                    Beams = new SensorBeamTypes[] {
                        SensorBeamTypes.AntennaType132_W1,
                        }
                });
                // Key 6, Enf with W0, has the same lists as IS key 2.
                configs.Add(6, new FWConfigPredefs
                {
                    ID = 6,
                    App = TMApplication.Enf,
                    Region = ConfigRegion.EU,
                    DBMList = new int[] { 20 },
                    FBList = new int[] { 4, 5 },
                    Beams = new SensorBeamTypes[] {
                        SensorBeamTypes.AntennaType132_W0,
                        }
                });

                // Keys 101 to 106 repeat keys 1 to 6 one for one, with ID equal to the key: 101
                // mirrors 1, 102 mirrors 2, and so on up to 106 for Enf with W0.
                configs.Add(101, new FWConfigPredefs
                {
                    ID = 101,
                    App = TMApplication.IS,
                    Region = ConfigRegion.EU,
                    DBMList = new int[] { 20 },
                    FBList = new int[] { 1, 0, 2, 3 },
                    Beams = new SensorBeamTypes[] {
                        SensorBeamTypes.AntennaType132_W1,
                        }
                });
                // Key 102 mirrors key 2, the W0 beam with FB 4, 5.
                configs.Add(102, new FWConfigPredefs
                {
                    ID = 102,
                    App = TMApplication.IS,
                    Region = ConfigRegion.EU,
                    DBMList = new int[] { 20 },
                    FBList = new int[] { 4, 5 },
                    Beams = new SensorBeamTypes[] {
                        SensorBeamTypes.AntennaType132_W0,
                        }
                });

                // Key 103 mirrors key 3, itself a copy of key 1, so keys 1, 3, 101 and 103 share
                // content apart from ID.
                configs.Add(103, new FWConfigPredefs
                {
                    ID = 103,
                    App = TMApplication.IS,
                    Region = ConfigRegion.EU,
                    DBMList = new int[] { 20 },
                    FBList = new int[] { 1, 0, 2, 3 },
                    Beams = new SensorBeamTypes[] {
                        SensorBeamTypes.AntennaType132_W1,
                        }
                });

                // Key 104 mirrors HW key 4.
                configs.Add(104, new FWConfigPredefs
                {
                    ID = 104,
                    App = TMApplication.HW,
                    Region = ConfigRegion.EU,
                    DBMList = new int[] { 20 },
                    FBList = new int[] { 1, 0, 2, 3 },
                    Beams = new SensorBeamTypes[] {
                        SensorBeamTypes.AntennaType132_W1,
                        }
                });

                // Key 105 mirrors Enf key 5.
                configs.Add(105, new FWConfigPredefs
                {
                    ID = 105,
                    App = TMApplication.Enf,
                    Region = ConfigRegion.EU,
                    DBMList = new int[] { 20 },
                    FBList = new int[] { 1, 0, 2, 3 },
                    Beams = new SensorBeamTypes[] {
                        SensorBeamTypes.AntennaType132_W1,
                        }
                });

                // Key 106 mirrors Enf key 6.
                configs.Add(106, new FWConfigPredefs
                {
                    ID = 106,
                    App = TMApplication.Enf,
                    Region = ConfigRegion.EU,
                    DBMList = new int[] { 20 },
                    FBList = new int[] { 4, 5 },
                    Beams = new SensorBeamTypes[] {
                        SensorBeamTypes.AntennaType132_W0,
                        }
                });

                // Key 201 is another IS W1 entry with FB 1, 0, 2, 3. Keys are added here in the
                // order 201, 401, 402, 100, 200, 202, 203, not in numeric order, so entries should
                // be reached by key rather than by position in the dictionary.
                configs.Add(201, new FWConfigPredefs
                {
                    ID = 201,
                    App = TMApplication.IS,
                    Region = ConfigRegion.EU,
                    DBMList = new int[] { 20 },
                    FBList = new int[] { 1, 0, 2, 3 },
                    Beams = new SensorBeamTypes[] {
                        SensorBeamTypes.AntennaType132_W1,
                        }
                });

                // Key 401 holds the same lists as key 201.
                configs.Add(401, new FWConfigPredefs
                {
                    ID = 401,
                    App = TMApplication.IS,
                    Region = ConfigRegion.EU,
                    DBMList = new int[] { 20 },
                    FBList = new int[] { 1, 0, 2, 3 },
                    Beams = new SensorBeamTypes[] {
                        SensorBeamTypes.AntennaType132_W1,
                        }
                });

                // Key 402 is the W0 entry with FB 4, 5, the same lists as key 2.
                configs.Add(402, new FWConfigPredefs
                {
                    ID = 402,
                    App = TMApplication.IS,
                    Region = ConfigRegion.EU,
                    DBMList = new int[] { 20 },
                    FBList = new int[] { 4, 5 },
                    Beams = new SensorBeamTypes[] {
                        SensorBeamTypes.AntennaType132_W0,
                        }
                });

                // Key 100 is added after 402. Unlike key 0 it holds only the W1 beam with four FB
                // values, so the 100 key does not repeat the combined key-0 entry.
                configs.Add(100, new FWConfigPredefs
                {
                    ID = 100,
                    App = TMApplication.IS,
                    Region = ConfigRegion.EU,
                    DBMList = new int[] { 20 },
                    FBList = new int[] { 1, 0, 2, 3 },
                    Beams = new SensorBeamTypes[] {
                        SensorBeamTypes.AntennaType132_W1,
                        }
                });

                // Key 200 equals key 100 apart from ID.
                configs.Add(200, new FWConfigPredefs
                {
                    ID = 200,
                    App = TMApplication.IS,
                    Region = ConfigRegion.EU,
                    DBMList = new int[] { 20 },
                    FBList = new int[] { 1, 0, 2, 3 },
                    Beams = new SensorBeamTypes[] {
                        SensorBeamTypes.AntennaType132_W1,
                        }
                });

                // Keys 202 and 203 are both IS W0 entries with FB 4, 5 and differ only in ID.
                configs.Add(202, new FWConfigPredefs
                {
                    ID = 202,
                    App = TMApplication.IS,
                    Region = ConfigRegion.EU,
                    DBMList = new int[] { 20 },
                    FBList = new int[] { 4, 5 },
                    Beams = new SensorBeamTypes[] {
                        SensorBeamTypes.AntennaType132_W0,
                        }
                });

                // Key 203 is the last 76 GHz entry.
                configs.Add(203, new FWConfigPredefs
                {
                    ID = 203,
                    App = TMApplication.IS,
                    Region = ConfigRegion.EU,
                    DBMList = new int[] { 20 },
                    FBList = new int[] { 4, 5 },
                    Beams = new SensorBeamTypes[] {
                        SensorBeamTypes.AntennaType132_W0,
                        }
                });

                // Publishes the 76 GHz table. The 24 GHz table assigned earlier keeps its own
                // instance.
                RRFWConfigurations76GHz = configs;

                // A fresh dictionary starts the T48 table, which adds two full copies of its base
                // block later on, under keys 100 to 131 and 200 to 231.
                configs = new Dictionary<int, FWConfigPredefs>();

                // Key 0, with Region Unknown, lists FB 0, 2, 1, 3, 4 and three beams: the plain
                // HighPower beam, W1 and W2. Every T48 entry lists DBMList with 13 first, either
                // 13, 20 or 13 alone, which is the reverse of most 24 GHz entries. The W6 beam
                // used by later entries is not part of key 0.
                configs.Add(0, new FWConfigPredefs
                {
                    ID = 0,
                    App = TMApplication.IS,
                    Region = ConfigRegion.Unknown,
                    DBMList = new int[] { 13, 20 },
                    FBList = new int[] { 0, 2, 1, 3, 4 },
                    Beams = new SensorBeamTypes[] {
                        SensorBeamTypes.AntennaType48_HighPower,
                        SensorBeamTypes.AntennaType48_HighPower_W1,
                        SensorBeamTypes.AntennaType48_HighPower_W2}
                });

                // Key 1 is the only T48 entry, together with its copies 101 and 201, that lists
                // the W1 beam before the plain HighPower beam. Its FB order, 3, 0, 1, 2, is also
                // the only one that starts with 3.
                configs.Add(1, new FWConfigPredefs
                {
                    ID = 1,
                    App = TMApplication.IS,
                    Region = ConfigRegion.EU,
                    DBMList = new int[] { 13, 20 },
                    FBList = new int[] { 3, 0, 1, 2 },
                    Beams = new SensorBeamTypes[] {
                        SensorBeamTypes.AntennaType48_HighPower_W1,
                        SensorBeamTypes.AntennaType48_HighPower}
                });

                // Key 2 uses FB 0, 1, 3, 2 with the plain beam first. The same order appears in
                // China key 5 and HW keys 9 and 11.
                configs.Add(2, new FWConfigPredefs
                {
                    ID = 2,
                    App = TMApplication.IS,
                    Region = ConfigRegion.EU,
                    DBMList = new int[] { 13, 20 },
                    FBList = new int[] { 0, 1, 3, 2 },
                    Beams = new SensorBeamTypes[] {
                        SensorBeamTypes.AntennaType48_HighPower,
                        SensorBeamTypes.AntennaType48_HighPower_W1}
                });

                // Key 3 lists FB 2, 0, 1, 3. The US and Canada IS entries come in pairs, 3 with 4
                // and 7 with 8, that differ only in FB order: 2, 0, 1, 3 against 0, 1, 2, 3.
                configs.Add(3, new FWConfigPredefs
                {
                    ID = 3,
                    App = TMApplication.IS,
                    Region = ConfigRegion.US,
                    DBMList = new int[] { 13, 20 },
                    FBList = new int[] {  2, 0, 1, 3 },
                    Beams = new SensorBeamTypes[] {
                        SensorBeamTypes.AntennaType48_HighPower,
                        SensorBeamTypes.AntennaType48_HighPower_W1}
                });

                // Key 4 uses FB in ascending order, 0, 1, 2, 3. This order also appears in Canada
                // key 8 and in the lite-beam entries 32 and 33.
                configs.Add(4, new FWConfigPredefs
                {
                    ID = 4,
                    App = TMApplication.IS,
                    Region = ConfigRegion.US,
                    DBMList = new int[] { 13, 20 },
                    FBList = new int[] {  0, 1, 2, 3 },
                    Beams = new SensorBeamTypes[] {
                        SensorBeamTypes.AntennaType48_HighPower,
                        SensorBeamTypes.AntennaType48_HighPower_W1}
                });

                // Key 5 is the IS China entry. Like every China entry in this table, it lists
                // DBMList 13 alone.
                configs.Add(5, new FWConfigPredefs
                {
                    ID = 5,
                    App = TMApplication.IS,
                    Region = ConfigRegion.China,
                    DBMList = new int[] { 13 },
                    FBList = new int[] {  0, 1, 3, 2 },
                    Beams = new SensorBeamTypes[] {
                        SensorBeamTypes.AntennaType48_HighPower,
                        SensorBeamTypes.AntennaType48_HighPower_W1}
                });

                // Key 6 gives Turkey FB 1 and 6 with the plain beam and W6. Every T48 entry that
                // lists FB 6 includes the W6 beam, and key 6 and HW key 12 are the only IS or HW
                // entries that use W6.
                configs.Add(6, new FWConfigPredefs
                {
                    ID = 6,
                    App = TMApplication.IS,
                    Region = ConfigRegion.Turkey,
                    DBMList = new int[] { 13, 20 },
                    FBList = new int[] {  1, 6 },
                    Beams = new SensorBeamTypes[] {
                        SensorBeamTypes.AntennaType48_HighPower,
                        SensorBeamTypes.AntennaType48_HighPower_W6}
                });

                // Key 7 equals key 3 apart from Region Canada.
                configs.Add(7, new FWConfigPredefs
                {
                    ID = 7,
                    App = TMApplication.IS,
                    Region = ConfigRegion.Canada,
                    DBMList = new int[] { 13, 20 },
                    FBList = new int[] {  2, 0, 1, 3 },
                    Beams = new SensorBeamTypes[] {
                        SensorBeamTypes.AntennaType48_HighPower,
                        SensorBeamTypes.AntennaType48_HighPower_W1}
                });

                // Key 8 equals key 4 apart from Region Canada.
                configs.Add(8, new FWConfigPredefs
                {
                    ID = 8,
                    App = TMApplication.IS,
                    Region = ConfigRegion.Canada,
                    DBMList = new int[] { 13, 20 },
                    FBList = new int[] {  0, 1, 2, 3 },
                    Beams = new SensorBeamTypes[] {
                        SensorBeamTypes.AntennaType48_HighPower,
                        SensorBeamTypes.AntennaType48_HighPower_W1}
                });

                // Keys 9 to 13 give HW one entry per region, reusing the lists of IS keys 2, 3, 5,
                // 6 and 7 in that order.
                configs.Add(9, new FWConfigPredefs
                {
                    ID = 9,
                    App = TMApplication.HW,
                    Region = ConfigRegion.EU,
                    DBMList = new int[] { 13, 20 },
                    FBList = new int[] {  0, 1, 3, 2 },
                    Beams = new SensorBeamTypes[] {
                        SensorBeamTypes.AntennaType48_HighPower,
                        SensorBeamTypes.AntennaType48_HighPower_W1}
                });

                // Key 10, HW for the US, matches IS key 3 with FB 2, 0, 1, 3. HW has no
                // ascending-order US variant like IS key 4.
                configs.Add(10, new FWConfigPredefs
                {
                    ID = 10,
                    App = TMApplication.HW,
                    Region = ConfigRegion.US,
                    DBMList = new int[] { 13, 20 },
                    FBList = new int[] {  2, 0, 1, 3 },
                    Beams = new SensorBeamTypes[] {
                        SensorBeamTypes.AntennaType48_HighPower,
                        SensorBeamTypes.AntennaType48_HighPower_W1}
                });

                // Key 11, HW for China, keeps DBMList 13 alone and FB 0, 1, 3, 2.
                configs.Add(11, new FWConfigPredefs
                {
                    ID = 11,
                    App = TMApplication.HW,
                    Region = ConfigRegion.China,
                    DBMList = new int[] { 13 },
                    FBList = new int[] {  0, 1, 3, 2 },
                    Beams = new SensorBeamTypes[] {
                        SensorBeamTypes.AntennaType48_HighPower,
                        SensorBeamTypes.AntennaType48_HighPower_W1}
                });

                // Key 12 copies Turkey key 6 for HW, including the FB 1, 6 pair and the W6 beam.
                configs.Add(12, new FWConfigPredefs
                {
                    ID = 12,
                    App = TMApplication.HW,
                    Region = ConfigRegion.Turkey,
                    DBMList = new int[] { 13, 20 },
                    FBList = new int[] {  1, 6 },
                    Beams = new SensorBeamTypes[] {
                        SensorBeamTypes.AntennaType48_HighPower,
                        SensorBeamTypes.AntennaType48_HighPower_W6}
                });

                // Key 13 copies key 10 with Region Canada.
                configs.Add(13, new FWConfigPredefs
                {
                    ID = 13,
                    App = TMApplication.HW,
                    Region = ConfigRegion.Canada,
                    DBMList = new int[] { 13, 20 },
                    FBList = new int[] {  2, 0, 1, 3 },
                    Beams = new SensorBeamTypes[] {
                        SensorBeamTypes.AntennaType48_HighPower,
                        SensorBeamTypes.AntennaType48_HighPower_W1}
                });

                // From key 14 on, the Enf and RedLightEnf entries use the W2 and W6 beams with FB
                // drawn from 4, 5 and 6. Keys 14 and 15 are identical apart from ID, as are 16 and
                // 17, and 21 and 22.
                configs.Add(14, new FWConfigPredefs
                {
                    ID = 14,
                    App = TMApplication.Enf,
                    Region = ConfigRegion.EU,
                    DBMList = new int[] { 13, 20 },
                    FBList = new int[] {  4, 5, 6 },
                    Beams = new SensorBeamTypes[] {
                        SensorBeamTypes.AntennaType48_HighPower_W2,
                        SensorBeamTypes.AntennaType48_HighPower_W6}
                });

                configs.Add(15, new FWConfigPredefs
                {
                    ID = 15,
                    App = TMApplication.Enf,
                    Region = ConfigRegion.EU,
                    DBMList = new int[] { 13, 20 },
                    FBList = new int[] {  4, 5, 6 },
                    Beams = new SensorBeamTypes[] {
                        SensorBeamTypes.AntennaType48_HighPower_W2,
                        SensorBeamTypes.AntennaType48_HighPower_W6}
                });

                // Keys 16 and 17 are the US Enf entries and have identical content. In the Enf and
                // RedLightEnf entries, US, China and Canada carry DBMList 13 alone, while EU and
                // Turkey list 13, 20.
                configs.Add(16, new FWConfigPredefs
                {
                    ID = 16,
                    App = TMApplication.Enf,
                    Region = ConfigRegion.US,
                    DBMList = new int[] { 13 },    //Only SingleMode
                    FBList = new int[] {4, 5, 6 },
                    Beams = new SensorBeamTypes[] {
                        SensorBeamTypes.AntennaType48_HighPower_W2,
                        SensorBeamTypes.AntennaType48_HighPower_W6}
                });

                configs.Add(17, new FWConfigPredefs
                {
                    ID = 17,
                    App = TMApplication.Enf,
                    Region = ConfigRegion.US,
                    DBMList = new int[] { 13 },    //Only SingleMode
                    FBList = new int[] {4, 5, 6 },
                    Beams = new SensorBeamTypes[] {
                        SensorBeamTypes.AntennaType48_HighPower_W2,
                        SensorBeamTypes.AntennaType48_HighPower_W6}
                });

                // Key 18 is the Enf China entry, with DBMList 13 and FB 4, 5, 6.
                configs.Add(18, new FWConfigPredefs
                {
                    ID = 18,
                    App = TMApplication.Enf,
                    Region = ConfigRegion.China,
                    DBMList = new int[] { 13 },  //Only SingleMode
                    FBList = new int[] {  4, 5, 6 },
                    Beams = new SensorBeamTypes[] {
                        SensorBeamTypes.AntennaType48_HighPower_W2,
                        SensorBeamTypes.AntennaType48_HighPower_W6}
                });

                // The keys jump from 18 to 20: this table has no key 19, and likewise no 119 or
                // 219 in the copies. Key 20 is one of two T48 entries with a single beam, W6, and
                // a single FB value, 6. The other is RedLightEnf key 26.
                configs.Add(20, new FWConfigPredefs
                {
                    ID = 20,
                    App = TMApplication.Enf,
                    Region = ConfigRegion.Turkey,
                    DBMList = new int[] { 13, 20 },
                    FBList = new int[] {  6 },
                    Beams = new SensorBeamTypes[] {
                        SensorBeamTypes.AntennaType48_HighPower_W6}
                });

                // Keys 21 and 22 are the Canada Enf entries, both identical to US keys 16 and 17
                // apart from Region and ID.
                configs.Add(21, new FWConfigPredefs
                {
                    ID = 21,
                    App = TMApplication.Enf,
                    Region = ConfigRegion.Canada,
                    DBMList = new int[] { 13 },    //Only SingleMode
                    FBList = new int[] {  4, 5, 6 },
                    Beams = new SensorBeamTypes[] {
                        SensorBeamTypes.AntennaType48_HighPower_W2,
                        SensorBeamTypes.AntennaType48_HighPower_W6}
                });

                configs.Add(22, new FWConfigPredefs
                {
                    ID = 22,
                    App = TMApplication.Enf,
                    Region = ConfigRegion.Canada,
                    DBMList = new int[] { 13 },    //Only SingleMode
                    FBList = new int[] {  4, 5, 6 },
                    Beams = new SensorBeamTypes[] {
                        SensorBeamTypes.AntennaType48_HighPower_W2,
                        SensorBeamTypes.AntennaType48_HighPower_W6}
                });

                // Key 23 has the same lists as Enf EU key 14 but App RedLightEnf. The RedLightEnf
                // entries 23 to 27 follow the Enf region layout, with one entry per region.
                configs.Add(23, new FWConfigPredefs       //Enf-ES + RedLightEnf-EN
                {
                    ID = 23,
                    App = TMApplication.RedLightEnf,
                    Region = ConfigRegion.EU,
                    DBMList = new int[] { 13, 20 },
                    FBList = new int[] {  4, 5, 6 },
                    Beams = new SensorBeamTypes[] {
                        SensorBeamTypes.AntennaType48_HighPower_W2,
                        SensorBeamTypes.AntennaType48_HighPower_W6}
                });

                // Key 24 is the RedLightEnf US entry, with DBMList 13 alone and FB 4, 5, 6.
                configs.Add(24, new FWConfigPredefs       //RedLightEnf-EN
                {
                    ID = 24,
                    App = TMApplication.RedLightEnf,
                    Region = ConfigRegion.US,
                    DBMList = new int[] { 13 },
                    FBList = new int[] {  4, 5, 6 },
                    Beams = new SensorBeamTypes[] {
                        SensorBeamTypes.AntennaType48_HighPower_W2,
                        SensorBeamTypes.AntennaType48_HighPower_W6}
                });

                // Key 25 is the RedLightEnf China entry and matches key 24 apart from Region.
                configs.Add(25, new FWConfigPredefs
                {
                    ID = 25,
                    App = TMApplication.RedLightEnf,
                    Region = ConfigRegion.China,
                    DBMList = new int[] { 13 },
                    FBList = new int[] {  4, 5, 6 },
                    Beams = new SensorBeamTypes[] {
                        SensorBeamTypes.AntennaType48_HighPower_W2,
                        SensorBeamTypes.AntennaType48_HighPower_W6}
                });

                // Key 26 is the single-beam Turkey entry for RedLightEnf, matching Enf key 20: W6
                // with FB 6.
                configs.Add(26, new FWConfigPredefs
                {
                    ID = 26,
                    App = TMApplication.RedLightEnf,
                    Region = ConfigRegion.Turkey,
                    DBMList = new int[] { 13, 20 },
                    FBList = new int[] {  6 },
                    Beams = new SensorBeamTypes[] {
                        SensorBeamTypes.AntennaType48_HighPower_W6}
                });

                // Key 27 is the RedLightEnf Canada entry and matches keys 24 and 25 apart from
                // Region.
                configs.Add(27, new FWConfigPredefs
                {
                    ID = 27,
                    App = TMApplication.RedLightEnf,
                    Region = ConfigRegion.Canada,
                    DBMList = new int[] { 13 },    //Only SingleMode
                    FBList = new int[] {  4, 5, 6 },
                    Beams = new SensorBeamTypes[] {
                        SensorBeamTypes.AntennaType48_HighPower_W2,
                        SensorBeamTypes.AntennaType48_HighPower_W6}
                });

                // Keys 28 to 31 repeat 23, 24, 25 and 27 with FBList rotated to 5, 6, 4. Turkey
                // has no counterpart in this rotated set. Key 28 keeps the EU DBMList 13, 20.
                configs.Add(28, new FWConfigPredefs       //Enf-ES + RedLightEnf-EN
                {
                    ID = 28,
                    App = TMApplication.RedLightEnf,
                    Region = ConfigRegion.EU,
                    DBMList = new int[] { 13, 20 },
                    FBList = new int[] {  5, 6, 4 },
                    Beams = new SensorBeamTypes[] {
                        SensorBeamTypes.AntennaType48_HighPower_W2,
                        SensorBeamTypes.AntennaType48_HighPower_W6}
                });

                // Key 29 is the US entry of the rotated set, with DBMList 13 and FB 5, 6, 4.
                configs.Add(29, new FWConfigPredefs       //RedLightEnf-EN
                {
                    ID = 29,
                    App = TMApplication.RedLightEnf,
                    Region = ConfigRegion.US,
                    DBMList = new int[] { 13 },
                    FBList = new int[] {  5, 6, 4 },
                    Beams = new SensorBeamTypes[] {
                        SensorBeamTypes.AntennaType48_HighPower_W2,
                        SensorBeamTypes.AntennaType48_HighPower_W6}
                });

                // Key 30 is the China entry of the rotated set and matches key 29 apart from
                // Region.
                configs.Add(30, new FWConfigPredefs
                {
                    ID = 30,
                    App = TMApplication.RedLightEnf,
                    Region = ConfigRegion.China,
                    DBMList = new int[] { 13 },
                    FBList = new int[] {  5, 6, 4 },
                    Beams = new SensorBeamTypes[] {
                        SensorBeamTypes.AntennaType48_HighPower_W2,
                        SensorBeamTypes.AntennaType48_HighPower_W6}
                });

                // Key 31 is the Canada entry of the rotated set and the last entry of the base
                // block that the 100 and 200 copies reproduce.
                configs.Add(31, new FWConfigPredefs
                {
                    ID = 31,
                    App = TMApplication.RedLightEnf,
                    Region = ConfigRegion.Canada,
                    DBMList = new int[] { 13 },    //Only SingleMode
                    FBList = new int[] {  5, 6, 4 },
                    Beams = new SensorBeamTypes[] {
                        SensorBeamTypes.AntennaType48_HighPower_W2,
                        SensorBeamTypes.AntennaType48_HighPower_W6}
                });


                //***************************BSD**************************
                configs.Add(32, new FWConfigPredefs
                {
                    ID = 32,
                    App = TMApplication.IS,
                    Region = ConfigRegion.US,
                    DBMList = new int[] { 13, 20 },
                    FBList = new int[] { 0, 1, 2, 3 }, //Mode 1 => 0, Mode 2 => 1, Mode 3 => 2, Mode 16 => 3,
                    Beams = new SensorBeamTypes[] {
                        SensorBeamTypes.AntennaType48lite_HighPower_W0,
                        SensorBeamTypes.AntennaType48lite_HighPower_W1}
                });

                // Keys 32 and 33 use the lite variant of antenna type 48, beams W0 and W1, with FB
                // 0 to 3 in ascending order. They are the only T48 entries with these beams, and
                // neither has a copy in the 100 or 200 range. Key 33 is the Canada twin of US key
                // 32.
                configs.Add(33, new FWConfigPredefs
                {
                    ID = 33,
                    App = TMApplication.IS,
                    Region = ConfigRegion.Canada,
                    DBMList = new int[] { 13, 20 }, // BeamForming: 20 (1), SingleMode: 13 (0)
                    FBList = new int[] { 0, 1, 2, 3 },
                    Beams = new SensorBeamTypes[] {
                        SensorBeamTypes.AntennaType48lite_HighPower_W0,
                        SensorBeamTypes.AntennaType48lite_HighPower_W1}
                });
                //*******************************************************
                //******************************BFD**************************
                configs.Add(100, new FWConfigPredefs
                {
                    ID = 0,
                    App = TMApplication.IS,
                    Region = ConfigRegion.Unknown,
                    DBMList = new int[] { 13, 20 },
                    FBList = new int[] { 0, 2, 1, 3, 4 },
                    Beams = new SensorBeamTypes[] {
                        SensorBeamTypes.AntennaType48_HighPower,
                        SensorBeamTypes.AntennaType48_HighPower_W1,
                        SensorBeamTypes.AntennaType48_HighPower_W2}
                });

                // Keys 100 to 131 copy keys 0 to 31 list for list. Unlike the 24 GHz copies, their
                // ID field keeps the base value: key 101 has ID 1, and key 131 has ID 31. An entry
                // read through keys 1, 101 or 201 therefore reports the same ID, and only the
                // dictionary key tells the three apart.
                configs.Add(101, new FWConfigPredefs
                {
                    ID = 1,
                    App = TMApplication.IS,
                    Region = ConfigRegion.EU,
                    DBMList = new int[] { 13, 20 },
                    FBList = new int[] { 3, 0, 1, 2 },
                    Beams = new SensorBeamTypes[] {
                        SensorBeamTypes.AntennaType48_HighPower_W1,
                        SensorBeamTypes.AntennaType48_HighPower}
                });

                // Key 102 carries ID 2 and the lists of key 2, FB 0, 1, 3, 2.
                configs.Add(102, new FWConfigPredefs
                {
                    ID = 2,
                    App = TMApplication.IS,
                    Region = ConfigRegion.EU,
                    DBMList = new int[] { 13, 20 },
                    FBList = new int[] { 0, 1, 3, 2 },
                    Beams = new SensorBeamTypes[] {
                        SensorBeamTypes.AntennaType48_HighPower,
                        SensorBeamTypes.AntennaType48_HighPower_W1}
                });
                // Key 103 carries ID 3 and FB 2, 0, 1, 3, the same as base key 3.
                configs.Add(103, new FWConfigPredefs
                {
                    ID = 3,
                    App = TMApplication.IS,
                    Region = ConfigRegion.US,
                    DBMList = new int[] { 13, 20 },
                    FBList = new int[] {  2, 0, 1, 3 },
                    Beams = new SensorBeamTypes[] {
                        SensorBeamTypes.AntennaType48_HighPower,
                        SensorBeamTypes.AntennaType48_HighPower_W1}
                });

                // Key 104 carries ID 4 and the ascending FB order of base key 4.
                configs.Add(104, new FWConfigPredefs
                {
                    ID = 4,
                    App = TMApplication.IS,
                    Region = ConfigRegion.US,
                    DBMList = new int[] { 13, 20 },
                    FBList = new int[] {  0, 1, 2, 3 },
                    Beams = new SensorBeamTypes[] {
                        SensorBeamTypes.AntennaType48_HighPower,
                        SensorBeamTypes.AntennaType48_HighPower_W1}
                });

                // Key 105, ID 5, is the China copy with DBMList 13 alone.
                configs.Add(105, new FWConfigPredefs
                {
                    ID = 5,
                    App = TMApplication.IS,
                    Region = ConfigRegion.China,
                    DBMList = new int[] { 13 },
                    FBList = new int[] { 0, 1, 3, 2 },
                    Beams = new SensorBeamTypes[] {
                        SensorBeamTypes.AntennaType48_HighPower,
                        SensorBeamTypes.AntennaType48_HighPower_W1}
                });

                // Key 106, ID 6, copies the Turkey entry with FB 1, 6 and the W6 beam.
                configs.Add(106, new FWConfigPredefs
                {
                    ID = 6,
                    App = TMApplication.IS,
                    Region = ConfigRegion.Turkey,
                    DBMList = new int[] { 13, 20 },
                    FBList = new int[] {  1, 6 },
                    Beams = new SensorBeamTypes[] {
                        SensorBeamTypes.AntennaType48_HighPower,
                        SensorBeamTypes.AntennaType48_HighPower_W6}
                });

                // Key 107, ID 7, copies the Canada entry with FB 2, 0, 1, 3.
                configs.Add(107, new FWConfigPredefs
                {
                    ID = 7,
                    App = TMApplication.IS,
                    Region = ConfigRegion.Canada,
                    DBMList = new int[] { 13, 20 },
                    FBList = new int[] {  2, 0, 1, 3 },
                    Beams = new SensorBeamTypes[] {
                        SensorBeamTypes.AntennaType48_HighPower,
                        SensorBeamTypes.AntennaType48_HighPower_W1}
                });

                // Key 108, ID 8, copies the Canada entry with ascending FB order.
                configs.Add(108, new FWConfigPredefs
                {
                    ID = 8,
                    App = TMApplication.IS,
                    Region = ConfigRegion.Canada,
                    DBMList = new int[] { 13, 20 },
                    FBList = new int[] {  0, 1, 2, 3 },
                    Beams = new SensorBeamTypes[] {
                        SensorBeamTypes.AntennaType48_HighPower,
                        SensorBeamTypes.AntennaType48_HighPower_W1}
                });

                // Keys 109 to 113 copy the HW entries 9 to 13, with IDs 9 to 13.
                configs.Add(109, new FWConfigPredefs
                {
                    ID = 9,
                    App = TMApplication.HW,
                    Region = ConfigRegion.EU,
                    DBMList = new int[] { 13, 20 },
                    FBList = new int[] {  0, 1, 3, 2 },
                    Beams = new SensorBeamTypes[] {
                        SensorBeamTypes.AntennaType48_HighPower,
                        SensorBeamTypes.AntennaType48_HighPower_W1}
                });

                configs.Add(110, new FWConfigPredefs
                {
                    ID = 10,
                    App = TMApplication.HW,
                    Region = ConfigRegion.US,
                    DBMList = new int[] { 13, 20 },
                    FBList = new int[] {  2, 0, 1, 3 },
                    Beams = new SensorBeamTypes[] {
                        SensorBeamTypes.AntennaType48_HighPower,
                        SensorBeamTypes.AntennaType48_HighPower_W1}
                });

                configs.Add(111, new FWConfigPredefs
                {
                    ID = 11,
                    App = TMApplication.HW,
                    Region = ConfigRegion.China,
                    DBMList = new int[] { 13 },
                    FBList = new int[] {  0, 1, 3, 2 },
                    Beams = new SensorBeamTypes[] {
                        SensorBeamTypes.AntennaType48_HighPower,
                        SensorBeamTypes.AntennaType48_HighPower_W1}
                });

                configs.Add(112, new FWConfigPredefs
                {
                    ID = 12,
                    App = TMApplication.HW,
                    Region = ConfigRegion.Turkey,
                    DBMList = new int[] { 13, 20 },
                    FBList = new int[] {  1, 6 },
                    Beams = new SensorBeamTypes[] {
                        SensorBeamTypes.AntennaType48_HighPower,
                        SensorBeamTypes.AntennaType48_HighPower_W6}
                });

                configs.Add(113, new FWConfigPredefs
                {
                    ID = 13,
                    App = TMApplication.HW,
                    Region = ConfigRegion.Canada,
                    DBMList = new int[] { 13, 20 },
                    FBList = new int[] {  2, 0, 1, 3 },
                    Beams = new SensorBeamTypes[] {
                        SensorBeamTypes.AntennaType48_HighPower,
                        SensorBeamTypes.AntennaType48_HighPower_W1}
                });

                // Keys 114 to 122 copy the Enf entries, with IDs 14 to 22 and the same W2/W6
                // lists.
                configs.Add(114, new FWConfigPredefs
                {
                    ID = 14,
                    App = TMApplication.Enf,
                    Region = ConfigRegion.EU,
                    DBMList = new int[] { 13, 20 },
                    FBList = new int[] {  4, 5, 6 },
                    Beams = new SensorBeamTypes[] {
                        SensorBeamTypes.AntennaType48_HighPower_W2,
                        SensorBeamTypes.AntennaType48_HighPower_W6}
                });

                configs.Add(115, new FWConfigPredefs
                {
                    ID = 15,
                    App = TMApplication.Enf,
                    Region = ConfigRegion.EU,
                    DBMList = new int[] { 13, 20 },
                    FBList = new int[] {  4, 5, 6 },
                    Beams = new SensorBeamTypes[] {
                        SensorBeamTypes.AntennaType48_HighPower_W2,
                        SensorBeamTypes.AntennaType48_HighPower_W6}
                });

                // Keys 116 and 117 both copy the identical US entries 16 and 17, so four keys in
                // this table hold the same US Enf content.
                configs.Add(116, new FWConfigPredefs
                {
                    ID = 16,
                    App = TMApplication.Enf,
                    Region = ConfigRegion.US,
                    DBMList = new int[] { 13 },    //Only SingleMode
                    FBList = new int[] {4, 5, 6 },
                    Beams = new SensorBeamTypes[] {
                        SensorBeamTypes.AntennaType48_HighPower_W2,
                        SensorBeamTypes.AntennaType48_HighPower_W6}
                });

                configs.Add(117, new FWConfigPredefs
                {
                    ID = 17,
                    App = TMApplication.Enf,
                    Region = ConfigRegion.US,
                    DBMList = new int[] { 13 },    //Only SingleMode
                    FBList = new int[] {4, 5, 6 },
                    Beams = new SensorBeamTypes[] {
                        SensorBeamTypes.AntennaType48_HighPower_W2,
                        SensorBeamTypes.AntennaType48_HighPower_W6}
                });

                configs.Add(118, new FWConfigPredefs
                {
                    ID = 18,
                    App = TMApplication.Enf,
                    Region = ConfigRegion.China,
                    DBMList = new int[] { 13 },  //Only SingleMode
                    FBList = new int[] {  4, 5, 6 },
                    Beams = new SensorBeamTypes[] {
                        SensorBeamTypes.AntennaType48_HighPower_W2,
                        SensorBeamTypes.AntennaType48_HighPower_W6}
                });

                // Key 120 carries ID 20. There is no key 119 in this range, which matches the base
                // block having no key 19.
                configs.Add(120, new FWConfigPredefs
                {
                    ID = 20,
                    App = TMApplication.Enf,
                    Region = ConfigRegion.Turkey,
                    DBMList = new int[] { 13, 20 },
                    FBList = new int[] {  6 },
                    Beams = new SensorBeamTypes[] {
                        SensorBeamTypes.AntennaType48_HighPower_W6}
                });

                configs.Add(121, new FWConfigPredefs
                {
                    ID = 21,
                    App = TMApplication.Enf,
                    Region = ConfigRegion.Canada,
                    DBMList = new int[] { 13 },    //Only SingleMode
                    FBList = new int[] {  4, 5, 6 },
                    Beams = new SensorBeamTypes[] {
                        SensorBeamTypes.AntennaType48_HighPower_W2,
                        SensorBeamTypes.AntennaType48_HighPower_W6}
                });

                configs.Add(122, new FWConfigPredefs
                {
                    ID = 22,
                    App = TMApplication.Enf,
                    Region = ConfigRegion.Canada,
                    DBMList = new int[] { 13 },    //Only SingleMode
                    FBList = new int[] {  4, 5, 6 },
                    Beams = new SensorBeamTypes[] {
                        SensorBeamTypes.AntennaType48_HighPower_W2,
                        SensorBeamTypes.AntennaType48_HighPower_W6}
                });

                // Keys 123 to 131 copy the RedLightEnf entries 23 to 31, with IDs 23 to 31.
                configs.Add(123, new FWConfigPredefs       //Enf-ES + RedLightEnf-EN
                {
                    ID = 23,
                    App = TMApplication.RedLightEnf,
                    Region = ConfigRegion.EU,
                    DBMList = new int[] { 13, 20 },
                    FBList = new int[] {  4, 5, 6 },
                    Beams = new SensorBeamTypes[] {
                        SensorBeamTypes.AntennaType48_HighPower_W2,
                        SensorBeamTypes.AntennaType48_HighPower_W6}
                });

                configs.Add(124, new FWConfigPredefs       //RedLightEnf-EN
                {
                    ID = 24,
                    App = TMApplication.RedLightEnf,
                    Region = ConfigRegion.US,
                    DBMList = new int[] { 13 },
                    FBList = new int[] {  4, 5, 6 },
                    Beams = new SensorBeamTypes[] {
                        SensorBeamTypes.AntennaType48_HighPower_W2,
                        SensorBeamTypes.AntennaType48_HighPower_W6}
                });

                configs.Add(125, new FWConfigPredefs
                {
                    ID = 25,
                    App = TMApplication.RedLightEnf,
                    Region = ConfigRegion.China,
                    DBMList = new int[] { 13 },
                    FBList = new int[] {  4, 5, 6 },
                    Beams = new SensorBeamTypes[] {
                        SensorBeamTypes.AntennaType48_HighPower_W2,
                        SensorBeamTypes.AntennaType48_HighPower_W6}
                });

                configs.Add(126, new FWConfigPredefs
                {
                    ID = 26,
                    App = TMApplication.RedLightEnf,
                    Region = ConfigRegion.Turkey,
                    DBMList = new int[] { 13, 20 },
                    FBList = new int[] {  6 },
                    Beams = new SensorBeamTypes[] {
                        SensorBeamTypes.AntennaType48_HighPower_W6}
                });

                configs.Add(127, new FWConfigPredefs
                {
                    ID = 27,
                    App = TMApplication.RedLightEnf,
                    Region = ConfigRegion.Canada,
                    DBMList = new int[] { 13 },    //Only SingleMode
                    FBList = new int[] {  4, 5, 6 },
                    Beams = new SensorBeamTypes[] {
                        SensorBeamTypes.AntennaType48_HighPower_W2,
                        SensorBeamTypes.AntennaType48_HighPower_W6}
                });

                // Key 128, ID 28, keeps the rotated FB order 5, 6, 4 of its base entry.
                configs.Add(128, new FWConfigPredefs       //Enf-ES + RedLightEnf-EN
                {
                    ID = 28,
                    App = TMApplication.RedLightEnf,
                    Region = ConfigRegion.EU,
                    DBMList = new int[] { 13, 20 },
                    FBList = new int[] {  5, 6, 4 },
                    Beams = new SensorBeamTypes[] {
                        SensorBeamTypes.AntennaType48_HighPower_W2,
                        SensorBeamTypes.AntennaType48_HighPower_W6}
                });

                configs.Add(129, new FWConfigPredefs       //RedLightEnf-EN
                {
                    ID = 29,
                    App = TMApplication.RedLightEnf,
                    Region = ConfigRegion.US,
                    DBMList = new int[] { 13 },
                    FBList = new int[] {  5, 6, 4 },
                    Beams = new SensorBeamTypes[] {
                        SensorBeamTypes.AntennaType48_HighPower_W2,
                        SensorBeamTypes.AntennaType48_HighPower_W6}
                });

                configs.Add(130, new FWConfigPredefs
                {
                    ID = 30,
                    App = TMApplication.RedLightEnf,
                    Region = ConfigRegion.China,
                    DBMList = new int[] { 13 },
                    FBList = new int[] {  5, 6, 4 },
                    Beams = new SensorBeamTypes[] {
                        SensorBeamTypes.AntennaType48_HighPower_W2,
                        SensorBeamTypes.AntennaType48_HighPower_W6}
                });

                configs.Add(131, new FWConfigPredefs
                {
                    ID = 31,
                    App = TMApplication.RedLightEnf,
                    Region = ConfigRegion.Canada,
                    DBMList = new int[] { 13 },    //Only SingleMode
                    FBList = new int[] {  5, 6, 4 },
                    Beams = new SensorBeamTypes[] {
                        SensorBeamTypes.AntennaType48_HighPower_W2,
                        SensorBeamTypes.AntennaType48_HighPower_W6}
                });

                //******************************BFD**************************
                configs.Add(200, new FWConfigPredefs
                {
                    ID = 0,
                    App = TMApplication.IS,
                    Region = ConfigRegion.Unknown,
                    DBMList = new int[] { 13, 20 },
                    FBList = new int[] { 0, 2, 1, 3, 4 },
                    Beams = new SensorBeamTypes[] {
                        SensorBeamTypes.AntennaType48_HighPower,
                        SensorBeamTypes.AntennaType48_HighPower_W1,
                        SensorBeamTypes.AntennaType48_HighPower_W2}
                });

                // Keys 200 to 231 form a third copy with the same ID scheme, ID equal to the key
                // minus 200. For example, key 228 carries ID 28 and FBList 5, 6, 4. Keys 201 and
                // 101 both return an entry that reports ID 1.
                configs.Add(201, new FWConfigPredefs
                {
                    ID = 1,
                    App = TMApplication.IS,
                    Region = ConfigRegion.EU,
                    DBMList = new int[] { 13, 20 },
                    FBList = new int[] { 3, 0, 1, 2 },
                    Beams = new SensorBeamTypes[] {
                        SensorBeamTypes.AntennaType48_HighPower_W1,
                        SensorBeamTypes.AntennaType48_HighPower}
                });

                configs.Add(202, new FWConfigPredefs
                {
                    ID = 2,
                    App = TMApplication.IS,
                    Region = ConfigRegion.EU,
                    DBMList = new int[] { 13, 20 },
                    FBList = new int[] { 0, 1, 3, 2 },
                    Beams = new SensorBeamTypes[] {
                        SensorBeamTypes.AntennaType48_HighPower,
                        SensorBeamTypes.AntennaType48_HighPower_W1}
                });
                // Key 203, ID 3, repeats the US entry with FB 2, 0, 1, 3 for the third time.
                configs.Add(203, new FWConfigPredefs
                {
                    ID = 3,
                    App = TMApplication.IS,
                    Region = ConfigRegion.US,
                    DBMList = new int[] { 13, 20 },
                    FBList = new int[] {  2, 0, 1, 3 },
                    Beams = new SensorBeamTypes[] {
                        SensorBeamTypes.AntennaType48_HighPower,
                        SensorBeamTypes.AntennaType48_HighPower_W1}
                });

                configs.Add(204, new FWConfigPredefs
                {
                    ID = 4,
                    App = TMApplication.IS,
                    Region = ConfigRegion.US,
                    DBMList = new int[] { 13, 20 },
                    FBList = new int[] {  0, 1, 2, 3 },
                    Beams = new SensorBeamTypes[] {
                        SensorBeamTypes.AntennaType48_HighPower,
                        SensorBeamTypes.AntennaType48_HighPower_W1}
                });

                configs.Add(205, new FWConfigPredefs
                {
                    ID = 5,
                    App = TMApplication.IS,
                    Region = ConfigRegion.China,
                    DBMList = new int[] { 13 },
                    FBList = new int[] { 0, 1, 3, 2 },
                    Beams = new SensorBeamTypes[] {
                        SensorBeamTypes.AntennaType48_HighPower,
                        SensorBeamTypes.AntennaType48_HighPower_W1}
                });

                // Key 206, ID 6, repeats the Turkey entry with FB 1, 6.
                configs.Add(206, new FWConfigPredefs
                {
                    ID = 6,
                    App = TMApplication.IS,
                    Region = ConfigRegion.Turkey,
                    DBMList = new int[] { 13, 20 },
                    FBList = new int[] {  1, 6 },
                    Beams = new SensorBeamTypes[] {
                        SensorBeamTypes.AntennaType48_HighPower,
                        SensorBeamTypes.AntennaType48_HighPower_W6}
                });

                configs.Add(207, new FWConfigPredefs
                {
                    ID = 7,
                    App = TMApplication.IS,
                    Region = ConfigRegion.Canada,
                    DBMList = new int[] { 13, 20 },
                    FBList = new int[] {  2, 0, 1, 3 },
                    Beams = new SensorBeamTypes[] {
                        SensorBeamTypes.AntennaType48_HighPower,
                        SensorBeamTypes.AntennaType48_HighPower_W1}
                });

                configs.Add(208, new FWConfigPredefs
                {
                    ID = 8,
                    App = TMApplication.IS,
                    Region = ConfigRegion.Canada,
                    DBMList = new int[] { 13, 20 },
                    FBList = new int[] {  0, 1, 2, 3 },
                    Beams = new SensorBeamTypes[] {
                        SensorBeamTypes.AntennaType48_HighPower,
                        SensorBeamTypes.AntennaType48_HighPower_W1}
                });

                // Keys 209 to 213 repeat the HW entries, with IDs 9 to 13.
                configs.Add(209, new FWConfigPredefs
                {
                    ID = 9,
                    App = TMApplication.HW,
                    Region = ConfigRegion.EU,
                    DBMList = new int[] { 13, 20 },
                    FBList = new int[] {  0, 1, 3, 2 },
                    Beams = new SensorBeamTypes[] {
                        SensorBeamTypes.AntennaType48_HighPower,
                        SensorBeamTypes.AntennaType48_HighPower_W1}
                });

                configs.Add(210, new FWConfigPredefs
                {
                    ID = 10,
                    App = TMApplication.HW,
                    Region = ConfigRegion.US,
                    DBMList = new int[] { 13, 20 },
                    FBList = new int[] {  2, 0, 1, 3 },
                    Beams = new SensorBeamTypes[] {
                        SensorBeamTypes.AntennaType48_HighPower,
                        SensorBeamTypes.AntennaType48_HighPower_W1}
                });

                configs.Add(211, new FWConfigPredefs
                {
                    ID = 11,
                    App = TMApplication.HW,
                    Region = ConfigRegion.China,
                    DBMList = new int[] { 13 },
                    FBList = new int[] {  0, 1, 3, 2 },
                    Beams = new SensorBeamTypes[] {
                        SensorBeamTypes.AntennaType48_HighPower,
                        SensorBeamTypes.AntennaType48_HighPower_W1}
                });

                configs.Add(212, new FWConfigPredefs
                {
                    ID = 12,
                    App = TMApplication.HW,
                    Region = ConfigRegion.Turkey,
                    DBMList = new int[] { 13, 20 },
                    FBList = new int[] {  1, 6 },
                    Beams = new SensorBeamTypes[] {
                        SensorBeamTypes.AntennaType48_HighPower,
                        SensorBeamTypes.AntennaType48_HighPower_W6}
                });

                configs.Add(213, new FWConfigPredefs
                {
                    ID = 13,
                    App = TMApplication.HW,
                    Region = ConfigRegion.Canada,
                    DBMList = new int[] { 13, 20 },
                    FBList = new int[] {  2, 0, 1, 3 },
                    Beams = new SensorBeamTypes[] {
                        SensorBeamTypes.AntennaType48_HighPower,
                        SensorBeamTypes.AntennaType48_HighPower_W1}
                });

                // Keys 214 to 222 repeat the Enf entries, with IDs 14 to 22.
                configs.Add(214, new FWConfigPredefs
                {
                    ID = 14,
                    App = TMApplication.Enf,
                    Region = ConfigRegion.EU,
                    DBMList = new int[] { 13, 20 },
                    FBList = new int[] {  4, 5, 6 },
                    Beams = new SensorBeamTypes[] {
                        SensorBeamTypes.AntennaType48_HighPower_W2,
                        SensorBeamTypes.AntennaType48_HighPower_W6}
                });

                configs.Add(215, new FWConfigPredefs
                {
                    ID = 15,
                    App = TMApplication.Enf,
                    Region = ConfigRegion.EU,
                    DBMList = new int[] { 13, 20 },
                    FBList = new int[] {  4, 5, 6 },
                    Beams = new SensorBeamTypes[] {
                        SensorBeamTypes.AntennaType48_HighPower_W2,
                        SensorBeamTypes.AntennaType48_HighPower_W6}
                });

                configs.Add(216, new FWConfigPredefs
                {
                    ID = 16,
                    App = TMApplication.Enf,
                    Region = ConfigRegion.US,
                    DBMList = new int[] { 13 },    //Only SingleMode
                    FBList = new int[] {4, 5, 6 },
                    Beams = new SensorBeamTypes[] {
                        SensorBeamTypes.AntennaType48_HighPower_W2,
                        SensorBeamTypes.AntennaType48_HighPower_W6}
                });

                configs.Add(217, new FWConfigPredefs
                {
                    ID = 17,
                    App = TMApplication.Enf,
                    Region = ConfigRegion.US,
                    DBMList = new int[] { 13 },    //Only SingleMode
                    FBList = new int[] {4, 5, 6 },
                    Beams = new SensorBeamTypes[] {
                        SensorBeamTypes.AntennaType48_HighPower_W2,
                        SensorBeamTypes.AntennaType48_HighPower_W6}
                });

                configs.Add(218, new FWConfigPredefs
                {
                    ID = 18,
                    App = TMApplication.Enf,
                    Region = ConfigRegion.China,
                    DBMList = new int[] { 13 },  //Only SingleMode
                    FBList = new int[] {  4, 5, 6 },
                    Beams = new SensorBeamTypes[] {
                        SensorBeamTypes.AntennaType48_HighPower_W2,
                        SensorBeamTypes.AntennaType48_HighPower_W6}
                });

                // Key 220 carries ID 20. Key 219 does not exist, which keeps the 200 range aligned
                // with the base block.
                configs.Add(220, new FWConfigPredefs
                {
                    ID = 20,
                    App = TMApplication.Enf,
                    Region = ConfigRegion.Turkey,
                    DBMList = new int[] { 13, 20 },
                    FBList = new int[] {  6 },
                    Beams = new SensorBeamTypes[] {
                        SensorBeamTypes.AntennaType48_HighPower_W6}
                });

                configs.Add(221, new FWConfigPredefs
                {
                    ID = 21,
                    App = TMApplication.Enf,
                    Region = ConfigRegion.Canada,
                    DBMList = new int[] { 13 },    //Only SingleMode
                    FBList = new int[] {  4, 5, 6 },
                    Beams = new SensorBeamTypes[] {
                        SensorBeamTypes.AntennaType48_HighPower_W2,
                        SensorBeamTypes.AntennaType48_HighPower_W6}
                });

                configs.Add(222, new FWConfigPredefs
                {
                    ID = 22,
                    App = TMApplication.Enf,
                    Region = ConfigRegion.Canada,
                    DBMList = new int[] { 13 },    //Only SingleMode
                    FBList = new int[] {  4, 5, 6 },
                    Beams = new SensorBeamTypes[] {
                        SensorBeamTypes.AntennaType48_HighPower_W2,
                        SensorBeamTypes.AntennaType48_HighPower_W6}
                });

                // Keys 223 to 231 repeat the RedLightEnf entries, with IDs 23 to 31.
                configs.Add(223, new FWConfigPredefs       //Enf-ES + RedLightEnf-EN
                {
                    ID = 23,
                    App = TMApplication.RedLightEnf,
                    Region = ConfigRegion.EU,
                    DBMList = new int[] { 13, 20 },
                    FBList = new int[] {  4, 5, 6 },
                    Beams = new SensorBeamTypes[] {
                        SensorBeamTypes.AntennaType48_HighPower_W2,
                        SensorBeamTypes.AntennaType48_HighPower_W6}
                });

                configs.Add(224, new FWConfigPredefs       //RedLightEnf-EN
                {
                    ID = 24,
                    App = TMApplication.RedLightEnf,
                    Region = ConfigRegion.US,
                    DBMList = new int[] { 13 },
                    FBList = new int[] {  4, 5, 6 },
                    Beams = new SensorBeamTypes[] {
                        SensorBeamTypes.AntennaType48_HighPower_W2,
                        SensorBeamTypes.AntennaType48_HighPower_W6}
                });

                configs.Add(225, new FWConfigPredefs
                {
                    ID = 25,
                    App = TMApplication.RedLightEnf,
                    Region = ConfigRegion.China,
                    DBMList = new int[] { 13 },
                    FBList = new int[] {  4, 5, 6 },
                    Beams = new SensorBeamTypes[] {
                        SensorBeamTypes.AntennaType48_HighPower_W2,
                        SensorBeamTypes.AntennaType48_HighPower_W6}
                });

                configs.Add(226, new FWConfigPredefs
                {
                    ID = 26,
                    App = TMApplication.RedLightEnf,
                    Region = ConfigRegion.Turkey,
                    DBMList = new int[] { 13, 20 },
                    FBList = new int[] {  6 },
                    Beams = new SensorBeamTypes[] {
                        SensorBeamTypes.AntennaType48_HighPower_W6}
                });

                configs.Add(227, new FWConfigPredefs
                {
                    ID = 27,
                    App = TMApplication.RedLightEnf,
                    Region = ConfigRegion.Canada,
                    DBMList = new int[] { 13 },    //Only SingleMode
                    FBList = new int[] {  4, 5, 6 },
                    Beams = new SensorBeamTypes[] {
                        SensorBeamTypes.AntennaType48_HighPower_W2,
                        SensorBeamTypes.AntennaType48_HighPower_W6}
                });

                // Key 228, ID 28, again uses FB order 5, 6, 4.
                configs.Add(228, new FWConfigPredefs       //Enf-ES + RedLightEnf-EN
                {
                    ID = 28,
                    App = TMApplication.RedLightEnf,
                    Region = ConfigRegion.EU,
                    DBMList = new int[] { 13, 20 },
                    FBList = new int[] {  5, 6, 4 },
                    Beams = new SensorBeamTypes[] {
                        SensorBeamTypes.AntennaType48_HighPower_W2,
                        SensorBeamTypes.AntennaType48_HighPower_W6}
                });

                configs.Add(229, new FWConfigPredefs       //RedLightEnf-EN
                {
                    ID = 29,
                    App = TMApplication.RedLightEnf,
                    Region = ConfigRegion.US,
                    DBMList = new int[] { 13 },
                    FBList = new int[] {  5, 6, 4 },
                    Beams = new SensorBeamTypes[] {
                        SensorBeamTypes.AntennaType48_HighPower_W2,
                        SensorBeamTypes.AntennaType48_HighPower_W6}
                });

                configs.Add(230, new FWConfigPredefs
                {
                    ID = 30,
                    App = TMApplication.RedLightEnf,
                    Region = ConfigRegion.China,
                    DBMList = new int[] { 13 },
                    FBList = new int[] {  5, 6, 4 },
                    Beams = new SensorBeamTypes[] {
                        SensorBeamTypes.AntennaType48_HighPower_W2,
                        SensorBeamTypes.AntennaType48_HighPower_W6}
                });

                // Key 231, ID 31, is the last T48 entry.
                configs.Add(231, new FWConfigPredefs
                {
                    ID = 31,
                    App = TMApplication.RedLightEnf,
                    Region = ConfigRegion.Canada,
                    DBMList = new int[] { 13 },    //Only SingleMode
                    FBList = new int[] {  5, 6, 4 },
                    Beams = new SensorBeamTypes[] {
                        SensorBeamTypes.AntennaType48_HighPower_W2,
                        SensorBeamTypes.AntennaType48_HighPower_W6}
                });

                // Publishes the T48 table with its three blocks: 0 to 33, 100 to 131 and 200 to
                // 231.
                TDAXFWConfigurationsT48 = configs;

                // A fresh dictionary starts the T49 table.
                configs = new Dictionary<int, FWConfigPredefs>();

                // Every T49 entry is HW and uses the single AntennaType49_HighPower beam, so the
                // entries vary only in Region, DBMList and FBList. Key 0, with Region Unknown,
                // lists FB 0, 1, 2, which is the union of the FB values used by the region entries
                // 1 to 5.
                configs.Add(0, new FWConfigPredefs
                {
                    ID = 0,
                    App = TMApplication.HW,
                    Region = ConfigRegion.Unknown,
                    DBMList = new int[] { 20, 13 },
                    FBList = new int[] { 0, 1, 2 },
                    Beams = new SensorBeamTypes[] {
                        SensorBeamTypes.AntennaType49_HighPower}
                });

                // Key 1, for EU, lists FB 0 and 1 only. FB 2 appears only in the US, Canada and
                // Unknown entries.
                configs.Add(1, new FWConfigPredefs
                {
                    ID = 1,
                    App = TMApplication.HW,
                    Region = ConfigRegion.EU,
                    DBMList = new int[] { 20, 13 },
                    FBList = new int[] { 0, 1 },
                    Beams = new SensorBeamTypes[] {
                        SensorBeamTypes.AntennaType49_HighPower}
                });

                // Key 2, for the US, lists FB 2, 0, 1, putting the value that EU lacks first.
                configs.Add(2, new FWConfigPredefs
                {
                    ID = 2,
                    App = TMApplication.HW,
                    Region = ConfigRegion.US,
                    DBMList = new int[] { 20, 13 },
                    FBList = new int[] { 2, 0, 1 },
                    Beams = new SensorBeamTypes[] {
                        SensorBeamTypes.AntennaType49_HighPower}
                });

                // Key 3, for China, uses DBMList 13 alone and FB 0, 1, the same FB set as EU.
                configs.Add(3, new FWConfigPredefs
                {
                    ID = 3,
                    App = TMApplication.HW,
                    Region = ConfigRegion.China,
                    DBMList = new int[] { 13 },
                    FBList = new int[] {  0, 1 },
                    Beams = new SensorBeamTypes[] {
                        SensorBeamTypes.AntennaType49_HighPower}
                });

                // Key 4, for Turkey, narrows FBList to the single value 1.
                configs.Add(4, new FWConfigPredefs
                {
                    ID = 4,
                    App = TMApplication.HW,
                    Region = ConfigRegion.Turkey,
                    DBMList = new int[] { 20, 13 },
                    FBList = new int[] {  1 },
                    Beams = new SensorBeamTypes[] {
                        SensorBeamTypes.AntennaType49_HighPower}
                });

                // Key 5, for Canada, matches the US entry with FB 2, 0, 1. Its DBMList is written
                // as "20,13  ", and spacing inside the initializer has no effect, so it holds the
                // same two values, in the same order, as key 2.
                configs.Add(5, new FWConfigPredefs
                {
                    ID = 5,
                    App = TMApplication.HW,
                    Region = ConfigRegion.Canada,
                    DBMList = new int[] { 20,13  },
                    FBList = new int[] {  2, 0, 1 },
                    Beams = new SensorBeamTypes[] {
                        SensorBeamTypes.AntennaType49_HighPower}
                });

                // Keys 100 to 105 repeat keys 0 to 5, with ID equal to the key minus 100. Key 100
                // reports ID 0, and key 105 reports ID 5.
                configs.Add(100, new FWConfigPredefs
                {
                    ID = 0,
                    App = TMApplication.HW,
                    Region = ConfigRegion.Unknown,
                    DBMList = new int[] { 20, 13 },
                    FBList = new int[] { 0, 1, 2 },
                    Beams = new SensorBeamTypes[] {
                        SensorBeamTypes.AntennaType49_HighPower}
                });

                // Key 101, ID 1, repeats the EU entry with FB 0, 1.
                configs.Add(101, new FWConfigPredefs
                {
                    ID = 1,
                    App = TMApplication.HW,
                    Region = ConfigRegion.EU,
                    DBMList = new int[] { 20, 13 },
                    FBList = new int[] { 0, 1 },
                    Beams = new SensorBeamTypes[] {
                        SensorBeamTypes.AntennaType49_HighPower}
                });

                configs.Add(102, new FWConfigPredefs
                {
                    ID = 2,
                    App = TMApplication.HW,
                    Region = ConfigRegion.US,
                    DBMList = new int[] { 20, 13 },
                    FBList = new int[] { 2, 0, 1 },
                    Beams = new SensorBeamTypes[] {
                        SensorBeamTypes.AntennaType49_HighPower}
                });

                // Key 103, ID 3, repeats the China entry with DBMList 13.
                configs.Add(103, new FWConfigPredefs
                {
                    ID = 3,
                    App = TMApplication.HW,
                    Region = ConfigRegion.China,
                    DBMList = new int[] { 13 },
                    FBList = new int[] {  0, 1 },
                    Beams = new SensorBeamTypes[] {
                        SensorBeamTypes.AntennaType49_HighPower}
                });

                configs.Add(104, new FWConfigPredefs
                {
                    ID = 4,
                    App = TMApplication.HW,
                    Region = ConfigRegion.Turkey,
                    DBMList = new int[] { 20, 13 },
                    FBList = new int[] {  1 },
                    Beams = new SensorBeamTypes[] {
                        SensorBeamTypes.AntennaType49_HighPower}
                });

                configs.Add(105, new FWConfigPredefs
                {
                    ID = 5,
                    App = TMApplication.HW,
                    Region = ConfigRegion.Canada,
                    DBMList = new int[] { 20, 13 },
                    FBList = new int[] {  2, 0, 1 },
                    Beams = new SensorBeamTypes[] {
                        SensorBeamTypes.AntennaType49_HighPower}
                });

                // Keys 200 to 205 are a third copy, with ID equal to the key minus 200. Key 203,
                // for example, carries ID 3 and the China lists.
                configs.Add(200, new FWConfigPredefs
                {
                    ID = 0,
                    App = TMApplication.HW,
                    Region = ConfigRegion.Unknown,
                    DBMList = new int[] { 20, 13 },
                    FBList = new int[] { 0, 1, 2 },
                    Beams = new SensorBeamTypes[] {
                        SensorBeamTypes.AntennaType49_HighPower}
                });

                configs.Add(201, new FWConfigPredefs
                {
                    ID = 1,
                    App = TMApplication.HW,
                    Region = ConfigRegion.EU,
                    DBMList = new int[] { 20, 13 },
                    FBList = new int[] { 0, 1 },
                    Beams = new SensorBeamTypes[] {
                        SensorBeamTypes.AntennaType49_HighPower}
                });

                configs.Add(202, new FWConfigPredefs
                {
                    ID = 2,
                    App = TMApplication.HW,
                    Region = ConfigRegion.US,
                    DBMList = new int[] { 20, 13 },
                    FBList = new int[] { 2, 0, 1 },
                    Beams = new SensorBeamTypes[] {
                        SensorBeamTypes.AntennaType49_HighPower}
                });

                configs.Add(203, new FWConfigPredefs
                {
                    ID = 3,
                    App = TMApplication.HW,
                    Region = ConfigRegion.China,
                    DBMList = new int[] { 13 },
                    FBList = new int[] {  0, 1 },
                    Beams = new SensorBeamTypes[] {
                        SensorBeamTypes.AntennaType49_HighPower}
                });

                // Key 204, ID 4, repeats the Turkey entry with FB 1 only.
                configs.Add(204, new FWConfigPredefs
                {
                    ID = 4,
                    App = TMApplication.HW,
                    Region = ConfigRegion.Turkey,
                    DBMList = new int[] { 20, 13 },
                    FBList = new int[] {  1 },
                    Beams = new SensorBeamTypes[] {
                        SensorBeamTypes.AntennaType49_HighPower}
                });

                configs.Add(205, new FWConfigPredefs
                {
                    ID = 5,
                    App = TMApplication.HW,
                    Region = ConfigRegion.Canada,
                    DBMList = new int[] { 20, 13 },
                    FBList = new int[] {  2, 0, 1 },
                    Beams = new SensorBeamTypes[] {
                        SensorBeamTypes.AntennaType49_HighPower}
                });

                // Publishes the T49 table.
                TDAXFWConfigurationsT49 = configs;

                configs = new Dictionary<int, FWConfigPredefs>();
                // Key 0 of the T172 table uses the same FB set as key 0 of the 76 GHz table, 1, 0,
                // 2, 3, 4, 5, but lists the two beams in the opposite order, W0 then W1. Every
                // T172 entry has Region EU and DBMList 20 alone.
                configs.Add(0, new FWConfigPredefs
                {
                    ID = 0,
                    App = TMApplication.IS,
                    Region = ConfigRegion.EU,
                    DBMList = new int[] { 20 },
                    FBList = new int[] { 1, 0, 2, 3, 4, 5 },
                    Beams = new SensorBeamTypes[] {
                        SensorBeamTypes.AntennaType172_W0,
                        SensorBeamTypes.AntennaType172_W1}
                });
                // After key 0 this table goes straight to 100: there are no keys 1 to 99. Key 100
                // holds the W1 beam with FB 1, 0, 2, 3.
                configs.Add(100, new FWConfigPredefs
                {
                    ID = 100,
                    App = TMApplication.IS,
                    Region = ConfigRegion.EU,
                    DBMList = new int[] { 20 },
                    FBList = new int[] { 1, 0, 2, 3 },
                    Beams = new SensorBeamTypes[] {
                        SensorBeamTypes.AntennaType172_W1,
                        }
                });

                // Key 101 equals key 100 apart from ID.
                configs.Add(101, new FWConfigPredefs
                {
                    ID = 101,
                    App = TMApplication.IS,
                    Region = ConfigRegion.EU,
                    DBMList = new int[] { 20 },
                    FBList = new int[] { 1, 0, 2, 3 },
                    Beams = new SensorBeamTypes[] {
                        SensorBeamTypes.AntennaType172_W1,
                        }
                });

                // Key 102 is the W0 entry with FB 4, 5. As in the 76 GHz table, W1 entries list 1,
                // 0, 2, 3, and W0 entries list 4, 5.
                configs.Add(102, new FWConfigPredefs
                {
                    ID = 102,
                    App = TMApplication.IS,
                    Region = ConfigRegion.EU,
                    DBMList = new int[] { 20 },
                    FBList = new int[] { 4, 5 },
                    Beams = new SensorBeamTypes[] {
                        SensorBeamTypes.AntennaType172_W0,
                        }
                });
                // Key 103 equals key 101 apart from ID.
                configs.Add(103, new FWConfigPredefs
                {
                    ID = 103,
                    App = TMApplication.IS,
                    Region = ConfigRegion.EU,
                    DBMList = new int[] { 20 },
                    FBList = new int[] { 1, 0, 2, 3 },
                    Beams = new SensorBeamTypes[] {
                        SensorBeamTypes.AntennaType172_W1,
                        }
                });

                // Key 104 is the only HW entry of this table and uses the W1 beam.
                configs.Add(104, new FWConfigPredefs
                {
                    ID = 104,
                    App = TMApplication.HW,
                    Region = ConfigRegion.EU,
                    DBMList = new int[] { 20 },
                    FBList = new int[] { 1, 0, 2, 3 },
                    Beams = new SensorBeamTypes[] {
                        SensorBeamTypes.AntennaType172_W1,
                        }
                });

                // Key 105 gives Enf the W1 beam, and key 106 gives it W0.
                configs.Add(105, new FWConfigPredefs
                {
                    ID = 105,
                    App = TMApplication.Enf,
                    Region = ConfigRegion.EU,
                    DBMList = new int[] { 20 },
                    FBList = new int[] { 1, 0, 2, 3 },
                    Beams = new SensorBeamTypes[] {
                        SensorBeamTypes.AntennaType172_W1,
                        }
                });

                // Key 106 has the same lists as IS key 102.
                configs.Add(106, new FWConfigPredefs
                {
                    ID = 106,
                    App = TMApplication.Enf,
                    Region = ConfigRegion.EU,
                    DBMList = new int[] { 20 },
                    FBList = new int[] { 4, 5 },
                    Beams = new SensorBeamTypes[] {
                        SensorBeamTypes.AntennaType172_W0,
                        }
                });


                // Keys 200 to 203 repeat the pattern: two W1 entries, 200 and 201, followed by two
                // W0 entries, 202 and 203, all IS.
                configs.Add(200, new FWConfigPredefs
                {
                    ID = 200,
                    App = TMApplication.IS,
                    Region = ConfigRegion.EU,
                    DBMList = new int[] { 20 },
                    FBList = new int[] { 1, 0, 2, 3 },
                    Beams = new SensorBeamTypes[] {
                        SensorBeamTypes.AntennaType172_W1,
                        }
                });
                configs.Add(201, new FWConfigPredefs
                {
                    ID = 201,
                    App = TMApplication.IS,
                    Region = ConfigRegion.EU,
                    DBMList = new int[] { 20 },
                    FBList = new int[] { 1, 0, 2, 3 },
                    Beams = new SensorBeamTypes[] {
                        SensorBeamTypes.AntennaType172_W1,
                        }
                });

                // Key 202 is the first W0 entry of the 200 range, with FB 4, 5.
                configs.Add(202, new FWConfigPredefs
                {
                    ID = 202,
                    App = TMApplication.IS,
                    Region = ConfigRegion.EU,
                    DBMList = new int[] { 20 },
                    FBList = new int[] { 4, 5 },
                    Beams = new SensorBeamTypes[] {
                        SensorBeamTypes.AntennaType172_W0,
                        }
                });
                // Key 203 equals key 202 apart from ID.
                configs.Add(203, new FWConfigPredefs
                {
                    ID = 203,
                    App = TMApplication.IS,
                    Region = ConfigRegion.EU,
                    DBMList = new int[] { 20 },
                    FBList = new int[] { 4, 5 },
                    Beams = new SensorBeamTypes[] {
                        SensorBeamTypes.AntennaType172_W0,
                        }
                });
                // Publishes the T172 table.
                TDAXFWConfigurationsT172 = configs;

                configs = new Dictionary<int, FWConfigPredefs>();
                // Key 0 of the T152 table lists FB 1, 0, 2, 3, 4, 5 with beams W0 then W1, and all
                // entries here have Region EU and DBMList 20.
                configs.Add(0, new FWConfigPredefs
                {
                    ID = 0,
                    App = TMApplication.IS,
                    Region = ConfigRegion.EU,
                    DBMList = new int[] { 20 },
                    FBList = new int[] { 1, 0, 2, 3, 4, 5 },
                    Beams = new SensorBeamTypes[] {
                        SensorBeamTypes.AntennaType152_W0,
                        SensorBeamTypes.AntennaType152_W1}
                });
                // In this table W0 goes with FB 1, 0, 2, 3 and W1 with 4, 5, which is the reverse
                // of the 76 GHz and T172 tables, where W1 takes 1, 0, 2, 3. Copying a row between
                // those tables without swapping W0 and W1 would change which FB values go with
                // which beam.
                configs.Add(1, new FWConfigPredefs
                {
                    ID = 1,
                    App = TMApplication.IS,
                    Region = ConfigRegion.EU,
                    DBMList = new int[] { 20 },
                    FBList = new int[] { 1, 0, 2, 3 },
                    Beams = new SensorBeamTypes[] {
                        SensorBeamTypes.AntennaType152_W0,
                        }
                });

                // Key 2 is the W1 entry with FB 4, 5.
                configs.Add(2, new FWConfigPredefs
                {
                    ID = 2,
                    App = TMApplication.IS,
                    Region = ConfigRegion.EU,
                    DBMList = new int[] { 20 },
                    FBList = new int[] { 4, 5 },
                    Beams = new SensorBeamTypes[] {
                        SensorBeamTypes.AntennaType152_W1,
                        }
                });
                // Key 3 equals key 1 apart from ID.
                configs.Add(3, new FWConfigPredefs
                {
                    ID = 3,
                    App = TMApplication.IS,
                    Region = ConfigRegion.EU,
                    DBMList = new int[] { 20 },
                    FBList = new int[] { 1, 0, 2, 3 },
                    Beams = new SensorBeamTypes[] {
                        SensorBeamTypes.AntennaType152_W0,
                        }
                });

                // Key 4 is the HW entry, with W0 and FB 1, 0, 2, 3.
                configs.Add(4, new FWConfigPredefs
                {
                    ID = 4,
                    App = TMApplication.HW,
                    Region = ConfigRegion.EU,
                    DBMList = new int[] { 20 },
                    FBList = new int[] { 1, 0, 2, 3 },
                    Beams = new SensorBeamTypes[] {
                        SensorBeamTypes.AntennaType152_W0,
                        }
                });


                // Key 5 gives Enf the W0 beam, and key 6 gives it W1, following the same split as
                // keys 1 and 2.
                configs.Add(5, new FWConfigPredefs
                {
                    ID = 5,
                    App = TMApplication.Enf,
                    Region = ConfigRegion.EU,
                    DBMList = new int[] { 20 },
                    FBList = new int[] { 1, 0, 2, 3 },
                    Beams = new SensorBeamTypes[] {
                        SensorBeamTypes.AntennaType152_W0,
                        }
                });
                // Key 6 has the same lists as IS key 2.
                configs.Add(6, new FWConfigPredefs
                {
                    ID = 6,
                    App = TMApplication.Enf,
                    Region = ConfigRegion.EU,
                    DBMList = new int[] { 20 },
                    FBList = new int[] { 4, 5 },
                    Beams = new SensorBeamTypes[] {
                        SensorBeamTypes.AntennaType152_W1,
                        }
                });


                // After key 6 this table jumps to 200: there are no keys 100 to 106 here, unlike
                // the 76 GHz and T172 tables.
                configs.Add(200, new FWConfigPredefs
                {
                    ID = 200,
                    App = TMApplication.IS,
                    Region = ConfigRegion.EU,
                    DBMList = new int[] { 20 },
                    FBList = new int[] { 1, 0, 2, 3 },
                    Beams = new SensorBeamTypes[] {
                        SensorBeamTypes.AntennaType152_W0,
                        }
                });

                // Key 201 equals key 200 apart from ID.
                configs.Add(201, new FWConfigPredefs
                {
                    ID = 201,
                    App = TMApplication.IS,
                    Region = ConfigRegion.EU,
                    DBMList = new int[] { 20 },
                    FBList = new int[] { 1, 0, 2, 3 },
                    Beams = new SensorBeamTypes[] {
                        SensorBeamTypes.AntennaType152_W0,
                        }
                });

                // Key 202 is the W1 entry with FB 4, 5.
                configs.Add(202, new FWConfigPredefs
                {
                    ID = 202,
                    App = TMApplication.IS,
                    Region = ConfigRegion.EU,
                    DBMList = new int[] { 20 },
                    FBList = new int[] { 4, 5 },
                    Beams = new SensorBeamTypes[] {
                        SensorBeamTypes.AntennaType152_W1,
                        }
                });
                // Key 203 equals key 202 apart from ID.
                configs.Add(203, new FWConfigPredefs
                {
                    ID = 203,
                    App = TMApplication.IS,
                    Region = ConfigRegion.EU,
                    DBMList = new int[] { 20 },
                    FBList = new int[] { 4, 5 },
                    Beams = new SensorBeamTypes[] {
                        SensorBeamTypes.AntennaType152_W1,
                        }
                });
                // Publishes the T152 table.
                FWConfigurationsT152 = configs;

                // A fresh dictionary starts the T184 table, which holds a single entry.
                configs = new Dictionary<int, FWConfigPredefs>();
                // The only T184 entry has App and Region Unknown, one FB value, 0, and one beam,
                // W0.
                configs.Add(0, new FWConfigPredefs
                {
                    ID = 0,
                    App = TMApplication.Unknown,
                    Region = ConfigRegion.Unknown,
                    DBMList = new int[] { 20 },
                    FBList = new int[] { 0 },
                    Beams = new SensorBeamTypes[] {
                        SensorBeamTypes.AntennaType184_W0}
                });

                // Publishes the one-entry T184 table.
                FWConfigurationsT184 = configs;

                // A fresh dictionary starts the T171 table, the largest key range in this file,
                // running from 0 to 1118.
                configs = new Dictionary<int, FWConfigPredefs>();
                // Key 0 lists all thirteen FB values, 0 to 12, in ascending order, with the five
                // beams W0 to W4. The other entries mostly pick from this set by beam: W0 with 0,
                // 1; W1 with 3, 2, 4, 5; W2 with 7, 6, 8, 9; W3 with 10, 11; and W4 with 12. The
                // exceptions are keys 210, 220 and 600 to 602. Every T171 entry lists DBMList 20
                // alone.
                configs.Add(0, new FWConfigPredefs
                {
                    ID = 0,
                    App = TMApplication.Unknown,
                    Region = ConfigRegion.Unknown,
                    DBMList = new int[] { 20 },
                    FBList = new int[] { 0, 1, 2, 3, 4, 5, 6, 7, 8, 9, 10, 11, 12 },//1520-1540, 1520-1560, 1520-1580, 1540-1560, 1540-1580, 1560-1580, +time,
                    Beams = new SensorBeamTypes[] {
                        SensorBeamTypes.AntennaType171_W0,
                        SensorBeamTypes.AntennaType171_W1,
                        SensorBeamTypes.AntennaType171_W2,
                        SensorBeamTypes.AntennaType171_W3,
                        SensorBeamTypes.AntennaType171_W4}
                });

                // Key 1 differs from key 0 only in ID and in using the _79GHz beam names. Across
                // this table, every China entry uses the _79GHz names and every EU entry the plain
                // ones, while the Unknown-region entries 600 to 602 use plain names.
                configs.Add(1, new FWConfigPredefs
                {
                    ID = 1,
                    App = TMApplication.Unknown,
                    Region = ConfigRegion.Unknown,
                    DBMList = new int[] { 20 },
                    FBList = new int[] { 0, 1, 2, 3, 4, 5, 6, 7, 8, 9, 10, 11, 12 },//1520-1540, 1520-1560, 1520-1580, 1540-1560, 1540-1580, 1560-1580, +time,
                    Beams = new SensorBeamTypes[] {
                        SensorBeamTypes.AntennaType171_W0_79GHz,
                        SensorBeamTypes.AntennaType171_W1_79GHz,
                        SensorBeamTypes.AntennaType171_W2_79GHz,
                        SensorBeamTypes.AntennaType171_W3_79GHz,
                        SensorBeamTypes.AntennaType171_W4_79GHz}
                });

                // Key 2 is the IS EU entry for the W1 beam. No W0 entry exists below key 1001, so
                // only keys 0, 1, 1001 and 1101 use W0.
                configs.Add(2, new FWConfigPredefs
                {
                    ID = 2,
                    App = TMApplication.IS,
                    Region = ConfigRegion.EU,
                    DBMList = new int[] { 20 },
                    FBList = new int[] { 3, 2, 4, 5 },
                    Beams = new SensorBeamTypes[] {
                        SensorBeamTypes.AntennaType171_W1}//1520-1540,
                });

                // Key 3 holds the W2 beam with FB 7, 6, 8, 9.
                configs.Add(3, new FWConfigPredefs
                {
                    ID = 3,
                    App = TMApplication.IS,
                    Region = ConfigRegion.EU,
                    DBMList = new int[] { 20 },
                    FBList = new int[] { 7, 6, 8, 9 },
                    Beams = new SensorBeamTypes[] {
                        SensorBeamTypes.AntennaType171_W2}//1520-1560,
                });

                // Key 4 equals key 3 except for App HW.
                configs.Add(4, new FWConfigPredefs
                {
                    ID = 4,
                    App = TMApplication.HW,
                    Region = ConfigRegion.EU,
                    DBMList = new int[] { 20 },
                    FBList = new int[] { 7, 6, 8, 9 },
                    Beams = new SensorBeamTypes[] {
                        SensorBeamTypes.AntennaType171_W2}//1520-1560,
                });

                // Keys 5, 6 and 7 all hold the W3 beam with FB 10, 11. Keys 5 and 7 are IS and key
                // 6 is Enf, so 5 and 7 differ only in ID.
                configs.Add(5, new FWConfigPredefs
                {
                    ID = 5,
                    App = TMApplication.IS,
                    Region = ConfigRegion.EU,
                    DBMList = new int[] { 20 },
                    FBList = new int[] { 10, 11 },
                    Beams = new SensorBeamTypes[] {
                        SensorBeamTypes.AntennaType171_W3}//1540-1560,
                });

                // Key 6 is the Enf W3 entry.
                configs.Add(6, new FWConfigPredefs
                {
                    ID = 6,
                    App = TMApplication.Enf,
                    Region = ConfigRegion.EU,
                    DBMList = new int[] { 20 },
                    FBList = new int[] { 10, 11 },
                    Beams = new SensorBeamTypes[] {
                        SensorBeamTypes.AntennaType171_W3}//1540-1560,
                });
                // Key 7 equals key 5 apart from ID.
                configs.Add(7, new FWConfigPredefs
                {
                    ID = 7,
                    App = TMApplication.IS,
                    Region = ConfigRegion.EU,
                    DBMList = new int[] { 20 },
                    FBList = new int[] { 10, 11 },
                    Beams = new SensorBeamTypes[] {
                        SensorBeamTypes.AntennaType171_W3}//1540-1560,
                });

                // Key 8 uses App SB, which appears only in this table, and pairs the W4 beam with
                // FB 12 alone.
                configs.Add(8, new FWConfigPredefs
                {
                    ID = 8,
                    App = TMApplication.SB,
                    Region = ConfigRegion.EU,
                    DBMList = new int[] { 20 },
                    FBList = new int[] { 12 },
                    Beams = new SensorBeamTypes[] {
                        SensorBeamTypes.AntennaType171_W4}//1540-1560,
                });

                // Keys 102 to 108 copy keys 2 to 8 with Region China and the _79GHz beams. App,
                // DBMList and FBList are unchanged, so, for example, 104 stays HW, 106 stays Enf
                // and 108 stays SB.
                configs.Add(102, new FWConfigPredefs
                {
                    ID = 102,
                    App = TMApplication.IS,
                    Region = ConfigRegion.China,
                    DBMList = new int[] { 20 }, //79GHz = ETSI
                    FBList = new int[] { 3, 2, 4, 5 },
                    Beams = new SensorBeamTypes[] {
                        SensorBeamTypes.AntennaType171_W1_79GHz}//1520-1540,
                });

                // Key 103 is the China W2 entry with FB 7, 6, 8, 9.
                configs.Add(103, new FWConfigPredefs
                {
                    ID = 103,
                    App = TMApplication.IS,
                    Region = ConfigRegion.China,
                    DBMList = new int[] { 20 },
                    FBList = new int[] { 7, 6, 8, 9 },
                    Beams = new SensorBeamTypes[] {
                        SensorBeamTypes.AntennaType171_W2_79GHz}//1520-1560,
                });

                configs.Add(104, new FWConfigPredefs
                {
                    ID = 104,
                    App = TMApplication.HW,
                    Region = ConfigRegion.China,
                    DBMList = new int[] { 20 },
                    FBList = new int[] { 7, 6, 8, 9 },
                    Beams = new SensorBeamTypes[] {
                        SensorBeamTypes.AntennaType171_W2_79GHz}//1520-1560,
                });

                // Keys 105 to 107 repeat the W3 trio for China: IS, Enf, IS.
                configs.Add(105, new FWConfigPredefs
                {
                    ID = 105,
                    App = TMApplication.IS,
                    Region = ConfigRegion.China,
                    DBMList = new int[] { 20 },
                    FBList = new int[] { 10, 11 },
                    Beams = new SensorBeamTypes[] {
                        SensorBeamTypes.AntennaType171_W3_79GHz}//1540-1560,
                });

                configs.Add(106, new FWConfigPredefs
                {
                    ID = 106,
                    App = TMApplication.Enf,
                    Region = ConfigRegion.China,
                    DBMList = new int[] { 20 },
                    FBList = new int[] { 10, 11 },
                    Beams = new SensorBeamTypes[] {
                        SensorBeamTypes.AntennaType171_W3_79GHz}//1540-1560,
                });
                configs.Add(107, new FWConfigPredefs
                {
                    ID = 107,
                    App = TMApplication.IS,
                    Region = ConfigRegion.China,
                    DBMList = new int[] { 20 },
                    FBList = new int[] { 10, 11 },
                    Beams = new SensorBeamTypes[] {
                        SensorBeamTypes.AntennaType171_W3_79GHz}//1540-1560,
                });

                // Key 108 is the China SB entry, with the W4 beam and FB 12.
                configs.Add(108, new FWConfigPredefs
                {
                    ID = 108,
                    App = TMApplication.SB,
                    Region = ConfigRegion.China,
                    DBMList = new int[] { 20 },
                    FBList = new int[] { 12 },
                    Beams = new SensorBeamTypes[] {
                        SensorBeamTypes.AntennaType171_W4_79GHz}//1540-1560,
                });

                // The 200 range holds EU rows 202 to 205, 208 and 210, and China rows 212 to 215,
                // 218 and 220, each China row sitting ten above its EU twin. There is no 206 or
                // 207 here, so this range has no Enf W3 entry and only one IS W3 entry per region.
                configs.Add(202, new FWConfigPredefs
                {
                    ID = 202,
                    App = TMApplication.IS,
                    Region = ConfigRegion.EU,
                    DBMList = new int[] { 20 },
                    FBList = new int[] { 3, 2, 4, 5 },//1520-1540,
                    Beams = new SensorBeamTypes[] {
                        SensorBeamTypes.AntennaType171_W1}//1520-1540,
                });

                // Key 203 is the EU W2 entry, and 213 is its China twin.
                configs.Add(203, new FWConfigPredefs
                {
                    ID = 203,
                    App = TMApplication.IS,
                    Region = ConfigRegion.EU,
                    DBMList = new int[] { 20 },
                    FBList = new int[] { 7, 6, 8, 9 },//1520-1560,
                    Beams = new SensorBeamTypes[] {
                        SensorBeamTypes.AntennaType171_W2}//1520-1560,
                });

                configs.Add(204, new FWConfigPredefs
                {
                    ID = 204,
                    App = TMApplication.HW,
                    Region = ConfigRegion.EU,
                    DBMList = new int[] { 20 },
                    FBList = new int[] { 7, 6, 8, 9 },//1520-1560,
                    Beams = new SensorBeamTypes[] {
                        SensorBeamTypes.AntennaType171_W2}//1520-1560,
                });

                // Key 205 is the single IS W3 entry of the EU 200 range.
                configs.Add(205, new FWConfigPredefs
                {
                    ID = 205,
                    App = TMApplication.IS,
                    Region = ConfigRegion.EU,
                    DBMList = new int[] { 20 },
                    FBList = new int[] { 10, 11 },//1540-1580,
                    Beams = new SensorBeamTypes[] {
                        SensorBeamTypes.AntennaType171_W3}//1540-1560,
                });

                // Key 208 is the EU SB entry, with FB 12 and W4.
                configs.Add(208, new FWConfigPredefs
                {
                    ID = 208,
                    App = TMApplication.SB,
                    Region = ConfigRegion.EU,
                    DBMList = new int[] { 20 },
                    FBList = new int[] { 12 },//1540-1560,
                    Beams = new SensorBeamTypes[] {
                        SensorBeamTypes.AntennaType171_W4}//1540-1560,
                });

                // Key 210 lists eight FB values: those of the W1 rows, 3, 2, 4, 5, followed by 6,
                // 7, 8, 9 in ascending order rather than the 7, 6, 8, 9 used by W2 rows. It still
                // holds only the W1 beam, so FBList is eight items long against one beam.
                configs.Add(210, new FWConfigPredefs
                {
                    ID = 210,
                    App = TMApplication.IS,
                    Region = ConfigRegion.EU,
                    DBMList = new int[] { 20 },
                    FBList = new int[] { 3, 2, 4, 5, 6, 7, 8, 9 },//1520-1540,
                    Beams = new SensorBeamTypes[] {
                        SensorBeamTypes.AntennaType171_W1}//1520-1560+Time,
                });

                // Key 212 is the China twin of 202, with the W1_79GHz beam.
                configs.Add(212, new FWConfigPredefs
                {
                    ID = 212,
                    App = TMApplication.IS,
                    Region = ConfigRegion.China,
                    DBMList = new int[] { 20 }, //79GHz = ETSI
                    FBList = new int[] { 3, 2, 4, 5 },//1520-1540,
                    Beams = new SensorBeamTypes[] {
                        SensorBeamTypes.AntennaType171_W1_79GHz}//1520-1540,
                });

                configs.Add(213, new FWConfigPredefs
                {
                    ID = 213,
                    App = TMApplication.IS,
                    Region = ConfigRegion.China,
                    DBMList = new int[] { 20 },
                    FBList = new int[] { 7, 6, 8, 9 },//1520-1560,
                    Beams = new SensorBeamTypes[] {
                        SensorBeamTypes.AntennaType171_W2_79GHz}//1520-1560,
                });

                configs.Add(214, new FWConfigPredefs
                {
                    ID = 214,
                    App = TMApplication.HW,
                    Region = ConfigRegion.China,
                    DBMList = new int[] { 20 },
                    FBList = new int[] { 7, 6, 8, 9 },//1520-1560,
                    Beams = new SensorBeamTypes[] {
                        SensorBeamTypes.AntennaType171_W2_79GHz}//1520-1560,
                });

                // Key 215 is the China twin of 205, with the W3_79GHz beam.
                configs.Add(215, new FWConfigPredefs
                {
                    ID = 215,
                    App = TMApplication.IS,
                    Region = ConfigRegion.China,
                    DBMList = new int[] { 20 },
                    FBList = new int[] { 10, 11 },//1540-1580,
                    Beams = new SensorBeamTypes[] {
                        SensorBeamTypes.AntennaType171_W3_79GHz}//1540-1560,
                });

                configs.Add(218, new FWConfigPredefs
                {
                    ID = 218,
                    App = TMApplication.SB,
                    Region = ConfigRegion.China,
                    DBMList = new int[] { 20 },
                    FBList = new int[] { 12 },//1540-1560,
                    Beams = new SensorBeamTypes[] {
                        SensorBeamTypes.AntennaType171_W4_79GHz}//1540-1560,
                });

                // Key 220 is the China twin of 210, with the same eight FB values and the single
                // W1_79GHz beam.
                configs.Add(220, new FWConfigPredefs
                {
                    ID = 220,
                    App = TMApplication.IS,
                    Region = ConfigRegion.China,
                    DBMList = new int[] { 20 },
                    FBList = new int[] { 3, 2, 4, 5, 6, 7, 8, 9 },//1520-1540,
                    Beams = new SensorBeamTypes[] {
                        SensorBeamTypes.AntennaType171_W1_79GHz}//1520-1560+Time,
                });

                // Keys 302 to 308 match keys 2 to 8 one for one for EU, and keys 312 to 318 match
                // 102 to 108 for China. ID equals the key throughout, so 306 is Enf W3 and 308 is
                // SB W4.
                configs.Add(302, new FWConfigPredefs
                {
                    ID = 302,
                    App = TMApplication.IS,
                    Region = ConfigRegion.EU,
                    DBMList = new int[] { 20 },
                    FBList = new int[] { 3, 2, 4, 5 },//1520-1540,
                    Beams = new SensorBeamTypes[] {
                        SensorBeamTypes.AntennaType171_W1}//1520-1540,
                });

                configs.Add(303, new FWConfigPredefs
                {
                    ID = 303,
                    App = TMApplication.IS,
                    Region = ConfigRegion.EU,
                    DBMList = new int[] { 20 },
                    FBList = new int[] { 7, 6, 8, 9 },//1520-1560,
                    Beams = new SensorBeamTypes[] {
                        SensorBeamTypes.AntennaType171_W2}//1520-1560,
                });

                configs.Add(304, new FWConfigPredefs
                {
                    ID = 304,
                    App = TMApplication.HW,
                    Region = ConfigRegion.EU,
                    DBMList = new int[] { 20 },
                    FBList = new int[] { 7, 6, 8, 9 },//1520-1560,
                    Beams = new SensorBeamTypes[] {
                        SensorBeamTypes.AntennaType171_W2}//1520-1560,
                });

                configs.Add(305, new FWConfigPredefs
                {
                    ID = 305,
                    App = TMApplication.IS,
                    Region = ConfigRegion.EU,
                    DBMList = new int[] { 20 },
                    FBList = new int[] { 10, 11 },//1540-1580,
                    Beams = new SensorBeamTypes[] {
                        SensorBeamTypes.AntennaType171_W3}//1540-1560,
                });

                // Key 306 is the Enf W3 entry of the 300 range and has the same lists as IS keys
                // 305 and 307.
                configs.Add(306, new FWConfigPredefs
                {
                    ID = 306,
                    App = TMApplication.Enf,
                    Region = ConfigRegion.EU,
                    DBMList = new int[] { 20 },
                    FBList = new int[] { 10, 11 },//1540-1580,
                    Beams = new SensorBeamTypes[] {
                        SensorBeamTypes.AntennaType171_W3}//1540-1560,
                });

                configs.Add(307, new FWConfigPredefs
                {
                    ID = 307,
                    App = TMApplication.IS,
                    Region = ConfigRegion.EU,
                    DBMList = new int[] { 20 },
                    FBList = new int[] { 10, 11 },//1540-1580,
                    Beams = new SensorBeamTypes[] {
                        SensorBeamTypes.AntennaType171_W3}//1540-1560,
                });

                configs.Add(308, new FWConfigPredefs
                {
                    ID = 308,
                    App = TMApplication.SB,
                    Region = ConfigRegion.EU,
                    DBMList = new int[] { 20 },
                    FBList = new int[] { 12 },//1540-1560,
                    Beams = new SensorBeamTypes[] {
                        SensorBeamTypes.AntennaType171_W4}//1540-1560,
                });

                // Key 312 starts the China half of the 300 range, ten above its EU twin 302.
                configs.Add(312, new FWConfigPredefs
                {
                    ID = 312,
                    App = TMApplication.IS,
                    Region = ConfigRegion.China,
                    DBMList = new int[] { 20 }, //79GHz is ETSI
                    FBList = new int[] { 3, 2, 4, 5 },//1520-1540,
                    Beams = new SensorBeamTypes[] {
                        SensorBeamTypes.AntennaType171_W1_79GHz}//1520-1540,
                });

                configs.Add(313, new FWConfigPredefs
                {
                    ID = 313,
                    App = TMApplication.IS,
                    Region = ConfigRegion.China,
                    DBMList = new int[] { 20 },
                    FBList = new int[] { 7, 6, 8, 9 },//1520-1560,
                    Beams = new SensorBeamTypes[] {
                        SensorBeamTypes.AntennaType171_W2_79GHz}//1520-1560,
                });

                configs.Add(314, new FWConfigPredefs
                {
                    ID = 314,
                    App = TMApplication.HW,
                    Region = ConfigRegion.China,
                    DBMList = new int[] { 20 },
                    FBList = new int[] { 7, 6, 8, 9 },//1520-1560,
                    Beams = new SensorBeamTypes[] {
                        SensorBeamTypes.AntennaType171_W2_79GHz}//1520-1560,
                });

                configs.Add(315, new FWConfigPredefs
                {
                    ID = 315,
                    App = TMApplication.IS,
                    Region = ConfigRegion.China,
                    DBMList = new int[] { 20 },
                    FBList = new int[] { 10, 11 },//1540-1580,
                    Beams = new SensorBeamTypes[] {
                        SensorBeamTypes.AntennaType171_W3_79GHz}//1540-1560,
                });

                // Key 316 is the Enf China W3 entry, mirroring key 106.
                configs.Add(316, new FWConfigPredefs
                {
                    ID = 316,
                    App = TMApplication.Enf,
                    Region = ConfigRegion.China,
                    DBMList = new int[] { 20 },
                    FBList = new int[] { 10, 11 },//1540-1580,
                    Beams = new SensorBeamTypes[] {
                        SensorBeamTypes.AntennaType171_W3_79GHz}//1540-1560,
                });

                configs.Add(317, new FWConfigPredefs
                {
                    ID = 317,
                    App = TMApplication.IS,
                    Region = ConfigRegion.China,
                    DBMList = new int[] { 20 },
                    FBList = new int[] { 10, 11 },//1540-1580,
                    Beams = new SensorBeamTypes[] {
                        SensorBeamTypes.AntennaType171_W3_79GHz}//1540-1560,
                });

                configs.Add(318, new FWConfigPredefs
                {
                    ID = 318,
                    App = TMApplication.SB,
                    Region = ConfigRegion.China,
                    DBMList = new int[] { 20 },
                    FBList = new int[] { 12 },//1540-1560,
                    Beams = new SensorBeamTypes[] {
                        SensorBeamTypes.AntennaType171_W4_79GHz}//1540-1560,
                });
                // Key 600, with Region Unknown, holds only the W2 beam but lists FB 7, 6, 8, 9,
                // 10, 11, 12. These are the values of the W2, W3 and W4 rows combined.
                configs.Add(600, new FWConfigPredefs
                {
                    ID = 600,
                    App = TMApplication.IS,
                    Region = ConfigRegion.Unknown,
                    DBMList = new int[] { 20 },
                    FBList = new int[] { 7, 6, 8, 9, 10, 11, 12 },
                    Beams = new SensorBeamTypes[] {
                        SensorBeamTypes.AntennaType171_W2}//1520-1560,
                });

                // Key 601 narrows to FB 10 alone with the W3 beam. That is the first value of the
                // W3 rows' FB order 10, 11.
                configs.Add(601, new FWConfigPredefs
                {
                    ID = 601,
                    App = TMApplication.IS,
                    Region = ConfigRegion.Unknown,
                    DBMList = new int[] { 20 },
                    FBList = new int[] { 10},
                    Beams = new SensorBeamTypes[] {
                        SensorBeamTypes.AntennaType171_W3}//1540-1560,
                });

                // Key 602 narrows to FB 7 alone with the W2 beam, the first value of the W2 rows'
                // FB order 7, 6, 8, 9.
                configs.Add(602, new FWConfigPredefs
                {
                    ID = 602,
                    App = TMApplication.IS,
                    Region = ConfigRegion.Unknown,
                    DBMList = new int[] { 20 },
                    FBList = new int[] { 7 },
                    Beams = new SensorBeamTypes[] {
                        SensorBeamTypes.AntennaType171_W2}//1520-1560,
                });

                // Key 1001 pairs the W0 beam with FB 0, 1, and key 1101 does the same for China.
                // Keys 1002 to 1008 have the same contents as keys 2 to 8 apart from ID.
                configs.Add(1001, new FWConfigPredefs
                {
                    ID = 1001,
                    App = TMApplication.IS,
                    Region = ConfigRegion.EU,
                    DBMList = new int[] { 20 },
                    FBList = new int[] { 0, 1 },//1520-1540,
                    Beams = new SensorBeamTypes[] {
                        SensorBeamTypes.AntennaType171_W0}//1520-1540,
                });

                // Key 1002 matches key 2: the W1 beam with FB 3, 2, 4, 5.
                configs.Add(1002, new FWConfigPredefs
                {
                    ID = 1002,
                    App = TMApplication.IS,
                    Region = ConfigRegion.EU,
                    DBMList = new int[] { 20 },
                    FBList = new int[] { 3, 2, 4, 5 },//1520-1540,
                    Beams = new SensorBeamTypes[] {
                        SensorBeamTypes.AntennaType171_W1}//1520-1540,
                });

                configs.Add(1003, new FWConfigPredefs
                {
                    ID = 1003,
                    App = TMApplication.IS,
                    Region = ConfigRegion.EU,
                    DBMList = new int[] { 20 },
                    FBList = new int[] { 7, 6, 8, 9 },//1520-1560,
                    Beams = new SensorBeamTypes[] {
                        SensorBeamTypes.AntennaType171_W2}//1520-1560,
                });

                // Key 1004 is the HW W2 entry and matches key 4.
                configs.Add(1004, new FWConfigPredefs
                {
                    ID = 1004,
                    App = TMApplication.HW,
                    Region = ConfigRegion.EU,
                    DBMList = new int[] { 20 },
                    FBList = new int[] { 7, 6, 8, 9 },//1520-1560,
                    Beams = new SensorBeamTypes[] {
                        SensorBeamTypes.AntennaType171_W2}//1520-1560,
                });

                configs.Add(1005, new FWConfigPredefs
                {
                    ID = 1005,
                    App = TMApplication.IS,
                    Region = ConfigRegion.EU,
                    DBMList = new int[] { 20 },
                    FBList = new int[] { 10, 11 },//1540-1580,
                    Beams = new SensorBeamTypes[] {
                        SensorBeamTypes.AntennaType171_W3}//1540-1560,
                });

                // Key 1006 is the Enf W3 entry and matches key 6.
                configs.Add(1006, new FWConfigPredefs
                {
                    ID = 1006,
                    App = TMApplication.Enf,
                    Region = ConfigRegion.EU,
                    DBMList = new int[] { 20 },
                    FBList = new int[] { 10, 11 },//1540-1580,
                    Beams = new SensorBeamTypes[] {
                        SensorBeamTypes.AntennaType171_W3}//1540-1560,
                });

                configs.Add(1007, new FWConfigPredefs
                {
                    ID = 1007,
                    App = TMApplication.IS,
                    Region = ConfigRegion.EU,
                    DBMList = new int[] { 20 },
                    FBList = new int[] { 10, 11 },//1540-1580,
                    Beams = new SensorBeamTypes[] {
                        SensorBeamTypes.AntennaType171_W3}//1540-1560,
                });

                // Key 1008 is the SB W4 entry and matches key 8.
                configs.Add(1008, new FWConfigPredefs
                {
                    ID = 1008,
                    App = TMApplication.SB,
                    Region = ConfigRegion.EU,
                    DBMList = new int[] { 20 },
                    FBList = new int[] { 12 },//1540-1560,
                    Beams = new SensorBeamTypes[] {
                        SensorBeamTypes.AntennaType171_W4}//1540-1560,
                });


                // Keys 1013 to 1018 have fields identical to 1003 to 1008 apart from ID. The range
                // has no keys 1009 to 1012.
                configs.Add(1013, new FWConfigPredefs
                {
                    ID = 1013,
                    App = TMApplication.IS,
                    Region = ConfigRegion.EU,
                    DBMList = new int[] { 20 },
                    FBList = new int[] { 7, 6, 8, 9 },//1520-1560+Time,
                    Beams = new SensorBeamTypes[] {
                        SensorBeamTypes.AntennaType171_W2}//1520-1560+Time,
                });

                configs.Add(1014, new FWConfigPredefs
                {
                    ID = 1014,
                    App = TMApplication.HW,
                    Region = ConfigRegion.EU,
                    DBMList = new int[] { 20 },
                    FBList = new int[] { 7, 6, 8, 9 },//1520-1560+Time,
                    Beams = new SensorBeamTypes[] {
                        SensorBeamTypes.AntennaType171_W2}//1520-1560+Time,
                });

                // Key 1015 repeats the IS W3 lists of key 1005.
                configs.Add(1015, new FWConfigPredefs
                {
                    ID = 1015,
                    App = TMApplication.IS,
                    Region = ConfigRegion.EU,
                    DBMList = new int[] { 20 },
                    FBList = new int[] { 10, 11 },//1540-1580+Time,
                    Beams = new SensorBeamTypes[] {
                        SensorBeamTypes.AntennaType171_W3}//1540-1560+Time,
                });

                configs.Add(1016, new FWConfigPredefs
                {
                    ID = 1016,
                    App = TMApplication.Enf,
                    Region = ConfigRegion.EU,
                    DBMList = new int[] { 20 },
                    FBList = new int[] { 10, 11 },//1540-1580+Time,
                    Beams = new SensorBeamTypes[] {
                        SensorBeamTypes.AntennaType171_W3}//1540-1560+Time,
                });

                configs.Add(1017, new FWConfigPredefs
                {
                    ID = 1017,
                    App = TMApplication.IS,
                    Region = ConfigRegion.EU,
                    DBMList = new int[] { 20 },
                    FBList = new int[] { 10, 11 },//1540-1580+Time,
                    Beams = new SensorBeamTypes[] {
                        SensorBeamTypes.AntennaType171_W3}//1540-1560+Time,
                });

                // Key 1018 repeats the SB entry of key 1008.
                configs.Add(1018, new FWConfigPredefs
                {
                    ID = 1018,
                    App = TMApplication.SB,
                    Region = ConfigRegion.EU,
                    DBMList = new int[] { 20 },
                    FBList = new int[] { 12 },//1540-1560+Time,
                    Beams = new SensorBeamTypes[] {
                        SensorBeamTypes.AntennaType171_W4}//1540-1560+Time,
                });

                // Keys 1101 to 1108 mirror 1001 to 1008 for China with the _79GHz beams, again ten
                // hundred above the corresponding low keys 1 to 8 except for 1101, whose W0 entry
                // has no low-key twin.
                configs.Add(1101, new FWConfigPredefs    //79GHz
                {
                    ID = 1101,
                    App = TMApplication.IS,
                    Region = ConfigRegion.China,
                    DBMList = new int[] { 20 },
                    FBList = new int[] { 0, 1 },//1520-1540,
                    Beams = new SensorBeamTypes[] {
                        SensorBeamTypes.AntennaType171_W0_79GHz}//1520-1540,
                });

                configs.Add(1102, new FWConfigPredefs    //79GHz
                {
                    ID = 1102,
                    App = TMApplication.IS,
                    Region = ConfigRegion.China,
                    DBMList = new int[] { 20 },
                    FBList = new int[] { 3, 2, 4, 5 },//1520-1540,
                    Beams = new SensorBeamTypes[] {
                        SensorBeamTypes.AntennaType171_W1_79GHz}//1520-1540,
                });

                configs.Add(1103, new FWConfigPredefs
                {
                    ID = 1103,
                    App = TMApplication.IS,
                    Region = ConfigRegion.China,
                    DBMList = new int[] { 20 },
                    FBList = new int[] { 7, 6, 8, 9 },//1520-1560,
                    Beams = new SensorBeamTypes[] {
                        SensorBeamTypes.AntennaType171_W2_79GHz}//1520-1560,
                });

                // Key 1104 is the HW China W2 entry.
                configs.Add(1104, new FWConfigPredefs
                {
                    ID = 1104,
                    App = TMApplication.HW,
                    Region = ConfigRegion.China,
                    DBMList = new int[] { 20 },
                    FBList = new int[] { 7, 6, 8, 9 },//1520-1560,
                    Beams = new SensorBeamTypes[] {
                        SensorBeamTypes.AntennaType171_W2_79GHz}//1520-1560,
                });

                configs.Add(1105, new FWConfigPredefs
                {
                    ID = 1105,
                    App = TMApplication.IS,
                    Region = ConfigRegion.China,
                    DBMList = new int[] { 20 },
                    FBList = new int[] { 10, 11 },//1540-1580,
                    Beams = new SensorBeamTypes[] {
                        SensorBeamTypes.AntennaType171_W3_79GHz}//1540-1560,
                });

                configs.Add(1106, new FWConfigPredefs
                {
                    ID = 1106,
                    App = TMApplication.Enf,
                    Region = ConfigRegion.China,
                    DBMList = new int[] { 20 },
                    FBList = new int[] { 10, 11 },//1540-1580,
                    Beams = new SensorBeamTypes[] {
                        SensorBeamTypes.AntennaType171_W3_79GHz}//1540-1560,
                });

                configs.Add(1107, new FWConfigPredefs
                {
                    ID = 1107,
                    App = TMApplication.IS,
                    Region = ConfigRegion.China,
                    DBMList = new int[] { 20 },
                    FBList = new int[] { 10, 11 },//1540-1580,
                    Beams = new SensorBeamTypes[] {
                        SensorBeamTypes.AntennaType171_W3_79GHz}//1540-1560,
                });

                // Key 1108 is the SB China entry, with W4_79GHz and FB 12.
                configs.Add(1108, new FWConfigPredefs
                {
                    ID = 1108,
                    App = TMApplication.SB,
                    Region = ConfigRegion.China,
                    DBMList = new int[] { 20 },
                    FBList = new int[] { 12 },//1540-1560,
                    Beams = new SensorBeamTypes[] {
                        SensorBeamTypes.AntennaType171_W4_79GHz}//1540-1560,
                });


                // Keys 1113 to 1118 have fields identical to 1103 to 1108 apart from ID, just as
                // 1013 to 1018 match 1003 to 1008.
                configs.Add(1113, new FWConfigPredefs
                {
                    ID = 1113,
                    App = TMApplication.IS,
                    Region = ConfigRegion.China,
                    DBMList = new int[] { 20 },
                    FBList = new int[] { 7, 6, 8, 9 },//1520-1560+Time,
                    Beams = new SensorBeamTypes[] {
                        SensorBeamTypes.AntennaType171_W2_79GHz}//1520-1560+Time,
                });

                configs.Add(1114, new FWConfigPredefs
                {
                    ID = 1114,
                    App = TMApplication.HW,
                    Region = ConfigRegion.China,
                    DBMList = new int[] { 20 },
                    FBList = new int[] { 7, 6, 8, 9 },//1520-1560+Time,
                    Beams = new SensorBeamTypes[] {
                        SensorBeamTypes.AntennaType171_W2_79GHz}//1520-1560+Time,
                });

                configs.Add(1115, new FWConfigPredefs
                {
                    ID = 1115,
                    App = TMApplication.IS,
                    Region = ConfigRegion.China,
                    DBMList = new int[] { 20 },
                    FBList = new int[] { 10, 11 },//1540-1580+Time,
                    Beams = new SensorBeamTypes[] {
                        SensorBeamTypes.AntennaType171_W3_79GHz}//1540-1560+Time,
                });

                // Key 1116 is the Enf China W3 entry of this last group.
                configs.Add(1116, new FWConfigPredefs
                {
                    ID = 1116,
                    App = TMApplication.Enf,
                    Region = ConfigRegion.China,
                    DBMList = new int[] { 20 },
                    FBList = new int[] { 10, 11 },//1540-1580+Time,
                    Beams = new SensorBeamTypes[] {
                        SensorBeamTypes.AntennaType171_W3_79GHz}//1540-1560+Time,
                });

                configs.Add(1117, new FWConfigPredefs
                {
                    ID = 1117,
                    App = TMApplication.IS,
                    Region = ConfigRegion.China,
                    DBMList = new int[] { 20 },
                    FBList = new int[] { 10, 11 },//1540-1580+Time,
                    Beams = new SensorBeamTypes[] {
                        SensorBeamTypes.AntennaType171_W3_79GHz}//1540-1560+Time,
                });

                // Key 1118 is the last T171 entry.
                configs.Add(1118, new FWConfigPredefs
                {
                    ID = 1118,
                    App = TMApplication.SB,
                    Region = ConfigRegion.China,
                    DBMList = new int[] { 20 },
                    FBList = new int[] { 12 },//1540-1560+Time,
                    Beams = new SensorBeamTypes[] {
                        SensorBeamTypes.AntennaType171_W4_79GHz}//1540-1560+Time,
                });

                // Publishes the T171 table.
                FWConfigurationsT171 = configs;

                // A fresh dictionary starts the T157 table, the last one built here.
                configs = new Dictionary<int, FWConfigPredefs>();
                // Key 0 has App and Region Unknown, a single FB value, 0, and the single W0 beam.
                configs.Add(0, new FWConfigPredefs
                {
                    ID = 0,
                    App = TMApplication.Unknown,
                    Region = ConfigRegion.Unknown,
                    DBMList = new int[] { 20 },
                    FBList = new int[] { 0 },//77.98-80.37
                    Beams = new SensorBeamTypes[] {
                        SensorBeamTypes.AntennaType157_W0}
                });

                // Key 3 holds the same lists as key 0 but sets App IS and Region EU. The table has
                // no keys 1 or 2, so it contains only these two entries.
                configs.Add(3, new FWConfigPredefs
                {
                    ID = 3,
                    App = TMApplication.IS,
                    Region = ConfigRegion.EU,
                    DBMList = new int[] { 20 },
                    FBList = new int[] { 0 },//77.98-80.37
                    Beams = new SensorBeamTypes[] {
                        SensorBeamTypes.AntennaType157_W0}
                });
                // Publishes the T157 table, the last of the nine. With this assignment the static
                // constructor finishes and every table member is set.
                FWConfigurationsT157 = configs;
            }
        }
    }
}

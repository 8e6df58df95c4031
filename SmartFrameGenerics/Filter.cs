/*
 * Decides whether a data item passes a user filter built from three settings strings: channel
 * numbers, identifiers, and ports with indices. The constructor parses each string through
 * PreValueSet into a list or a packed port set, and PreValueSet can be called again later to
 * reparse a single setting by its property name. DataOKForFilter then tests an item against all
 * three, where a null or empty list lets everything through and FilterType DoNotShow inverts each
 * match. Separate static helpers parse, merge and print channel lists written as "~(1;[3-5])",
 * where a '~' before the parenthesis makes a blacklist.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using SmartFrame.Util;

namespace SmartFrame.Generic
{
    public class Filter
    {
        /// <summary>
        /// Region and list markers used by the port filter syntax, such as "{12,[20-25]:3}".
        /// </summary>
        private const char
            Region = '-',
            StartItem = '{',
            EndItem = '}',
            StartList = '[',
            EndList = ']',
            StartCANList = '(',
            EndCANList = ')';

        private const string
            InvertedList = "~";
        /// <summary>
        /// ';' separates items in both syntaxes, ':' splits port IDs from indices inside one port
        /// item, and ',' separates entries inside a port or index list.
        /// </summary>
        private static char[] ItemSplitter = { ';' };
        private static char[] PortSplitter = { ':' };
        private static char[] ListSplitter = { ',' };

        /// <summary>
        /// UseAny means no restriction and carries a null list; WhiteList keeps only the listed
        /// numbers and BlackList drops them, as produced by GetCANList and combined by MergeLists.
        /// </summary>
        public enum ListType
        {
            WhiteList, BlackList, UseAny
        }

        /// <summary>
        /// DoNotShow turns every configured list into an exclusion list through the XOR at the end
        /// of each *OKForfilter check.
        /// </summary>
        public enum FilterType
        {
            ShowOnly = 0, DoNotShow = 1
        }

        /// <summary>
        /// The three strings are read when the filter is built or reparsed, while ApplyFilter and
        /// FilterType are read again on every DataOKForFilter call.
        /// </summary>
        public interface IParameter
        {
            bool ApplyFilter { get; }
            FilterType FilterType { get; }
            string FilterChannelList { get; }
            string FilterIDs { get; }
            string FilterPorts { get; }
        }

        /// <summary>
        /// A null list means the setting could not be parsed and the filter lets everything
        /// through.
        /// </summary>
        private List<int> FilterCANNrList { get; set; } = new List<int>();
        private List<int> FilterCANIDList { get; set; } = new List<int>();
        /// <summary>
        /// Holds entries packed by AddPortDefs as port * 1000 + index; like the lists, null means
        /// the setting could not be parsed and lets everything through.
        /// </summary>
        private HashSet<long> FilterPortSet { get; set; } = new HashSet<long>();

        /// <summary>
        /// Settings is stored first because the next lines read the strings through it; a null
        /// settings throws at the first read.
        /// </summary>
        public Filter(IParameter settings)
        {
            Settings = settings;
            PreValueSet(nameof(settings.FilterChannelList), Settings.FilterChannelList);
            PreValueSet(nameof(settings.FilterIDs), Settings.FilterIDs);
            PreValueSet(nameof(settings.FilterPorts), Settings.FilterPorts);
        }

        /// <summary>
        /// The case labels are plain property names such as "FilterIDs"; an unknown name is
        /// ignored. A new value replaces the parsed list, so the filter can change without being
        /// rebuilt.
        /// </summary>
        public void PreValueSet(string name, string value)
        {
            switch (name)
            {
                default:
                break;
                case nameof(Settings.FilterChannelList):
                // Channel numbers have no upper bound; IDs are capped at 2048 and ports are parsed
                // separately.
                FilterCANNrList = ParseCanSettings(value, int.MaxValue);
                break;
                case nameof(Settings.FilterIDs):
                FilterCANIDList = ParseCanSettings(value, 2048);
                break;
                case nameof(Settings.FilterPorts):
                FilterPortSet = ParsePortSettings(value);
                break;
            }
        }

        private IParameter Settings { get; set; }

        /// <summary>
        /// Items are separated by ';' and are either single numbers or "[a-b]" ranges. For example,
        /// "1;[3-5]" gives 1,3,4,5. Values are clamped to 0..maxValue and duplicates are dropped. A
        /// malformed item or a null input returns null.
        /// </summary>
        public static List<int> ParseCanSettings(string canSettings, int maxValue)
        {
            try
            {
                // A null string throws here, and the catch below turns that into null, the
                // pass-everything state.
                string[] items = canSettings.Split(ItemSplitter);
                List<int> l = new List<int>();
                l.Clear();
                foreach (string item in items)
                {
                    if (string.IsNullOrWhiteSpace(item))
                    {
                        continue;
                    }
                    // For "[3-5]" the '-' is at index 2, so start is Substring(1, 1) = "3" and end
                    // is Substring(3, 5 - 2 - 2 = 1) = "5".
                    if (item.StartsWith("[") && item.EndsWith("]") && item.Contains('-'))
                    {
                        string start = item.Substring(1, (item.IndexOf('-') - 1));
                        string end = item.Substring((item.IndexOf('-') + 1), (item.Length - item.IndexOf('-') - 2));
                        int s = Math.Max(0, HMIConverter.getInt(start, int.MaxValue));
                        int e = Math.Min(maxValue, HMIConverter.getInt(end, int.MinValue));
                        // If the start is above the end after clamping, the loop adds nothing
                        // rather than failing.
                        for (int i = s; i <= e; i++)
                        {
                            if (!l.Contains(i))
                            {
                                l.Add(i);
                            }
                        }
                    }
                    else if (!item.StartsWith("[") && !item.EndsWith("]") && !item.Contains('-'))
                    {
                        // An unparsable item is read as int.MaxValue and then clamped, so it
                        // becomes maxValue.
                        int i = Math.Min(maxValue, Math.Max(0, HMIConverter.getInt(item, int.MaxValue)));
                        if (!l.Contains(i))
                        {
                            l.Add(i);
                        }
                    }
                    else
                    {
                        // Mixed forms such as "[3" or "-3" make the whole setting invalid instead
                        // of skipping only that item.
                        return null;
                    }
                }
                return l;
            }
            catch { }
            return null;
        }

        /// <summary>
        /// For "~(1;[3-5])", s is 1 and e is 7, the text before '(' holds '~', and the list parses
        /// to 1,3,4,5, giving a blacklist. Text after ')' is ignored, and a missing, empty or
        /// unparsable list gives UseAny with a null list.
        /// </summary>
        public static Tuple<ListType, List<int>> GetCANList(string canNumber)
        {
            if (string.IsNullOrWhiteSpace(canNumber))
            {
                return new Tuple<ListType, List<int>>(ListType.UseAny, null);
            }

            canNumber = canNumber.Trim();

            int s = canNumber.IndexOf('(');
            if (0 > s)
            {
                return new Tuple<ListType, List<int>>(ListType.UseAny, null);
            }

            // e is measured from just after '('. A value of 0 means "()", which is treated as no
            // list.
            int e = canNumber.Substring(s + 1).IndexOf(')');
            if (0 >= e)
            {
                return new Tuple<ListType, List<int>>(ListType.UseAny, null);
            }

            // A '~' anywhere before '(' turns the list into a blacklist.
            ListType blackList = (0 <= canNumber.Substring(0, s).IndexOf("~")) ? ListType.BlackList : ListType.WhiteList;

            List<int> l = ParseCanSettings(canNumber.Substring(s+1, e), int.MaxValue);
            if (null == l || !l.Any())
            {
                return new Tuple<ListType, List<int>>(ListType.UseAny, null);
            }

            return new Tuple<ListType, List<int>>(blackList, l);
        }

        /// <summary>
        /// Changes the lists it is given in place and returns one of them. Merging two blacklists
        /// gives their union, a whitelist with a blacklist gives the difference, and two whitelists
        /// give the intersection.
        /// </summary>
        public static Tuple<ListType, List<int>> MergeLists(Tuple<ListType, List<int>> l1, Tuple<ListType, List<int>> l2)
        {
            // A UseAny side adds no restriction, so the other side is returned unchanged.
            if (null == l1.Item2 || ListType.UseAny == l1.Item1)
            {
                return l2;
            }
            if (null == l2.Item2 || ListType.UseAny == l2.Item1)
            {
                return l1;
            }
            if (ListType.BlackList == l2.Item1)
            {
                if (ListType.BlackList == l1.Item1)
                {
                    foreach (int i in l2.Item2)
                    {
                        if (!l1.Item2.Contains(i))
                        {
                            l1.Item2.Add(i);
                        }
                    }
                }
                else
                {
                    // A whitelist minus a blacklist stays a whitelist: (1,2,3) merged with ~(2)
                    // gives (1,3).
                    foreach (int i in l2.Item2)
                    {
                        l1.Item2.Remove(i);
                    }
                }
                return l1;
            }
            // Here l1 is a blacklist and l2 a whitelist, so the blacklisted numbers are removed
            // from l2 and l2 is returned.
            if (ListType.BlackList == l1.Item1)
            {
                foreach (int i in l1.Item2)
                {
                    l2.Item2.Remove(i);
                }
            }
            else
            {
                // Loops over a copy because l2 is changed while it is read.
                foreach (int i in new List<int>(l2.Item2))
                {
                    // Intersection: (1,2,3) with (2,3,4) leaves (2,3) in l2. An empty result is a
                    // whitelist that IsNoMatch reports.
                    if (!l1.Item2.Contains(i))
                    {
                        l2.Item2.Remove(i);
                    }
                }
            }
            return l2;
        }

        public static bool IsUseAny(Tuple<ListType, List<int>> l)
        {
            return (ListType.UseAny == l.Item1 || null == l.Item2);
        }

        /// <summary>
        /// A whitelist emptied by MergeLists means nothing can pass. Item2 is read without a null
        /// check; StringOfList tests IsUseAny first, so a null list never reaches this line from
        /// there.
        /// </summary>
        public static bool IsNoMatch(Tuple<ListType, List<int>> l)
        {
            return (ListType.WhiteList == l.Item1 && !l.Item2.Any());
        }

        /// <summary>
        /// Writes back in the GetCANList syntax: a blacklist holding 5,1,2,3 gives "~([1-3];5)",
        /// and the list is left sorted by SplitList. UseAny and empty whitelists give an empty
        /// string.
        /// </summary>
        public static string StringOfList(Tuple<ListType, List<int>> l)
        {
            if (IsUseAny(l) || IsNoMatch(l))
            {
                return string.Empty;
            }
            return $"{((ListType.BlackList == l.Item1)?"~":string.Empty)}({stringOfList(l.Item2)})";
        }

        private static string stringOfList(List<int> l)
        {
            List<Tuple<int, int>> splittedList = SplitList(l);
            StringBuilder s = new StringBuilder();
            bool first = true;
            foreach (Tuple<int, int> pair in splittedList)
            {
                if (first)
                {
                    first = false;
                }
                else
                {
                    // Appends the char array, which adds the ';' separator.
                    s.Append(ItemSplitter);
                }
                // A single value prints bare and a run prints as "[a-b]", which ParseCanSettings
                // reads back as the same numbers.
                if (pair.Item1 == pair.Item2)
                {
                    s.Append(pair.Item1);
                }
                else
                {
                    s.Append('[');
                    s.Append(pair.Item1);
                    s.Append('-');
                    s.Append(pair.Item2);
                    s.Append(']');
                }
            }
            return s.ToString();
        }

        /// <summary>
        /// Sorts the caller's list in place, then folds consecutive runs into pairs. For example,
        /// 1,2,3,7 gives (1,3),(7,7).
        /// </summary>
        private static List<Tuple<int, int>> SplitList(List<int> l)
        {
            l.Sort();
            List<Tuple<int, int>> result = new List<Tuple<int, int>>();
            for (int i = 0; i < l.Count; i++)
            {
                int j = i;
                // j moves forward while each next value is exactly one higher. For 1,2,3,7, j goes
                // to 1, then to 2, and stops before 7. i then jumps to j so that the loop's i++
                // moves on to 7 and the run is not visited again.
                if (i < (l.Count - 1) && (l[i + 1] == (l[i] + 1)))
                {
                    j++;
                    for (; j < (l.Count - 1) && (l[j + 1] == (l[j] + 1)); j++) ;
                }
                result.Add(new Tuple<int, int>(l[i], l[j]));
                i = j;
            }

            return result;
        }

        /// <summary>
        /// "{12,[20-25]:3}" gives "12,[20-25]:3". A missing '{' keeps the text from the start, and
        /// a missing '}' keeps it to the end.
        /// </summary>
        private string GetItemString(string src)
        {
            int start = src.IndexOf(StartItem);
            if (0 <= start)
            {
                src = src.Substring(start + 1);
            }
            int end = src.IndexOf(EndItem);
            if (0 > end)
            {
                return src;
            }
            return src.Substring(0, end);
        }

        /// <summary>
        /// Text before ':' lists port IDs and text after it lists indices. For "12,[20-25]:3" the
        /// IDs are 12 and 20 to 25 and the only index is 3. An item with more than one ':' is
        /// dropped.
        /// </summary>
        private void ParseItem(string src, HashSet<long> result)
        {
            string bla = GetItemString(src);
            if (string.IsNullOrWhiteSpace(bla))
            {
                return;
            }

            string[] items = bla.Split(PortSplitter);
            List<int> ids = new List<int>();
            List<int> indices = new List<int>();
            switch (items.Length)
            {
                // Split never returns an empty array, so case 0 cannot happen.
                case 0: return;
                case 1:
                    {
                        // A port with no index part gets index 255, which matches any index.
                        indices.Add(255);
                        break;
                    }
                case 2:
                    {
                        ParseList(items[1], indices, 255);
                        break;
                    }
                default: return;
            }
            // Port IDs get no upper clamp, while index ranges above were capped at 255.
            ParseList(items[0], ids, int.MaxValue);
            AddPortDefs(ids, indices, result);
        }

        private void ParseList(string src, List<int> result, int maxValue = 255)
        {
            string[] items = src.Split(ListSplitter);
            foreach (string item in items)
            {
                // An entry that starts with '-', such as "-3", fits neither branch below and is
                // ignored.
                int reg = item.IndexOf(Region);
                // Needs at least one character before '-' and two after it, as in "2-5]".
                if ((1 <= reg) && (reg < (item.Length - 2)))
                {
                    // For "[20-25]", reg is 3 and the '[' search over the first two characters
                    // finds 0, so st is 1 and start is "20"; ed is 6, so end is Substring(4, 2) =
                    // "25". Without '[' the search returns -1 and st becomes 0.
                    int st = Math.Max(0, item.IndexOf(StartList, 0, (reg - 1)) + 1);
                    string start = item.Substring(st, (reg - st));
                    int ed = item.IndexOf(EndList, reg);
                    if (0 > ed)
                    {
                        ed = (item.Length - 1);
                    }
                    string end = item.Substring((reg + 1), (ed - reg - 1));
                    // A range is clamped to start at 0 and end at maxValue; a start above the end
                    // adds nothing.
                    int s = Math.Max(0, HMIConverter.getInt(start, int.MaxValue));
                    int e = Math.Min(maxValue, HMIConverter.getInt(end, int.MinValue));
                    for (int i = s; i <= e; i++)
                    {
                        if (!result.Contains(i))
                        {
                            result.Add(i);
                        }
                    }
                }
                else if ((0 != reg) && (reg < (item.Length - 1)))
                {
                    try
                    {
                        // Single values are not clamped to maxValue, so an index above 255 is kept
                        // here and dropped later by AddPortDefs. Empty entries, such as from ",,",
                        // fail the test above; if getValidInt throws, the empty catch skips only
                        // this entry.
                        int i = HMIConverter.getValidInt(item);
                        if (!result.Contains(i))
                        {
                            result.Add(i);
                        }
                    }
                    catch { }
                    continue;
                }
            }
        }

        /// <summary>
        /// Every port is paired with every index, so ports 12 and 20 with index 3 give 12003 and
        /// 20003.
        /// </summary>
        private void AddPortDefs(List<int> portIDs, List<int> portIndices, HashSet<long> result)
        {
            foreach (int port in portIDs)
            {
                foreach (int idx in portIndices)
                {
                    // A negative index is stored as 255, the wildcard.
                    if (255 < idx)
                    {
                        continue;
                    }
                    // Each entry is packed as port * 1000 + index. For example, port 12 with index
                    // 3 is stored as 12003.
                    result.Add(((((long)port) * 1000) + ((0 > idx) ? 255 : idx)));
                }
            }
        }

        /// <summary>
        /// A null string throws on Split and returns null, so the port check passes everything. A
        /// string with no usable items gives an empty set, which also passes everything.
        /// </summary>
        private HashSet<long> ParsePortSettings(string portSettings)
        {
            try
            {
                string[] items = portSettings.Split(ItemSplitter);
                HashSet<long> portDefs = new HashSet<long>();
                foreach (string item in items)
                {
                    ParseItem(item, portDefs);
                }
                return portDefs;
            }
            catch { }
            return null;
        }

        /// <summary>
        /// True when the item passes the channel, ID and port lists; always true while the filter
        /// is not applied.
        /// </summary>
        public bool DataOKForFilter(SmartFrame.Basic.SFDataItem data)
        {
            if (!Settings.ApplyFilter)
            {
                return true;
            }
            // Ident and PortID are cast to int before comparing. Each check returns true for a
            // null or empty list, so only the lists that are set can reject the item.
            return CANNrOKForfilter(data.CAN) && CANIDOKForfilter((int)data.Ident) && PortOKForfilter((int)data.PortID, data.PortIdx);
        }

        private bool CANNrOKForfilter(int ch)

        {
            // These early returns come before the XOR, so an empty list excludes nothing even
            // under DoNotShow.
            if (null == FilterCANNrList)
            {
                return true;
            }
            if (!FilterCANNrList.Any())
            {
                return true;
            }
            // XOR flips the result for DoNotShow, so the list is used as a blacklist.
            return FilterCANNrList.Contains(ch) ^
                        (Settings.FilterType == FilterType.DoNotShow);
        }

        private bool CANIDOKForfilter(int ident)
        {
            if (null == FilterCANIDList)
            {
                return true;
            }
            if (!FilterCANIDList.Any())
            {
                return true;
            }
            return FilterCANIDList.Contains(ident) ^
                        (Settings.FilterType == FilterType.DoNotShow);
        }

        private bool PortOKForfilter(int portID, int portIdx)
        {
            if (FilterPortSet == null)
            {
                return true;
            }
            if (FilterPortSet.Count == 0)
            {
                return true;
            }
            // The set is scanned instead of looked up directly because an entry with index 255
            // matches any index, which a lookup of port * 1000 + index would miss.
            bool found = false;
            foreach (long port in FilterPortSet)
            {
                if (0 > port)
                {
                    continue;
                }
                // Integer division recovers the port and the remainder the index: 12003 / 1000 =
                // 12 and 12003 % 1000 = 3.
                if (port / 1000 != portID)
                {
                    continue;
                }

                int idx = (int)(port % 1000);

                // A stored index of 255 or more matches every index of the port.
                if (255 > idx && idx != portIdx)
                {
                    continue;
                }
                found = true;
                break;
            }
            // Under DoNotShow a matching port rejects the item and a miss lets it through.
            return found ^
                        (Settings.FilterType == FilterType.DoNotShow);
        }
    }
}

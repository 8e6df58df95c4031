/*
 * Records the parameter queries still pending, grouped by attempt number, and reports on them.
 * Both public AddQueries overloads walk a dictionary keyed by attempt and pass each entry to the
 * private overload. That overload merges the entry into the existing PendingQueryItem for that
 * attempt or creates one, so repeated calls for the same attempt accumulate. GetWorstDevices reads
 * the map to name the devices with queries at or above a given attempt, and GetSummary renders one
 * count line per attempt.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using SmartFrame.Basic;
using Tuple = System.Tuple;

namespace SmartFrame.App.Manager.Helper
{
    public class PendingQueriesSnapshot
    {
        /// <summary>
        /// Free text that appears only in the header line of GetSummary.
        /// </summary>
        public string AdditionalInfo { get; private set; }

        /// <summary>
        /// Keyed by attempt number; entries made here hold a PendingQueryItem whose Attempt equals
        /// its key.
        /// </summary>
        public Dictionary<int, PendingQueryItem> Queries { get; private set; }

        public PendingQueriesSnapshot(string additionalInfo)
        {
            this.AdditionalInfo = additionalInfo;
            this.Queries = new Dictionary<int, PendingQueryItem>();
        }

        public void AddQueries(Dictionary<int, IEnumerable<ParameterBatchHelperUtils.ParameterQueryToSend>> queries)
        {
            if (queries == null)
            {
                return;
            }

            foreach (var item in queries)
            {
                this.AddQueries(item.Key, item.Value);
            }
        }

        /// <summary>
        /// UAT queries go through the same private overload: IEnumerable&lt;T&gt; is covariant and
        /// UATParameterQueryToSend derives from ParameterQueryToSend, so no conversion step is
        /// needed.
        /// </summary>
        public void AddQueries(Dictionary<int, IEnumerable<ParameterBatchHelperUtils.UATParameterQueryToSend>> queries)
        {
            if (queries == null)
            {
                return;
            }

            foreach (var item in queries)
            {
                this.AddQueries(item.Key, item.Value);
            }
        }

        private void AddQueries(int attempt, IEnumerable<ParameterBatchHelperUtils.ParameterQueryToSend> queries)
        {
            // A null sequence is skipped here, which also keeps null away from the list
            // constructor in PendingQueryItem, which would throw.
            if (queries == null)
            {
                return;
            }

            if (this.Queries.ContainsKey(attempt))
            {
                this.Queries[attempt].AddQueries(queries);
            }
            else
            {
                this.Queries[attempt] = new PendingQueryItem(attempt, queries);
            }
        }

        /// <summary>
        /// Example: attempt 1 holds queries for devices (0,5) and optional (0,6), and attempt 3
        /// holds (0,5). With minAttempts 2, only (0,5) is returned. With minAttempts 1 and
        /// ignoreOptional set, (0,5) is returned once, because Distinct compares the tuples by
        /// value.
        /// </summary>
        public IEnumerable<Tuple<int, int>> GetWorstDevices(int minAttempts, bool ignoreOptional)
        {
            return this.Queries
                .Where(a => (a.Key >= minAttempts))
                .SelectMany(b => b.Value.Queries
                    .Where(d => ignoreOptional ? !d.IsOptional : true))
                .Select(c => new Tuple<int, int>(c.BusNr, c.DeviceID))
                .Distinct();
        }

        /// <summary>
        /// Example: attempts 1 and 2 holding 4 and 1 queries give the header line plus the lines
        /// "Attempt: 1 - Count: 4" and "Attempt: 2 - Count: 1".
        /// </summary>
        public string GetSummary()
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendLine($"Pending queries - {this.AdditionalInfo}:");
            foreach (var item in this.Queries)
            {
                sb.AppendLine($"Attempt: {item.Key} - Count: {item.Value.Queries.Count}");
            }

            return sb.TrimEnd().ToString();
        }
    }
}

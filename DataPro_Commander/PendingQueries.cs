/*
 * Groups outgoing parameter queries by the attempt number they were on, so a snapshot can report
 * how many queries remain per attempt and which bus/device pairs keep failing. Callers build a
 * PendingQueriesSnapshot with context text, feed it attempt-keyed query sets through either public
 * AddQueries overload, and then read GetWorstDevices or GetSummary. Both overloads funnel into one
 * private merge step, so queries for the same attempt end up in a single PendingQueryItem.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using SmartFrame.Basic;

namespace SmartFrame.Modules.DataPro.Commander
{
    public class PendingQueryItem
    {
        public int Attempt { get; private set; }
        public List<ParameterBatchHelperUtils.ParameterQueryToSend> Queries { get; private set; }

        public PendingQueryItem(int attempt, IEnumerable<ParameterBatchHelperUtils.ParameterQueryToSend> queries)
        {
            Attempt = attempt;
            // Copies the sequence so later AddQueries calls grow this item's own list; a null
            // sequence would throw here, which the snapshot's merge step avoids by checking for
            // null first.
            Queries = new List<ParameterBatchHelperUtils.ParameterQueryToSend>(queries);
        }

        public void AddQueries(IEnumerable<ParameterBatchHelperUtils.ParameterQueryToSend> queries)
        {
            if (queries == null)
                return;

            Queries.AddRange(queries);
        }
    }

    public class PendingQueriesSnapshot
    {
        public string AdditionalInfo { get; private set; }
        public Dictionary<int, PendingQueryItem> Queries { get; private set; }

        public PendingQueriesSnapshot(string additionalInfo)
        {
            AdditionalInfo = additionalInfo;
            Queries = new Dictionary<int, PendingQueryItem>();
        }

        //normal parameters
        public void AddQueries(Dictionary<int, IEnumerable<ParameterBatchHelperUtils.ParameterQueryToSend>>queries)
        {
            if (queries == null)
                return;

            foreach (var querySet in queries)
            {
                AddQueries(querySet.Key, querySet.Value);
            }
        }

        //UAT parameters
        public void AddQueries(Dictionary<int, IEnumerable<ParameterBatchHelperUtils.UATParameterQueryToSend>> queries)
        {
            if (queries == null)
                return;

            foreach (var querySet in queries)
            {
                AddQueries(querySet.Key, querySet.Value);
            }
        }

        private void AddQueries(int attempt, IEnumerable<ParameterBatchHelperUtils.ParameterQueryToSend> queries)
        {
            if (queries == null)
                return;

            // An attempt number seen again is appended to its existing item rather than replacing
            // it; for example, two sets keyed 2 give one item holding both.
            if (Queries.ContainsKey(attempt))
            {
                Queries[attempt].AddQueries(queries);
            }
            else
            {
                Queries[attempt] = new PendingQueryItem(attempt, queries);
            }
        }
        
        public IEnumerable<Tuple<int, int>> GetWorstDevices(int minAttempts, bool ignoreOptional)
        {
            // Keeps attempts at or above minAttempts, drops optional queries only when
            // ignoreOptional is true, and returns each (BusNr, DeviceID) pair once, since Tuple
            // compares by value.
            return Queries.Where(a => a.Key >= minAttempts)
                .SelectMany(b => b.Value.Queries.Where(d => ignoreOptional == false || d.IsOptional == false))
                .Select(c => new Tuple<int, int>(c.BusNr, c.DeviceID))
                .Distinct();
        }

        public string GetSummary()
        {
            StringBuilder summary = new StringBuilder();
            summary.AppendLine($"Pending queries - {AdditionalInfo}:");
            foreach (var pendingQuery in Queries)
            {
                summary.AppendLine($"Attempt: {pendingQuery.Key} - Count: {pendingQuery.Value.Queries.Count}");
            }

            return ParseUtil.TrimEnd(summary).ToString();
        }
    }
}

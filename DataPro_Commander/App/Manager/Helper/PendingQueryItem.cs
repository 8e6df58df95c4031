/*
 * Holds the accumulated queries of one attempt: the constructor copies the incoming sequence into
 * a new list, and AddQueries appends further batches while ignoring null.
 */
using System.Collections.Generic;

namespace SmartFrame.App.Manager.Helper
{
    public class PendingQueryItem
    {
        public int Attempt { get; private set; }

        public List<ParameterBatchHelperUtils.ParameterQueryToSend> Queries { get; private set; }

        public PendingQueryItem(int attempt, IEnumerable<ParameterBatchHelperUtils.ParameterQueryToSend> queries)
        {
            this.Attempt = attempt;
            // The list constructor throws ArgumentNullException on a null sequence;
            // PendingQueriesSnapshot filters out null before calling.
            this.Queries = new List<ParameterBatchHelperUtils.ParameterQueryToSend>(queries);
        }

        public void AddQueries(IEnumerable<ParameterBatchHelperUtils.ParameterQueryToSend> queries)
        {
            if (queries == null)
            {
                return;
            }

            this.Queries.AddRange(queries);
        }
    }
}

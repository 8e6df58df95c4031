namespace SmartFrame.Modules.DataPro.Interpretation
{
    using System;

    /// <summary>
    ///   Defines the results when <see cref="CheckBufferIntegrity" /> is called.
    /// </summary>
    [Flags]
    public enum PMOPartCompareResults
    {
        /// <summary>
        ///   Checks are not fully performed yet, the several values are not initialized yet completely.
        /// </summary>
        NotSet = 0,

        /// <summary>
        ///   Counter Checks (or checks against other redundant values) were not performed.
        /// </summary>
        NoCounterCheck = 1,

        /// <summary>
        ///   Counter Checks (or checks against other redundant values) failed.
        /// </summary>
        CounterCheckFailed = 2,

        /// <summary>
        ///   Consistency of Counter Checks (or checks against other redundant values) was verified.
        /// </summary>
        CounterCheckOK = 4,

        /// <summary>
        ///   Data Checks were not performed.
        /// </summary>
        NoDataCheck = 8,

        /// <summary>
        ///   Data Checks failed.
        /// </summary>
        DataCheckFailed = 16,

        /// <summary>
        ///   Data Check consistency was verified.
        /// </summary>
        DataCheckOK = 32,

        /// <summary>
        ///   CRCs were not checked.
        /// </summary>
        NoCheckSumCheck = 64,

        /// <summary>
        ///   CRCs were not consistent.
        /// </summary>
        CheckSumCheckFailed = 128,

        /// <summary>
        ///   CRCs were consistent.
        /// </summary>
        CheckSumCheckOk = 256
    }
}

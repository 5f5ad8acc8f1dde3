/*
 * Declares two process-history contracts: a store that opens runs, closes them by execution id,
 * appends sample batches, queries runs and samples asynchronously and purges expired data, and a
 * historian that receives process start and completion notifications.
 */
using System.Collections.Concurrent;
using BRAVANIA.Process.Models;

namespace Plugin.Platform.Process.Historian
{
    #region Interface

    /// <summary>
    /// Process 이력 저장소 계약.
    /// </summary>
    public interface IProcessDataStore
    {
        void BeginRun(ProcessRunRecord run);
        /// <summary>
        /// Closes a run by its Guid execution id rather than the record; errorMessage is nullable
        /// for runs without an error.
        /// </summary>
        void CompleteRun(Guid executionId, DateTime endTime, bool success, string? errorMessage, ProcessRunStatus runStatus);
        void Append(IReadOnlyList<ProcessSampleRecord> samples);

        Task<IReadOnlyList<ProcessRunRecord>> QueryRunsAsync(
            DateTime from, DateTime to, string? recipeName = null, string? lotId = null,
            int maxCount = 100, CancellationToken ct = default);

        /// <summary>
        /// The default cap of 200000 bounds how many samples one execution query returns.
        /// </summary>
        Task<IReadOnlyList<ProcessSampleRecord>> QuerySamplesAsync(
            Guid executionId, int maxCount = 200000, CancellationToken ct = default);

        int CleanupExpired();
    }

    /// <summary>
    /// Process 이력 수집 계약.
    /// </summary>
    public interface IProcessHistorian
    {
        void OnProcessStarted(ProcessExecutionContext context, string driverName, string recipeVersionNo);
        void OnProcessCompleted(ProcessExecutionContext context, ProcessExecutionResult result);
    }

    #endregion
}

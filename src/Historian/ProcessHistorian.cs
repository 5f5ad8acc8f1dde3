/*
 * Records each process run from start to finish: the start call writes a Running row and starts a
 * per-run timer that snapshots the context's variables into samples, and the completion call stops
 * that timer, takes one last snapshot, writes the outcome and prunes expired history. The two
 * calls are tied together through the timers dictionary keyed by execution id, so completion must
 * get the same context. With Enabled off, both calls do nothing.
 */
using System.Collections.Concurrent;
using BRAVANIA.Process.Models;
using SDM.Plugin.SDK.Registration;

namespace Plugin.Platform.Process.Historian;

/// <summary>공정 실행과 주기적으로 샘플링한 공정 변수를 저장합니다.</summary>
[Registration.Singleton<IProcessHistorian>]
public sealed class ProcessHistorian : IProcessHistorian
{
    private readonly IProcessDataStore _store;
    private readonly ProcessHistorianOptions _options;
    private readonly ConcurrentDictionary<Guid, Timer> _timers = new();

    public ProcessHistorian(IProcessDataStore store, ProcessHistorianOptions options)
    {
        _store = store;
        _options = options;
    }

    public void OnProcessStarted(ProcessExecutionContext context, string driverName, string recipeVersionNo)
    {
        if (!_options.Enabled) return;
        _store.BeginRun(new(context.ExecutionId, context.RecipeName, recipeVersionNo, driverName,
            context.ChamberKey, context.LotId, DateTime.Now, null, false, null, ProcessRunStatus.Running));
        // The first timed snapshot comes one interval after the start, not at the start.
        _timers[context.ExecutionId] = new Timer(_ => Sample(context), null, _options.SamplingIntervalMs, _options.SamplingIntervalMs);
    }

    public void OnProcessCompleted(ProcessExecutionContext context, ProcessExecutionResult result)
    {
        if (!_options.Enabled) return;
        if (_timers.TryRemove(context.ExecutionId, out var timer)) timer.Dispose();
        // This final snapshot catches values written after the last tick, so even a run shorter
        // than one interval gets samples.
        Sample(context);
        _store.CompleteRun(context.ExecutionId, DateTime.Now, result.Success, result.ErrorMessage, result.Status);
        _store.CleanupExpired();
    }

    private void Sample(ProcessExecutionContext context)
    {
        var now = DateTime.Now;
        // All variables in one snapshot share one timestamp, which is why sample reads break ties
        // by rowid.
        _store.Append(context.Variables.Select(v => new ProcessSampleRecord(context.ExecutionId, now, v.Key, v.Value)).ToList());
    }
}

// Stand-in for the host SDK: process models.
using System.Collections.Concurrent;

namespace BRAVANIA.Process.Models;

public enum ProcessRunStatus { Running, Completed, Failed, Aborted }

public sealed record ProcessExecutionContext(Guid ExecutionId, string RecipeName, string ChamberKey, string? LotId = null)
{
    public ConcurrentDictionary<string, double> Variables { get; } = new();
}

public sealed record ProcessExecutionResult(bool Success, string? ErrorMessage, ProcessRunStatus Status);

public sealed record ProcessRunRecord(Guid ExecutionId, string RecipeName, string RecipeVersionNo, string DriverName,
    string ChamberKey, string? LotId, DateTime StartTime, DateTime? EndTime, bool Success, string? ErrorMessage,
    ProcessRunStatus Status);

public sealed record ProcessSampleRecord(Guid ExecutionId, DateTime Timestamp, string Name, double Value);

// Stand-in for the host: process abstractions and a chamber driver.
using BRAVANIA.Process.Models;

namespace SDM.Process.Abstractions;

public interface IProcessService;

public interface IProcessDriver
{
    string Name { get; }
    Task<ProcessExecutionResult> ExecuteAsync(ProcessExecutionContext context, CancellationToken ct);
}

public sealed class SimulatedDriver(string name, int steps) : IProcessDriver
{
    public string Name => name;

    public async Task<ProcessExecutionResult> ExecuteAsync(ProcessExecutionContext context, CancellationToken ct)
    {
        for (var step = 1; step <= steps; step++)
        {
            await Task.Delay(50, ct);
            context.Variables["Step"] = step;
        }
        return new(true, null, ProcessRunStatus.Completed);
    }
}

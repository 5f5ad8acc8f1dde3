// Stand-in for the host's flow engine.
using SDM.Flow.Models;

namespace SDM.Flow.Abstractions;

public interface IFlowProjectHost
{
    FlowProject? CurrentProject { get; }
}

public interface IFlowRunner
{
    Task<FlowRunResult> RunAsync(FlowRunRequest request, CancellationToken ct);
}

public sealed class FlowEngine(FlowProject? project) : IFlowProjectHost, IFlowRunner
{
    public FlowProject? CurrentProject => project;

    public Task<FlowRunResult> RunAsync(FlowRunRequest request, CancellationToken ct) =>
        Task.FromResult(project?.Id == request.ProjectId && project!.AllFlows.Any(f => f.Id == request.FlowId)
            ? new FlowRunResult(true, null, null)
            : new FlowRunResult(false, "flow not loaded", null));
}

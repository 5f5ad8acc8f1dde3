// Stand-in for the host SDK: flow models.
namespace SDM.Flow.Models;

public sealed record FlowDef(string Id, string Name);

public sealed record FlowProject(string Id, string Version, IReadOnlyList<FlowDef> AllFlows);

public sealed record FlowRunRequest(string? ProjectId = null, string? ProjectVersion = null, string? FlowId = null);

public sealed record FlowRunResult(bool Success, string? Error, string? Message);

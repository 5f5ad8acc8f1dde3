/*
 * Starts a manual process debug run for a recipe, driver and chamber. It prefers a matching debug
 * flow from the current flow project and otherwise runs the process service directly. The request
 * is validated, the operation policy is checked and global variables are written before either
 * path runs. Both paths return a ProcessDebugRunResult whose Mode records which path produced it.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using SDM.Core.Abstractions;
using SDM.Equipment.Operation;
using SDM.Flow.Abstractions;
using SDM.Flow.Models;
using SDM.Plugin.SDK.Registration;
using SDM.Plugin.SDK.Logging;
using SDM.Process.Abstractions;

namespace Plugin.Platform.Process.Services;

/// <summary>
/// ProcessDebugFlow marks results from a project debug flow; DirectProcess marks results from the
/// process service, including early validation failures.
/// </summary>
public enum ProcessDebugRunMode
{
    ProcessDebugFlow,
    DirectProcess
}

public interface IProcessDebugRunService
{
    Task<ProcessDebugRunResult> StartDebugAsync(ProcessDebugRunRequest request, CancellationToken ct = default);
}

public sealed class ProcessDebugRunRequest
{
    public required string RecipeName { get; init; }
    public required string DriverName { get; init; }
    public required string ChamberKey { get; init; }

    /// <summary>
    /// Optional callback taking a variable name and a value; when null, no global variables are
    /// written.
    /// </summary>
    public Action<string, string>? SetGlobalVariable { get; init; }
}

public sealed class ProcessDebugRunResult
{
    public ProcessDebugRunMode Mode { get; init; }
    public bool Success { get; init; }
    public string? Message { get; init; }
    /// <summary>
    /// Set only by DebugFlow; direct-run results leave it null.
    /// </summary>
    public string? FlowName { get; init; }

    public static ProcessDebugRunResult DirectRun(bool success, string? message = null) =>
        new() { Mode = ProcessDebugRunMode.DirectProcess, Success = success, Message = message };

    public static ProcessDebugRunResult DebugFlow(string flowName, bool success, string? message = null) =>
        new() { Mode = ProcessDebugRunMode.ProcessDebugFlow, FlowName = flowName, Success = success, Message = message };
}

[Registration.Singleton<IProcessDebugRunService>]
public sealed class ProcessDebugRunService : IProcessDebugRunService
{
    private readonly IProcessService _processService;
    /// <summary>
    /// Optional, like the runner: if either is null, the debug-flow path is skipped and the direct
    /// process path is used.
    /// </summary>
    private readonly IFlowProjectHost? _flowProjectHost;
    private readonly IFlowRunner? _flowRunner;
    private readonly IOperationPolicyService _operationPolicy;
    private readonly ILogService? _logger;

    public ProcessDebugRunService(
        IProcessService processService,
        IOperationPolicyService operationPolicy,
        IFlowProjectHost? flowProjectHost = null,
        IFlowRunner? flowRunner = null,
        ILogService? logger = null)
    {
        _processService = processService ?? throw new ArgumentNullException(nameof(processService));
        _operationPolicy = operationPolicy ?? throw new ArgumentNullException(nameof(operationPolicy));
        _flowProjectHost = flowProjectHost;
        _flowRunner = flowRunner;
        _logger = logger;
    }

    public async Task<ProcessDebugRunResult> StartDebugAsync(ProcessDebugRunRequest request, CancellationToken ct = default)
    {
        ArgumentNullException.ThrowIfNull(request);
        // Blank or whitespace-only fields return a failed DirectRun result before the policy
        // check, before any global variable is written and before any run starts.
        if (string.IsNullOrWhiteSpace(request.RecipeName) || string.IsNullOrWhiteSpace(request.DriverName) ||
            string.IsNullOrWhiteSpace(request.ChamberKey))
            return ProcessDebugRunResult.DirectRun(false, "制程未启动：调试启动缺少配方、工艺或腔体。");

        _operationPolicy.EnsureCanExecute(OperationCommand.StartDebug, CommandSource.User);
        // Written on both paths, before the flow or the direct run starts.
        request.SetGlobalVariable?.Invoke("CurrentRecipeName", request.RecipeName);
        request.SetGlobalVariable?.Invoke("ChamberKey", request.ChamberKey);

        var project = _flowProjectHost?.CurrentProject;
        var debugFlow = FindDebugFlow(project, request.DriverName);
        // The flow path needs all three: a current project, a matching flow and a runner.
        // Otherwise control falls through to the direct run.
        if (project is not null && debugFlow is not null && _flowRunner is not null)
        {
            LogEvent.Info(_logger, "Process.Debug.Start", ("flow", debugFlow.Name));
            var result = await _flowRunner.RunAsync(new FlowRunRequest
            {
                ProjectId = project.Id,
                ProjectVersion = project.Version,
                FlowId = debugFlow.Id
            }, ct).ConfigureAwait(false);

            if (result.Success)
                return ProcessDebugRunResult.DebugFlow(debugFlow.Name, true);

            // Error takes precedence over Message. If both are null, the failed result carries a
            // null message.
            var error = result.Error ?? result.Message;
            LogEvent.Warn(_logger, "Process.Debug.Failed", ("error", error));
            return ProcessDebugRunResult.DebugFlow(debugFlow.Name, false, error);
        }

        LogEvent.Info(_logger, "Process.Debug.Start", ("flow", "DirectProcessRun"));
        // The direct run works only when the process service is the DefaultProcessService
        // implementation. Any other implementation returns a failed result without running
        // anything.
        if (_processService is not DefaultProcessService directService)
        {
            LogEvent.Warn(_logger, "Process.Debug.Failed", ("error", "当前制程服务不支持人工调试启动"));
            return ProcessDebugRunResult.DirectRun(false, "当前制程服务不支持人工调试启动");
        }

        var executeResult = await directService.StartDebugAsync(request.RecipeName, request.DriverName, request.ChamberKey, ct)
            .ConfigureAwait(false);
        // ErrorMessage is passed on only on failure; a successful result carries a null message.
        return ProcessDebugRunResult.DirectRun(executeResult.Success, executeResult.Success ? null : executeResult.ErrorMessage);
    }

    /// <summary>
    /// Tries three name patterns. For example, with driverName "Etch", a flow named "Debug.Etch",
    /// "etch.debug" or "ProcessDebug.ETCH" matches, because case is ignored. The first flow in
    /// AllFlows order that matches any pattern wins, not the first pattern in the list. A null
    /// project returns null.
    /// </summary>
    private static FlowDef? FindDebugFlow(FlowProject? project, string driverName)
    {
        if (project is null) return null;
        var candidates = new[]
        {
            $"Debug.{driverName}",
            $"{driverName}.Debug",
            $"ProcessDebug.{driverName}"
        };
        return project.AllFlows.FirstOrDefault(flow => candidates.Any(candidate =>
            string.Equals(flow.Name, candidate, StringComparison.OrdinalIgnoreCase)));
    }
}

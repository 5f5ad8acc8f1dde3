/*
 * xUnit creates a new ProcessTests for each test, so every test gets its own temporary database
 * and its own fresh options, policy and globals. Service wires the real process service, historian
 * and store to a three-step simulated driver and FlowEngine instances, so the results are checked
 * end to end in the database. The store and the historian share the options object, so changing it
 * during a test affects both.
 */
using BRAVANIA.Process.Models;
using Plugin.Platform.Process.Historian;
using Plugin.Platform.Process.Services;
using Plugin.Platform.Process.Wpf.ViewModels;
using SDM.Equipment.Operation;
using SDM.Flow.Abstractions;
using SDM.Flow.Models;
using SDM.Process.Abstractions;
using Xunit;

namespace Plugin.Platform.Process.Tests;

public sealed class ProcessTests
{
    private readonly ProcessHistorianOptions _options = new();
    private readonly OperationPolicy _policy = new();
    private readonly Dictionary<string, string> _globals = [];
    private readonly SqliteProcessDataStore _store;

    /// <summary>
    /// Path.GetTempFileName creates an empty file, which SQLite opens as a new database.
    /// </summary>
    public ProcessTests() => _store = new(_options, Path.GetTempFileName());

    private ProcessDebugRunService Service(FlowProject? project = null, IFlowRunner? runner = null) =>
        new(new DefaultProcessService([new SimulatedDriver("Bake", 3)], new ProcessHistorian(_store, _options)),
            _policy, new FlowEngine(project), runner ?? new FlowEngine(project));

    private Task<ProcessDebugRunResult> Start(ProcessDebugRunService service, string recipe = "R1", string driver = "bake") =>
        service.StartDebugAsync(new() { RecipeName = recipe, DriverName = driver, ChamberKey = "C", SetGlobalVariable = (k, v) => _globals[k] = v });

    private Task<IReadOnlyList<ProcessRunRecord>> AllRuns() => _store.QueryRunsAsync(DateTime.MinValue, DateTime.MaxValue);

    /// <summary>
    /// The bounds are midnights in January 2026, and BETWEEN includes them, so a run at midnight on
    /// day "to" is counted.
    /// </summary>
    private async Task<IEnumerable<int>> Runs(int from = 1, int to = 9, string? recipe = null, string? lot = null, int max = 9) =>
        (await _store.QueryRunsAsync(new(2026, 1, from), new(2026, 1, to), recipe, lot, max)).Select(r => r.StartTime.Day);

    private Guid Run(DateTime start, string recipe = "R1", string? lot = null)
    {
        var id = Guid.NewGuid();
        _store.BeginRun(new(id, recipe, "", "Bake", "C", lot, start, null, false, null, ProcessRunStatus.Running));
        return id;
    }

    [Fact]
    public async Task DebugFlowRunsWithTheGlobalsSetAndAFailureReportsErrorElseMessage()
    {
        FlowProject project = new("P", "1", [new("f1", "Bake"), new("f2", "PROCESSDEBUG.BAKE")]);
        var result = await Start(Service(project));
        Assert.Equal((ProcessDebugRunMode.ProcessDebugFlow, true, "PROCESSDEBUG.BAKE"), (result.Mode, result.Success, result.FlowName));
        Assert.Equal(["R1", "C"], [_globals["CurrentRecipeName"], _globals["ChamberKey"]]);
        // The test expects a failed flow run to report Error when it is set, and otherwise
        // Message.
        Assert.Equal("e", (await Start(Service(project, new Runner(new(false, "e", "m"))))).Message);
        Assert.Equal("m", (await Start(Service(project, new Runner(new(false, null, "m"))))).Message);
    }

    [Fact]
    public async Task DirectStartRecordsACompletedRunWithSamples()
    {
        var result = await Start(Service());
        Assert.Equal((ProcessDebugRunMode.DirectProcess, true), (result.Mode, result.Success));
        var run = Assert.Single(await AllRuns());
        Assert.Equal(("Bake", ProcessRunStatus.Completed), (run.DriverName, run.Status));
        // The driver runs three 50 ms steps. The final snapshot at completion holds Step = 3, and
        // ordering by timestamp then rowid puts it last.
        Assert.Equal(3, (await _store.QuerySamplesAsync(run.ExecutionId))[^1].Value);
    }

    [Fact]
    public async Task RefusedStartsFailAndRecordNothing()
    {
        Assert.Contains("Nope", (await Start(Service(), driver: "Nope")).Message);
        // A process service other than DefaultProcessService is expected to give a failed result.
        Assert.False((await Start(new(new OtherService(), _policy))).Success);
        _options.Enabled = false;
        await Start(Service());
        Assert.Empty(await AllRuns());
        _globals.Clear();
        _policy.Refuse = true;
        // While refusing, a blank recipe is expected to fail with a result, while a valid start
        // throws the refusal; neither sets a global.
        Assert.False((await Start(Service(), " ")).Success);
        await Assert.ThrowsAsync<InvalidOperationException>(() => Start(Service()));
        Assert.Empty(_globals);
    }

    [Fact]
    public async Task QueryFiltersByTimeRecipeAndLotNewestFirstUpToTheCap()
    {
        // Days 1 to 3 are R1 and day 4 is R2; only day 1 has lot L. So days 2 to 4 with R1 give 3
        // and 2, and days 1 to 3 capped at two also give 3 and 2.
        for (var day = 1; day <= 4; day++) Run(new(2026, 1, day), day < 4 ? "R1" : "R2", day == 1 ? "L" : null);
        Assert.Equal([3, 2], await Runs(2, 4, "R1"));
        Assert.Equal([3, 2], await Runs(to: 3, max: 2));
        Assert.Equal([1], await Runs(lot: "L"));
    }

    [Fact]
    public async Task CleanupRemovesExpiredRunsWithTheirSamplesAndCountsThem()
    {
        // This run is outside a 90-day window; the one from 89 days ago stays inside it.
        var old = Run(DateTime.Now.AddDays(-91));
        Run(DateTime.Now.AddDays(-89));
        _store.Append([new(old, default, "Step", 1)]);
        _options.RetentionDays = 0;
        Assert.Equal(0, _store.CleanupExpired());
        _options.RetentionDays = 90;
        Assert.Equal(2, _store.CleanupExpired());
        Assert.Single(await AllRuns());
    }

    [Fact]
    public async Task ViewModelShowsTheOutcomeTheRefusalAndStopsWhenDeactivated()
    {
        var model = new ProcessDebugViewModel(Service()) { RecipeName = "R1", DriverName = "Bake", ChamberKey = "C" };
        async Task<string?> Show() { await model.StartDebugCommand.ExecuteAsync(null); return model.Message; }
        model.Activate();
        Assert.Equal("制程调试已完成", await Show());
        model.Deactivate();
        // Deactivate cancelled the token, so the driver's delay throws and the run is expected to
        // end as aborted.
        Assert.Equal("制程已中止", await Show());
        _policy.Refuse = true;
        Assert.Equal("操作被拒绝：StartDebug", await Show());
    }

    private sealed class Runner(FlowRunResult result) : IFlowRunner
    {
        public Task<FlowRunResult> RunAsync(FlowRunRequest request, CancellationToken ct) => Task.FromResult(result);
    }

    private sealed class OtherService : IProcessService;
}

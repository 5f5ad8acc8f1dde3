// The host's part of the start: joins the stand-ins and the plug-in, then starts once.
using Plugin.Platform.Process.Historian;
using Plugin.Platform.Process.Services;
using SDM.Core.Abstractions;
using SDM.Equipment.Operation;
using SDM.Flow.Abstractions;
using SDM.Flow.Models;
using SDM.Process.Abstractions;

var options = new ProcessHistorianOptions();
// With the default file name, the database is created in the current working directory.
var store = new SqliteProcessDataStore(options);
// With exactly three arguments, no flow project is loaded. Each extra argument becomes a flow
// whose id and name are both that argument.
var flows = new FlowEngine(args.Length == 3 ? null : new("Example", "1", args[3..].Select(name => new FlowDef(name, name)).ToList()));
var process = new DefaultProcessService([new SimulatedDriver("Bake", 10)], new ProcessHistorian(store, options));
// One FlowEngine acts as both project host and runner, so a flow run succeeds only for a flow
// named on the command line.
var result = await new ProcessDebugRunService(process, new OperationPolicy(), flows, flows, new ConsoleLog()).StartDebugAsync(new()
{
    RecipeName = args[0], DriverName = args[1], ChamberKey = args[2],
    SetGlobalVariable = (name, value) => Console.WriteLine($"global {name} = {value}")
});
Console.WriteLine($"result: mode={result.Mode} success={result.Success} message={result.Message} flow={result.FlowName}");
// Lists this recipe's runs newest first, at most 100 of them, each with its stored sample count.
foreach (var run in await store.QueryRunsAsync(DateTime.MinValue, DateTime.MaxValue, args[0]))
    Console.WriteLine($"run {run.StartTime:s} {run.DriverName}: {run.Status}, {(await store.QuerySamplesAsync(run.ExecutionId)).Count} samples");

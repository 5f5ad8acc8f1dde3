/*
 * Runs one process directly on a named driver and reports it to the historian. It looks up the
 * driver, creates a fresh context with a new id, reports the start, awaits the driver and turns
 * any exception into a result. It reports completion before returning that result in every case,
 * so the historian's sampling timer is stopped even when the driver throws.
 */
using BRAVANIA.Process.Models;
using Plugin.Platform.Process.Historian;
using SDM.Plugin.SDK.Registration;
using SDM.Process.Abstractions;

namespace Plugin.Platform.Process.Services;

[Registration.Singleton<IProcessService>]
public sealed class DefaultProcessService : IProcessService
{
    private readonly IEnumerable<IProcessDriver> _drivers;
    private readonly IProcessHistorian _historian;

    public DefaultProcessService(IEnumerable<IProcessDriver> drivers, IProcessHistorian historian)
    {
        _drivers = drivers;
        _historian = historian;
    }

    public async Task<ProcessExecutionResult> StartDebugAsync(string recipeName, string driverName, string chamberKey, CancellationToken ct = default)
    {
        // The lookup ignores case and takes the first match. An unknown name returns a Failed
        // result that names it, before anything is recorded.
        var driver = _drivers.FirstOrDefault(d => d.Name.Equals(driverName, StringComparison.OrdinalIgnoreCase));
        if (driver is null)
            return new(false, $"未找到工艺驱动：{driverName}", ProcessRunStatus.Failed);

        var context = new ProcessExecutionContext(Guid.NewGuid(), recipeName, chamberKey);
        // The historian gets the driver's own name, not the caller's spelling, so a request for
        // "bake" is recorded as "Bake".
        _historian.OnProcessStarted(context, driver.Name, "");
        ProcessExecutionResult result;
        try
        {
            result = await driver.ExecuteAsync(context, ct).ConfigureAwait(false);
        }
        catch (OperationCanceledException)
        {
            // This also catches TaskCanceledException, so a cancelled token gives Aborted rather
            // than Failed.
            result = new(false, "制程已中止", ProcessRunStatus.Aborted);
        }
        catch (Exception ex)
        {
            result = new(false, ex.Message, ProcessRunStatus.Failed);
        }
        _historian.OnProcessCompleted(context, result);
        return result;
    }
}

namespace Plugin.Platform.Process.Services
{
    #region Class

    /// <summary>
    /// Selects how StartDebugAsync starts the process.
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
    #endregion
}

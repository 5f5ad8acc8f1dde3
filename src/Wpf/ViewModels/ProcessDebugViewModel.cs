/*
 * Backs a page that starts a debug run from three text fields and shows the outcome in Message.
 * Activate creates the token passed to each run, and Deactivate cancels it; the token stays
 * cancelled until the next Activate. Before any Activate, runs get a token that never cancels.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Plugin.Platform.Process.Services;

namespace Plugin.Platform.Process.Wpf.ViewModels;

public sealed partial class ProcessDebugViewModel : ObservableObject
{
    private readonly IProcessDebugRunService _runService;
    private CancellationTokenSource? _pageCts;

    [ObservableProperty] private string _recipeName = "";
    [ObservableProperty] private string _driverName = "";
    [ObservableProperty] private string _chamberKey = "";
    [ObservableProperty] private string? _message;

    public ProcessDebugViewModel(IProcessDebugRunService runService)
    {
        _runService = runService;
    }

    public void Activate() => _pageCts = new CancellationTokenSource();

    public void Deactivate() => _pageCts?.Cancel();

    [RelayCommand]
    private async Task StartDebugAsync()
    {
        try
        {
            var result = await _runService.StartDebugAsync(
                new() { RecipeName = RecipeName, DriverName = DriverName, ChamberKey = ChamberKey }, _pageCts?.Token ?? default);
            // A failure shows the result's own message when it has one. A success names the flow
            // when a debug flow ran.
            Message = !result.Success ? result.Message ?? "制程调试失败"
                : result.Mode == ProcessDebugRunMode.ProcessDebugFlow ? $"调试流程已完成：{result.FlowName}"
                : "制程调试已完成";
        }
        catch (Exception ex)
        {
            // Exceptions, such as an operation policy refusal, are shown here instead of rethrown,
            // so the command itself never faults.
            Message = ex.Message;
        }
    }
}

/*
 * Binds a process debug view model as the data context and ties its activity to the control's
 * visual lifetime: loading activates it, unloading deactivates it.
 */
using System.Windows;
using Plugin.Platform.Process.Wpf.ViewModels;
using SDM.UI.Foundation;

namespace Plugin.Platform.Process.Wpf.Views;

public partial class ProcessDebugView : ThemedUserControl
{
    private readonly ProcessDebugViewModel? _viewModel;

    public ProcessDebugView()
    {
        InitializeComponent();
    }

    public ProcessDebugView(ProcessDebugViewModel viewModel)
    {
        _viewModel = viewModel;
        InitializeComponent();
        DataContext = viewModel;
        // WPF can raise these repeatedly as the control leaves and re-enters the visual tree.
        Loaded += OnLoaded;
        Unloaded += OnUnloaded;
    }

    private void OnLoaded(object sender, RoutedEventArgs e)
    {
        _viewModel?.Activate();
    }

    private void OnUnloaded(object sender, RoutedEventArgs e)
    {
        _viewModel?.Deactivate();
    }
}

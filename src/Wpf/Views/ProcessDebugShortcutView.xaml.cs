/*
 * Code-behind for a shortcut view whose click handler asks the workspace navigation service to
 * open the process debug page, naming the maintenance view as its source.
 */
using System.Windows;
using SDM.Plugin.SDK.Exps;
using SDM.UI.Foundation;

namespace Plugin.Platform.Process.Wpf.Views;

public partial class ProcessDebugShortcutView : ThemedUserControl
{
    private readonly IWorkspaceNavigationService? _navigation;

    public ProcessDebugShortcutView()
    {
        InitializeComponent();
    }

    public ProcessDebugShortcutView(IWorkspaceNavigationService navigation) : this()
    {
        _navigation = navigation;
    }

    private void OnOpenProcessDebugClick(object sender, RoutedEventArgs e)
    {
        // Built with the parameterless constructor, the service is null and the click does
        // nothing.
        _navigation?.RequestNavigation(new WorkspacePageContext
        {
            WorkspaceId = "Workspace.Process",
            ViewId = "Process.Debug",
            TaskId = "Process.Debug",
            Intent = "Debug",
            SourceViewId = "Platform.Maintenance",
        }, true);
    }
}

// Stand-in for the host SDK: workspace navigation.
namespace SDM.Plugin.SDK.Exps;

public sealed record WorkspacePageContext(string? WorkspaceId = null, string? ViewId = null, string? TaskId = null,
    string? Intent = null, string? SourceViewId = null);

public interface IWorkspaceNavigationService
{
    void RequestNavigation(WorkspacePageContext context, bool activate);
}

// Stand-in for the host's operation policy.
namespace SDM.Equipment.Operation;

public enum OperationCommand { StartDebug }

public enum CommandSource { User }

public interface IOperationPolicyService
{
    void EnsureCanExecute(OperationCommand command, CommandSource source);
}

public sealed class OperationPolicy : IOperationPolicyService
{
    public bool Refuse { get; set; }

    public void EnsureCanExecute(OperationCommand command, CommandSource source)
    {
        if (Refuse) throw new InvalidOperationException($"操作被拒绝：{command}");
    }
}

// Stand-in for the host's log service.
namespace SDM.Core.Abstractions;

public interface ILogService
{
    void Write(string line);
}

public sealed class ConsoleLog : ILogService
{
    public void Write(string line) => Console.WriteLine(line);
}

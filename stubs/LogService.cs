// Stand-in for the host's log service: writes to the console.
namespace SDM.Core.Abstractions;

public interface ILogService
{
    void Write(string line);
}

public sealed class ConsoleLog : ILogService
{
    public void Write(string line) => Console.WriteLine(line);
}

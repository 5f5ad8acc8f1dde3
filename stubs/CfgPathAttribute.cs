// Stand-in for the host SDK: the settings path attribute.
namespace BRAVANIA.Core.Cfg;

public sealed class CfgPathAttribute(string path) : Attribute
{
    public string Path => path;
}

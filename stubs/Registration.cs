// Stand-in for the host SDK: the registration attribute.
namespace SDM.Plugin.SDK.Registration;

public static class Registration
{
    public sealed class SingletonAttribute<TService> : Attribute;
}

// Stand-in for the host SDK: the registration attribute.
namespace SDM.Plugin.SDK.Registration;

public static class Registration
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class SingletonAttribute<TService> : Attribute;
}

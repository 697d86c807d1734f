/*
 * Attribute for properties or parameters that holds one default value, given through the
 * constructor and settable afterwards.
 */
namespace Daldatra.Shared.Primitives.Attributes;

[AttributeUsage(AttributeTargets.Property | AttributeTargets.Parameter)]
public class DefaultValueAttribute(object defaultValue) : Attribute
{
    public object DefaultValue { get; set; } = defaultValue;
}

/*
 * Marker attribute with no data that can be placed on classes and on properties alike.
 */
namespace Daldatra.Shared.Primitives.Attributes;

[AttributeUsage(AttributeTargets.Class | AttributeTargets.Property)]
public class MaskAuditLogAttribute : Attribute
{
}

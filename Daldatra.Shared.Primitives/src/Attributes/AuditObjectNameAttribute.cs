/*
 * Marker attribute for properties that carries no data, so only its presence counts.
 */
namespace Daldatra.Shared.Primitives.Attributes;

[AttributeUsage(AttributeTargets.Property)]
public class AuditObjectNameAttribute : Attribute
{
}

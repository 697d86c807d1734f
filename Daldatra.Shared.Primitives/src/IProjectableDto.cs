/*
 * Static abstract contract for DTOs: an expression projection from an entity, plus a direct
 * conversion from an entity.
 */
using System.Linq.Expressions;

namespace Daldatra.Shared.Primitives;

public interface IProjectableDto<TEntity, TDto>
{
    public static abstract Expression<Func<TEntity, TDto>> Projection { get; }
    public static abstract TDto CreateFromEntity(TEntity entity);
}

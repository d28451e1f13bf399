using System.Linq.Expressions;
using System.Reflection;
using Microsoft.EntityFrameworkCore;

namespace Lorvevia.Core.Extensions;


public static class ContextExtensions
{
    // Static method to get DbSet of arbitrary type from context
    public static DbSet<T> Set<T>(this DbContext context, Type t) where T : class
    {
        // MakeGenericMethod method need to be called in referring exact class instance 
        return (DbSet<T>)context.GetType().GetMethod("Set", Type.EmptyTypes).MakeGenericMethod(t).Invoke(context, null);
    }

    /// <summary>
    /// Resolves an entity by its model name, e.g. a full type name; FindEntityType returns null for
    /// an unknown name, making entityType.ClrType throw.
    /// </summary>
    public static IQueryable<T> QueryableOf<T>(this DbContext context, string typeName) where T : class
    {
        var entityType = context.Model.FindEntityType(typeName);
        // OfType keeps only rows assignable to T, filtering derived or unrelated types.
        return ((IQueryable)context.GetType().GetMethod("Set", Type.EmptyTypes).MakeGenericMethod(entityType.ClrType).Invoke(context, null)!).OfType<T>();
    }
}

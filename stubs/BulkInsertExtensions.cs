// Stand-in for the bulk insert extensions on DbContext that EfEntityRepositoryBase calls, from a
// package no registry serves. They hand on to linq2db's BulkCopy, which inserts the rows at the call.
using LinqToDB.EntityFrameworkCore;

namespace Microsoft.EntityFrameworkCore;

public static class BulkInsertExtensions
{
    public static void BulkInsert<T>(this DbContext context, IEnumerable<T> entities) where T : class
    {
        context.BulkCopy(entities);
    }

    public static async Task BulkInsertAsync<T>(this DbContext context, IEnumerable<T> entities) where T : class
    {
        await context.BulkCopyAsync(entities).ConfigureAwait(false);
    }
}

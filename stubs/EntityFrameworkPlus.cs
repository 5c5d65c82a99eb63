// Small working replacements for Z.EntityFramework.Plus (batch Delete) and
// Z.EntityFramework.Extensions (SingleUpdate, SingleDelete), which are not served here. They do
// their work in the database through the query's own DbContext.

using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Reflection;

namespace Z.EntityFramework.Plus
{
    public class BatchDelete
    {
        /// <summary>Rows deleted by one SaveChanges.</summary>
        public int BatchSize { get; set; } = 4000;
    }

    public static class BatchDeleteExtensions
    {
        /// <summary>Deletes every row the query selects and returns how many were deleted.</summary>
        public static int Delete<T>(this IQueryable<T> query, Action<BatchDelete> batchDeleteBuilder = null) where T : class
        {
            var options = new BatchDelete();
            batchDeleteBuilder?.Invoke(options);
            DbContext context = ContextOf(query);
            List<T> rows = query.ToList();
            for (int i = 0; i < rows.Count; i++)
            {
                context.Entry(rows[i]).State = EntityState.Deleted;
                if ((i + 1) % options.BatchSize == 0 || i == rows.Count - 1)
                {
                    context.SaveChanges();
                }
            }

            return rows.Count;
        }

        /// <summary>The DbContext behind a DbSet or DbQuery, held by EF's query provider.</summary>
        private static DbContext ContextOf(IQueryable query)
        {
            const BindingFlags flags = BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public;
            object internalContext = query.Provider.GetType().GetField("_internalContext", flags)?.GetValue(query.Provider)
                ?? throw new NotSupportedException("Delete needs an Entity Framework query");
            return (DbContext)internalContext.GetType().GetProperty("Owner", flags).GetValue(internalContext);
        }
    }
}

public static class SingleEntityExtensions
{
    /// <summary>Writes every column of the entity to its row at once.</summary>
    public static void SingleUpdate<T>(this DbContext context, T entity) where T : class
    {
        context.Entry(entity).State = EntityState.Modified;
        context.SaveChanges();
        context.Entry(entity).State = EntityState.Detached;
    }

    /// <summary>Deletes the entity's row, by its key, at the context's next SaveChanges.</summary>
    public static void SingleDelete<T>(this DbSet<T> set, T entity) where T : class
    {
        set.Attach(entity);
        set.Remove(entity);
    }
}

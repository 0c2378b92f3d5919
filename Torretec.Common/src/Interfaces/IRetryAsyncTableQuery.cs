/*
 * Builds a table query in steps. Where, OrderBy, OrderByDescending and Take each return the query,
 * so the calls chain, and only the Task-returning calls run it. SyncDataProvider chains Where and
 * OrderBy and ends with ToListAsync or FirstOrDefaultAsync.
 */
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Threading.Tasks;

namespace Torretec.Interfaces
{
    /// <summary>
    /// A table query whose terminal calls are retried when the database is busy.
    /// </summary>
    public interface IRetryAsyncTableQuery<T> where T : new()
    {
        IRetryAsyncTableQuery<T> Where(Expression<Func<T, bool>> predExpr);
        IRetryAsyncTableQuery<T> OrderBy<U>(Expression<Func<T, U>> orderExpr);
        IRetryAsyncTableQuery<T> OrderByDescending<U>(Expression<Func<T, U>> orderExpr);
        IRetryAsyncTableQuery<T> Take(int n);
        Task<List<T>> ToListAsync();
        Task<int> CountAsync();
        Task<int> CountAsync(Expression<Func<T, bool>> predExpr);
        Task<T> FirstAsync();
        Task<T> FirstAsync(Expression<Func<T, bool>> predExpr);
        Task<T> FirstOrDefaultAsync();
        Task<T> FirstOrDefaultAsync(Expression<Func<T, bool>> predExpr);
    }
}

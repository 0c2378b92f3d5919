/*
 * Wraps a sqlite-net AsyncTableQuery so that every call reaching the database runs under a Polly
 * policy that retries on SQLiteException with exponential waits. Query-building calls such as
 * Where, OrderBy, ThenBy, Skip and Take wrap the query the inner call returns in a new
 * RetryAsyncTableQuery. No database work or retry happens while a chain is built, and the chain
 * stays in the retrying type. Terminal calls such as ToListAsync, CountAsync, FirstAsync and
 * DeleteAsync pass a lambda to AttemptAndRetry, which calls it again on each attempt.
 */
using Torretec.Interfaces;
using SQLite;
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Threading.Tasks;
using System.Linq;
using Polly;

namespace Torretec.Common.Repo
{
    public class RetryAsyncTableQuery<T> : IRetryAsyncTableQuery<T> where T : new() {
        /// <summary>
        /// The composed query this wrapper runs; set in the constructor and never reassigned.
        /// </summary>
        private AsyncTableQuery<T> TableQuery;
        /// <summary>
        /// Retry n waits 2^n ms: 2, 4, 8 and so on up to 1024 ms at retry 10, about 2 s in total at
        /// the default count.
        /// </summary>
        public static TimeSpan pollyRetryAttempt(int attemptNumber) {
            return TimeSpan.FromMilliseconds(Math.Pow(2, attemptNumber));
        }
        public RetryAsyncTableQuery(AsyncTableQuery<T> tableQuery)
        {
            TableQuery = tableQuery;
        }

        /// <summary>
        /// Runs action once, then up to numRetries more times while it throws SQLiteException,
        /// logging each retry to the console. Other exceptions, and the last SQLiteException once
        /// retries run out, reach the caller. The lambda starts a new task per attempt, since a
        /// failed task cannot be run again.
        /// </summary>
        protected static Task<T2> AttemptAndRetry<T2>(Func<Task<T2>> action, int numRetries = 10) {
            return Policy.Handle<SQLiteException>()
                .WaitAndRetryAsync(numRetries, pollyRetryAttempt, (response, delay, retryCount, context) => {
                    Console.WriteLine($"RETRY POLLY {retryCount} - {response?.ToString()}");
                })
                .ExecuteAsync(action);
        }

        public async Task<List<T>> ToListAsync()
        {
            return await AttemptAndRetry(() => TableQuery.ToListAsync()).ConfigureAwait(false);
        }

        public async Task<int> CountAsync(Expression<Func<T, bool>> predExpr)
        {
            return await AttemptAndRetry(() => TableQuery.CountAsync(predExpr)).ConfigureAwait(false);
        }

        public async Task<int> CountAsync()
        {
            return await AttemptAndRetry(() => TableQuery.CountAsync()).ConfigureAwait(false);
        }

        public async Task<int> DeleteAsync(Expression<Func<T, bool>> predExpr)
        {
            return await AttemptAndRetry(() => TableQuery.DeleteAsync(predExpr)).ConfigureAwait(false);
        }

        public async Task<int> DeleteAsync()
        {
            return await AttemptAndRetry(() => TableQuery.DeleteAsync()).ConfigureAwait(false);
        }

        /// <summary>
        /// Throws when no row matches, while FirstOrDefaultAsync returns default(T) instead.
        /// </summary>
        public async Task<T> FirstAsync()
        {
            return await AttemptAndRetry(() => TableQuery.FirstAsync()).ConfigureAwait(false);
        }

        public async Task<T> FirstAsync(Expression<Func<T, bool>> predExpr)
        {
            return await AttemptAndRetry(() => TableQuery.FirstAsync(predExpr)).ConfigureAwait(false);
        }

        public async Task<T> FirstOrDefaultAsync()
        {
            return await AttemptAndRetry(() => TableQuery.FirstOrDefaultAsync()).ConfigureAwait(false);
        }

        public async Task<T> FirstOrDefaultAsync(Expression<Func<T, bool>> predExpr)
        {
            return await AttemptAndRetry(() => TableQuery.FirstOrDefaultAsync(predExpr)).ConfigureAwait(false);
        }

        public IRetryAsyncTableQuery<T> OrderBy<U>(Expression<Func<T, U>> orderExpr)
        {
            return new RetryAsyncTableQuery<T>(TableQuery.OrderBy(orderExpr));
        }

        public IRetryAsyncTableQuery<T> OrderByDescending<U>(Expression<Func<T, U>> orderExpr)
        {
            return new RetryAsyncTableQuery<T>(TableQuery.OrderByDescending(orderExpr));
        }

        public IRetryAsyncTableQuery<T> Skip(int n)
        {
            return new RetryAsyncTableQuery<T>(TableQuery.Skip(n));
        }

        public IRetryAsyncTableQuery<T> Take(int n)
        {
            return new RetryAsyncTableQuery<T>( TableQuery.Take(n));
        }

        public IRetryAsyncTableQuery<T> ThenBy<U>(Expression<Func<T, U>> orderExpr)
        {
            return new RetryAsyncTableQuery<T>( TableQuery.ThenBy(orderExpr));
        }

        public IRetryAsyncTableQuery<T> ThenByDescending<U>(Expression<Func<T, U>> orderExpr)
        {
            return new RetryAsyncTableQuery<T>( TableQuery.ThenByDescending(orderExpr));
        }

        public IRetryAsyncTableQuery<T> Where(Expression<Func<T, bool>> predExpr)
        {
            return new RetryAsyncTableQuery<T>( TableQuery.Where(predExpr));
        }
    }
}

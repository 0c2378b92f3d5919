/*
 * Wraps a SQLiteAsyncConnection so its calls, and SQLiteNetExtensions async calls, run under the
 * same Polly policy as RetryAsyncTableQuery: retry on SQLiteException with 2^n ms waits, at most
 * ten times. Methods with a result pass a lambda straight to AttemptAndRetry. Extension methods
 * that return a plain Task wrap that task in Task.FromResult and are awaited twice, once for the
 * policy and once for the work itself. Table<T> returns a RetryAsyncTableQuery, so query chains
 * retry on their terminal calls. Calls made directly on the public Database property skip the
 * policy.
 */
using Torretec.Interfaces;
using Newtonsoft.Json.Linq;
using Polly;
using SQLite;
using SQLiteNetExtensionsAsync.Extensions;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;

namespace Torretec.Common.Repo {
    public class RetrySQLiteAsyncConnection : IRetrySQLiteAsyncConnection {
        /// <summary>
        /// Used by every method, so replacing it changes the connection for all later calls and new
        /// Table&lt;T&gt; wrappers.
        /// </summary>
        public SQLite.SQLiteAsyncConnection Database { get; set; }

        /// <summary>
        /// Same backoff as RetryAsyncTableQuery: retry 3 waits 8 ms and retry 10 waits 1024 ms.
        /// </summary>
        public static TimeSpan pollyRetryAttempt(int attemptNumber) {
            return TimeSpan.FromMilliseconds(Math.Pow(2, attemptNumber));
        }

        /// <summary>
        /// Calls action again on each attempt, so the database call is sent again instead of
        /// awaiting a failed task twice. Exceptions of other types are never retried.
        /// </summary>
        protected static Task<T> AttemptAndRetry<T>(Func<Task<T>> action, int numRetries = 10) {
            return Policy.Handle<SQLiteException>()
                .WaitAndRetryAsync(numRetries, pollyRetryAttempt, (response, delay, retryCount, context) => {
                    Console.WriteLine($"RETRY POLLY {retryCount} - {response?.ToString()}");
                })
                .ExecuteAsync(action);
        }

        #region CONSTRUCTOR
        public RetrySQLiteAsyncConnection(SQLiteAsyncConnection db) {
            Database = db;
        }
        #endregion

        #region ASYNC NON EXTENSION

        /// <summary>
        /// Building the table query is not retried; only the returned wrapper's terminal calls are.
        /// </summary>
        public IRetryAsyncTableQuery<T> Table<T>() where T : new() {
            return new RetryAsyncTableQuery<T>(Database.Table<T>());
        }

        public async Task<int> InsertOrReplaceAsync(object obj) {
            return await AttemptAndRetry(() => Database.InsertOrReplaceAsync(obj)).ConfigureAwait(false);
        }

        public async Task<int> InsertOrReplaceAsync(object obj, Type objType) {
            return await AttemptAndRetry(() => Database.InsertOrReplaceAsync(obj, objType)).ConfigureAwait(false);
        }

        public async Task<int> InsertAsync(object obj, Type objType) {
            return await AttemptAndRetry(() => Database.InsertAsync(obj, objType)).ConfigureAwait(false);
        }

        public async Task<int> InsertAsync(object obj) {
            return await AttemptAndRetry(() => Database.InsertAsync(obj)).ConfigureAwait(false);
        }

        /// <summary>
        /// extra goes to sqlite-net's InsertAsync overload, which places it as literal SQL in the
        /// generated insert statement.
        /// </summary>
        public async Task<int> InsertAsync(object obj, string extra) {
            return await AttemptAndRetry(() => Database.InsertAsync(obj, extra)).ConfigureAwait(false);
        }

        /// <summary>
        /// Returns default(T), null for classes, when nothing matches, while GetAsync throws.
        /// </summary>
        public async Task<T> FindAsync<T>(System.Linq.Expressions.Expression<Func<T, bool>> predicate) where T : new() {
            return await AttemptAndRetry(() => Database.FindAsync<T>(predicate)).ConfigureAwait(false);
        }

        public async Task<T> FindAsync<T>(object pk) where T : new() {
            return await AttemptAndRetry(() => Database.FindAsync<T>(pk)).ConfigureAwait(false);
        }

        /// <summary>
        /// Same call as FindAsync&lt;T&gt;(object pk) under another name.
        /// </summary>
        public async Task<T> FindAsyncById<T>(object pk) where T : new() {
            return await AttemptAndRetry(() => Database.FindAsync<T>(pk)).ConfigureAwait(false);
        }

        /// <summary>
        /// Picks the table from the given TableMapping, not a type argument; returns null when no
        /// row has that key.
        /// </summary>
        public async Task<object> FindAsync(object pk, TableMapping map) {
            return await AttemptAndRetry<object>(() => Database.FindAsync(pk, map)).ConfigureAwait(false);
        }

        public async Task<int> DeleteAllAsync(TableMapping map) {
            return await AttemptAndRetry(() => Database.DeleteAllAsync(map)).ConfigureAwait(false);
        }

        /// <summary>
        /// Passes the private ask&lt;T&gt; method group as the action, so each attempt calls
        /// Database.DeleteAllAsync&lt;T&gt;() again, as the lambdas elsewhere do.
        /// </summary>
        public async Task<int> DeleteAllAsync<T>() {
            return await AttemptAndRetry(ask<T>).ConfigureAwait(false);
        }

        public async Task<int> DeleteAsync(object primaryKey, TableMapping map) {
            return await AttemptAndRetry(() => Database.DeleteAsync(primaryKey, map)).ConfigureAwait(false);
        }

        public async Task<int> DeleteAsync(object objectToDelete) {
            return await AttemptAndRetry(() => Database.DeleteAsync(objectToDelete)).ConfigureAwait(false);
        }

        public async Task<int> DeleteAsync<T>(object primaryKey) {
            return await AttemptAndRetry(() => Database.DeleteAsync<T>(primaryKey)).ConfigureAwait(false);
        }
        #endregion

        #region SQLITENETEXTENSIONS
        /// <summary>
        /// The policy returns the extension method's task wrapped by Task.FromResult, and the
        /// second await waits for that task to finish. recursive is passed through unchanged.
        /// </summary>
        public async Task DeleteAllAsync(IEnumerable objects, bool recursive = false) {
            await await AttemptAndRetry(() => Task.FromResult(Database.DeleteAllAsync(objects, recursive))).ConfigureAwait(false);
        }

        public async Task DeleteAllIdsAsync<T>(IEnumerable<object> primaryKeyValues)
            {
            await await AttemptAndRetry(() => Task.FromResult(Database.DeleteAllIdsAsync<T>(primaryKeyValues))).ConfigureAwait(false);
        }

        public async Task DeleteAsync(object element, bool recursive) {
            await await AttemptAndRetry(() => Task.FromResult(Database.DeleteAsync(element, recursive))).ConfigureAwait(false);
        }

        public async Task InsertAllWithChildrenAsync(IEnumerable elements, bool recursive = false) {
            await await AttemptAndRetry(() => Task.FromResult(Database.InsertAllWithChildrenAsync(elements, recursive))).ConfigureAwait(false);
        }

        public async Task InsertOrReplaceAllWithChildrenAsync(IEnumerable elements, bool recursive = false) {
            await await AttemptAndRetry(() => Task.FromResult(Database.InsertOrReplaceAllWithChildrenAsync(elements, recursive))).ConfigureAwait(false);
        }

        public async Task InsertOrReplaceWithChildrenAsync(object element, bool recursive = false) {
            await await AttemptAndRetry(() => Task.FromResult(Database.InsertOrReplaceWithChildrenAsync(element, recursive))).ConfigureAwait(false);
        }

        public async Task InsertWithChildrenAsync(object element, bool recursive = false) {
            await await AttemptAndRetry(() => Task.FromResult(Database.InsertWithChildrenAsync(element, true))).ConfigureAwait(false);
        }

        public async Task UpdateWithChildrenAsync(object element) {
            await await AttemptAndRetry(() => Task.FromResult(Database.UpdateWithChildrenAsync(element))).ConfigureAwait(false);
        }

        /// <summary>
        /// The token goes only to the extension call, not to the policy or its waits.
        /// </summary>
        public async Task<T> FindWithChildrenAsync<T>(object pk, bool recursive = false, CancellationToken cancellationToken = new CancellationToken()) where T : new() {
            return await AttemptAndRetry(() => Database.FindWithChildrenAsync<T>(pk, recursive, cancellationToken)).ConfigureAwait(false);
        }

        /// <summary>
        /// A null filter is passed through, and SQLiteNetExtensions then loads every row of T.
        /// </summary>
        public async Task<List<T>> GetAllWithChildrenAsync<T>(System.Linq.Expressions.Expression<Func<T, bool>> filter = null, bool recursive = false, CancellationToken cancellationToken = default(CancellationToken)) where T : new() {
            return await AttemptAndRetry(() => Database.GetAllWithChildrenAsync(filter, recursive, cancellationToken)).ConfigureAwait(false);
        }

        /// <summary>
        /// The three overloads name the relationship by string, expression or PropertyInfo. Each
        /// loads that one relationship onto element itself and uses the same double await.
        /// </summary>
        public async Task GetChildAsync<T>(T element, string relationshipProperty, bool recursive = false, CancellationToken cancellationToken = default(CancellationToken)) {
            await await AttemptAndRetry(() => Task.FromResult(Database.GetChildAsync(element, relationshipProperty, recursive, cancellationToken))).ConfigureAwait(false);
        }

        public async Task GetChildAsync<T>(T element, System.Linq.Expressions.Expression<Func<T, object>> propertyExpression, bool recursive = false, CancellationToken cancellationToken = default(CancellationToken)) {
            await await AttemptAndRetry(() => Task.FromResult(Database.GetChildAsync(element, propertyExpression, recursive, cancellationToken))).ConfigureAwait(false);
        }

        public async Task GetChildAsync<T>(T element, PropertyInfo relationshipProperty, bool recursive = false, CancellationToken cancellationToken = default(CancellationToken)) {
            await await AttemptAndRetry(() => Task.FromResult(Database.GetChildAsync(element, relationshipProperty, recursive, cancellationToken))).ConfigureAwait(false);
        }

        public async Task<T> GetChildrenAsync<T>(T element, bool recursive = false, CancellationToken cancellationToken = default(CancellationToken)) {
            await await AttemptAndRetry(() => Task.FromResult(Database.GetChildrenAsync(element, recursive, cancellationToken))).ConfigureAwait(false);
            // The element, now with its children loaded.
            return element;
        }

        /// <summary>
        /// Unlike FindWithChildrenAsync, this throws when no row has the key, and that exception is
        /// not a SQLiteException, so it is not retried.
        /// </summary>
        public async Task<T> GetWithChildrenAsync<T>(object pk, bool recursive = false, CancellationToken cancellationToken = default(CancellationToken)) where T : new() {
            return await AttemptAndRetry(() => Database.GetWithChildrenAsync<T>(pk, recursive, cancellationToken)).ConfigureAwait(false);
        }
        #endregion

        #region WRAPPED ASYNC FUNCS
        /// <summary>
        /// Runs raw SQL with ? placeholders bound in order from args and returns the number of
        /// affected rows.
        /// </summary>
        public async Task<int> ExecuteAsync(string query, params object[] args) {
            return await AttemptAndRetry(() => Database.ExecuteAsync(query, args));
        }

        /// <summary>
        /// Returns the first column of the first result row converted to T.
        /// </summary>
        public async Task<T> ExecuteScalarAsync<T>(string query, params object[] args) {
            return await AttemptAndRetry(() => Database.ExecuteScalarAsync<T>(query, args));
        }

        /// <summary>
        /// Returns the first mapped row, or default(T) when the query returns none.
        /// </summary>
        public async Task<T> FindWithQueryAsync<T>(string query, params object[] args) where T : new() {
            return await AttemptAndRetry(() => Database.FindWithQueryAsync<T>(query, args));
        }

        /// <summary>
        /// Maps each result row onto a new T by matching column names to properties.
        /// </summary>
        public async Task<List<T>> QueryAsync<T>(string query, params object[] args) where T : new() {
            return await AttemptAndRetry(() => Database.QueryAsync<T>(query, args));
        }

        /// <summary>
        /// Matches the row by obj's primary key; the result is the number of rows changed, 0 when
        /// none match.
        /// </summary>
        public async Task<int> UpdateAsync(object obj) {
            return await AttemptAndRetry(() => Database.UpdateAsync(obj));
        }

        /// <summary>
        /// Throws when no row has the key, unlike FindAsync&lt;T&gt;.
        /// </summary>
        public async Task<T> GetAsync<T>(object pk) where T : new() {
            return await AttemptAndRetry(() => Database.GetAsync<T>(pk));
        }

        /// <summary>
        /// Throws when no row matches predicate; T is inferred from the expression.
        /// </summary>
        public async Task<T> GetAsync<T>(System.Linq.Expressions.Expression<Func<T, bool>> predicate) where T : new() {        
           return await AttemptAndRetry(() => Database.GetAsync(predicate));
        }
        #endregion

        /// <summary>
        /// Target for DeleteAllAsync&lt;T&gt;; it only starts the delete and returns the task for
        /// the policy to await.
        /// </summary>
        private Task<int> ask<T>() {
            return Database.DeleteAllAsync<T>();
        }
    }
}

/*
 * Mirrors the calls of the SQLite async connection together with calls that read and write a
 * record with its children. It covers lookups by key, by predicate or by SQL, as well as inserts
 * and deletes. Table<T> starts a chainable query instead of returning rows.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Threading;
using System.Threading.Tasks;
using SQLite;

namespace Torretec.Interfaces
{
    /// <summary>
    /// The database calls of the local store, each retried when the database is busy.
    /// </summary>
    public interface IRetrySQLiteAsyncConnection
    {
        IRetryAsyncTableQuery<T> Table<T>() where T : new();
        Task<int> InsertOrReplaceAsync(object obj);
        Task<int> InsertOrReplaceAsync(object obj, Type objType);
        Task<int> InsertAsync(object obj);
        Task<int> InsertAsync(object obj, Type objType);
        Task<int> InsertAsync(object obj, string extra);
        Task<T> FindAsync<T>(Expression<Func<T, bool>> predicate) where T : new();
        Task<T> FindAsync<T>(object pk) where T : new();
        /// <summary>
        /// The TableMapping overloads of find and delete let a caller work with a type known only
        /// at run time. SyncDataProvider builds the mapping from the sync action's resolved type
        /// and uses it to read a record for upload and to delete a downloaded delete.
        /// </summary>
        Task<object> FindAsync(object pk, TableMapping map);
        Task<int> DeleteAllAsync(TableMapping map);
        Task<int> DeleteAllAsync<T>();
        Task DeleteAllAsync(IEnumerable objects, bool recursive = false);
        Task<int> DeleteAsync(object primaryKey, TableMapping map);
        Task<int> DeleteAsync(object objectToDelete);
        Task<int> DeleteAsync<T>(object primaryKey);
        Task DeleteAsync(object element, bool recursive);
        Task DeleteAllIdsAsync<T>(IEnumerable<object> primaryKeyValues);
        Task InsertAllWithChildrenAsync(IEnumerable elements, bool recursive = false);
        Task InsertOrReplaceAllWithChildrenAsync(IEnumerable elements, bool recursive = false);
        Task InsertOrReplaceWithChildrenAsync(object element, bool recursive = false);
        Task UpdateWithChildrenAsync(object element);
        /// <summary>
        /// SyncDataProvider.WithChildren finds this method by name through reflection and invokes
        /// it with three arguments in this order. Renaming it, adding an overload or changing its
        /// parameters breaks that call at run time, not at compile time.
        /// </summary>
        Task<T> FindWithChildrenAsync<T>(object pk, bool recursive = false, CancellationToken cancellationToken = default(CancellationToken)) where T : new();
        Task<List<T>> GetAllWithChildrenAsync<T>(Expression<Func<T, bool>> filter = null, bool recursive = false, CancellationToken cancellationToken = default(CancellationToken)) where T : new();
        Task<T> GetChildrenAsync<T>(T element, bool recursive = false, CancellationToken cancellationToken = default(CancellationToken));
        Task<T> GetWithChildrenAsync<T>(object pk, bool recursive = false, CancellationToken cancellationToken = default(CancellationToken)) where T : new();
        /// <summary>
        /// The raw SQL calls take the query text and its arguments separately, as params.
        /// </summary>
        Task<int> ExecuteAsync(string query, params object[] args);
        Task<T> ExecuteScalarAsync<T>(string query, params object[] args);
        Task<T> FindWithQueryAsync<T>(string query, params object[] args) where T : new();
        Task<List<T>> QueryAsync<T>(string query, params object[] args) where T : new();
        Task<T> GetAsync<T>(object pk) where T : new();
        Task<T> GetAsync<T>(Expression<Func<T, bool>> predicate) where T : new();
    }
}

// Stand-in for SQLiteNetExtensionsAsync.Extensions: the *WithChildren calls on SQLiteAsyncConnection, run on its locked connection.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using SQLite;
using SQLiteNetExtensions.Extensions;

namespace SQLiteNetExtensionsAsync.Extensions
{
    public static class AsyncExtensions
    {
        static Task<T> Read<T>(SQLiteAsyncConnection db, CancellationToken token, Func<SQLiteConnection, T> work) =>
            Task.Run(() =>
            {
                token.ThrowIfCancellationRequested();
                var c = db.GetConnection();
                using (c.Lock()) return work(c);
            }, token);

        // Writes finish in one transaction before the call returns, so a caller that wraps the task without awaiting it
        // (RetrySQLiteAsyncConnection) still has its rows written and its SQLiteException thrown to its retry policy.
        static Task Write(SQLiteAsyncConnection db, Action<SQLiteConnection> work)
        {
            // The caller's thread does the work and waits on the connection lock, and an exception
            // leaves the call itself instead of faulting the returned task, unlike the library,
            // whose writes run on a pool thread.
            var c = db.GetConnection();
            using (c.Lock()) c.RunInTransaction(() => work(c));
            return Task.CompletedTask;
        }

        public static Task<T> GetWithChildrenAsync<T>(this SQLiteAsyncConnection db, object pk, bool recursive = false, CancellationToken cancellationToken = default) where T : new() =>
            Read(db, cancellationToken, c =>
            {
                var e = c.Get<T>(pk);
                Relations.LoadAll(c, e, recursive, null);
                return e;
            });

        public static Task<T> FindWithChildrenAsync<T>(this SQLiteAsyncConnection db, object pk, bool recursive = false, CancellationToken cancellationToken = default) where T : new() =>
            Read(db, cancellationToken, c =>
            {
                var e = c.Find<T>(pk);
                if (e != null) Relations.LoadAll(c, e, recursive, null);
                return e;
            });

        public static Task<List<T>> GetAllWithChildrenAsync<T>(this SQLiteAsyncConnection db, Expression<Func<T, bool>> filter = null, bool recursive = false, CancellationToken cancellationToken = default) where T : new() =>
            Read(db, cancellationToken, c =>
            {
                var rows = filter == null ? c.Table<T>().ToList() : c.Table<T>().Where(filter).ToList();
                var seen = new Dictionary<string, object>();
                foreach (var e in rows)
                {
                    cancellationToken.ThrowIfCancellationRequested();
                    Relations.LoadAll(c, e, recursive, seen);
                }
                return rows;
            });

        public static Task GetChildrenAsync<T>(this SQLiteAsyncConnection db, T element, bool recursive = false, CancellationToken cancellationToken = default) =>
            Read(db, cancellationToken, c => { Relations.LoadAll(c, element, recursive, null); return true; });

        public static Task GetChildAsync<T>(this SQLiteAsyncConnection db, T element, string relationshipProperty, bool recursive = false, CancellationToken cancellationToken = default) =>
            Read(db, cancellationToken, c =>
            {
                Relations.Load(c, element, Relations.Named(element.GetType(), relationshipProperty), recursive, new Dictionary<string, object>());
                return true;
            });

        public static Task GetChildAsync<T>(this SQLiteAsyncConnection db, T element, Expression<Func<T, object>> propertyExpression, bool recursive = false, CancellationToken cancellationToken = default)
        {
            var body = propertyExpression.Body is UnaryExpression u ? u.Operand : propertyExpression.Body;
            return db.GetChildAsync(element, ((MemberExpression)body).Member.Name, recursive, cancellationToken);
        }

        public static Task GetChildAsync<T>(this SQLiteAsyncConnection db, T element, PropertyInfo relationshipProperty, bool recursive = false, CancellationToken cancellationToken = default) =>
            db.GetChildAsync(element, relationshipProperty.Name, recursive, cancellationToken);

        public static Task InsertWithChildrenAsync(this SQLiteAsyncConnection db, object element, bool recursive = false) =>
            Write(db, c => Relations.Write(c, element, Relations.Mode.Insert, recursive, new HashSet<object>(ReferenceEqualityComparer.Instance)));

        public static Task InsertOrReplaceWithChildrenAsync(this SQLiteAsyncConnection db, object element, bool recursive = false) =>
            Write(db, c => Relations.Write(c, element, Relations.Mode.InsertOrReplace, recursive, new HashSet<object>(ReferenceEqualityComparer.Instance)));

        public static Task InsertAllWithChildrenAsync(this SQLiteAsyncConnection db, IEnumerable elements, bool recursive = false) =>
            Write(db, c =>
            {
                var done = new HashSet<object>(ReferenceEqualityComparer.Instance);
                foreach (var e in elements) Relations.Write(c, e, Relations.Mode.Insert, recursive, done);
            });

        public static Task InsertOrReplaceAllWithChildrenAsync(this SQLiteAsyncConnection db, IEnumerable elements, bool recursive = false) =>
            Write(db, c =>
            {
                var done = new HashSet<object>(ReferenceEqualityComparer.Instance);
                foreach (var e in elements) Relations.Write(c, e, Relations.Mode.InsertOrReplace, recursive, done);
            });

        public static Task UpdateWithChildrenAsync(this SQLiteAsyncConnection db, object element) =>
            Write(db, c => Relations.Write(c, element, Relations.Mode.Update, false, new HashSet<object>(ReferenceEqualityComparer.Instance)));

        public static Task DeleteAsync(this SQLiteAsyncConnection db, object element, bool recursive) =>
            Write(db, c => Relations.Delete(c, element, recursive, new HashSet<object>(ReferenceEqualityComparer.Instance)));

        public static Task DeleteAllAsync(this SQLiteAsyncConnection db, IEnumerable objects, bool recursive = false) =>
            Write(db, c =>
            {
                var done = new HashSet<object>(ReferenceEqualityComparer.Instance);
                foreach (var e in objects) Relations.Delete(c, e, recursive, done);
            });

        public static Task DeleteAllIdsAsync<T>(this SQLiteAsyncConnection db, IEnumerable<object> primaryKeyValues) =>
            Write(db, c => Relations.DeleteIds(c, typeof(T), primaryKeyValues.ToList()));
    }
}

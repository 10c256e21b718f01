/*
 * Wraps one open SQLite connection and runs every statement through a short-lived
 * DatabaseStatement created under a lock on the Database instance. Bindings may be a dictionary or
 * any object; they are flattened by ObjectUtils.AsDictionary and bound by name. The Select,
 * Insert, Update, Upsert and Delete helpers get their SQL text and bindings from
 * DatabaseQueryBuilder and pass them to Execute or Query. Transaction wraps a callback in BEGIN
 * and COMMIT or ROLLBACK, and nested calls join the outer transaction. Dispose closes the
 * connection, and any call made after it fails because the connection field is then null.
 */
using System;
using System.Collections.Generic;

using Mono.Data.Sqlite;

namespace Millipede.Core
{
	public class Database : IDisposable
	{
		private static bool HasSetConfig = false;

		public Database(String filename)
		{
			if (!HasSetConfig) {
				HasSetConfig = true;
			}

			// The connection string takes the form "URI=file:<path>, version=3"; version=3 selects
			// the SQLite 3 file format.
			string uri = "URI=file:" + filename + ", version=3";
			Logger.Verbose("DB", "opening " + uri);

			connection = new SqliteConnection (uri);
			connection.Open ();
		}

		SqliteConnection connection;

		/**
		 * Open a database file within the app's documents directory.
		 * If the file does not exist it will be created.
		 */
		public static Database WithDocumentName(String name)
		{
			// Builds the path with a "/" separator and a ".sqlite" suffix, so the name "scores"
			// becomes <Documents>/scores.sqlite.
			string path = Environment.GetFolderPath (Environment.SpecialFolder.MyDocuments) + "/" + name + ".sqlite";
			return new Database (path);
		}

		/* Executes some SQL code against the database with optional bindings. Bindings can either be a dictionary
         * of name/value pairs, or any class with public properties that match the binding names. */
		public void Execute(string sql, object bindings = null)
		{
			// The lock serializes use of the single shared connection. Monitor locks are
			// re-entrant, so Transaction can hold this lock and still call Execute.
			lock (this) {
				using (DatabaseStatement query = new DatabaseStatement (this, connection, sql)) {
					if (bindings != null) {
						query.Bind (ObjectUtils.AsDictionary (bindings));
					}
					query.Execute ();
				}
			}
		}

		/// <summary>
		/// The statement is disposed as soon as withQuery returns, so the callback must read
		/// everything it needs before returning and must not keep the statement.
		/// </summary>
		public void Query(string sql, object bindings, Action<DatabaseStatement> withQuery)
		{
			lock (this) {
				using (DatabaseStatement query = new DatabaseStatement (this, connection, sql)) {
					if (bindings != null) {
						query.Bind (ObjectUtils.AsDictionary (bindings));
					}
					withQuery (query);
				}
			}
		}

		public T Query<T>(string sql, object bindings, Func<DatabaseStatement, T> result)
		{
			lock (this) {
				using (DatabaseStatement query = new DatabaseStatement (this, connection, sql)) {
					if (bindings != null) {
						query.Bind (ObjectUtils.AsDictionary (bindings));
					}
					// Returning from inside the using block disposes the statement only after
					// result has run, so result must consume the rows itself and must not hand
					// back something that reads them later.
					return result(query);
				}
			}
		}

		/* Executes query with the given sql and bindings, then calls the withEach block for each row in that query. */
		public void QueryEach(string sql, object bindings, Action<DatabaseStatement> withEach)
		{
			this.Query (sql, bindings, (DatabaseStatement query) => {
				while (query.Step()) {
					withEach(query);
				}
			});
		}

		/// <summary>
		/// Marks that an outer Transaction call has already issued BEGIN. It is only read and
		/// written while the lock is held.
		/// </summary>
		bool isInTransactionState = false;
		/// <summary>
		/// Nested calls run the code inline with no BEGIN of their own, so only the outermost call
		/// commits. An exception thrown anywhere inside rolls back the whole outer transaction and
		/// is then rethrown.
		/// </summary>
		public void Transaction(Action transactionCode)
		{
			lock (this)
			{
				if (isInTransactionState) {
					transactionCode ();
				} else {
					this.Execute ("BEGIN TRANSACTION");
					isInTransactionState = true;
					try {
						transactionCode ();
						this.Execute ("COMMIT TRANSACTION");
					} catch (Exception e) {
						this.Execute ("ROLLBACK TRANSACTION");
						throw e;
					} finally {
						// Cleared in finally so that a failed COMMIT or ROLLBACK does not leave
						// later calls believing a transaction is still open.
						isInTransactionState = false;
					}
				}
			}
		}

		public T SelectQuery<T>(string table, Func<DatabaseStatement,T> result, string columns = "*", object where = null, 
			int limit = 0, string orderBy = null)
		{
			DatabaseQueryBuilder builder = new DatabaseQueryBuilder().Select (table, columns, where, limit, orderBy);
			return this.Query<T> (builder.SQL(), builder.bindings, result);
		}


		public void SelectEach(string table, Action<DatabaseStatement> withEach, string columns = "*",
			object where = null, int limit = 0, string orderBy = null)
		{
			DatabaseQueryBuilder builder = new DatabaseQueryBuilder().Select (table, columns, where, limit, orderBy);
			this.Query (builder.SQL(), builder.bindings, (DatabaseStatement query) => {
				while (query.Step()) {
					withEach(query);
				}
			});
		}

		/// <summary>
		/// Steps through every row and collects take(query) for each row, in order. A query with no
		/// rows yields an empty list.
		/// </summary>
		public List<T> SelectList<T>(string table, Func<DatabaseStatement, T> take, string columns = "*",
			object where = null, int limit = 0, string orderBy = null)
		{
			DatabaseQueryBuilder builder = new DatabaseQueryBuilder().Select (table, columns, where, limit, orderBy);

			List<T> list = new List<T> ();
			this.Query (builder.SQL(), builder.bindings, (DatabaseStatement query) => {
				while (query.Step()) {
					list.Add(take(query));
				}
			});
			return list;
		}

		public void Insert(string table, object values)
		{
			DatabaseQueryBuilder builder = new DatabaseQueryBuilder ().Insert (table, values);
			this.Execute (builder.SQL(), builder.bindings);
		}

		public void Update(String table, object values, object where, int limit = 0)
		{
			DatabaseQueryBuilder builder = new DatabaseQueryBuilder ().Update (table, values, where, limit);
			this.Execute (builder.SQL(), builder.bindings);
		}

		public void Upsert(String table, object values)
		{
			DatabaseQueryBuilder builder = new DatabaseQueryBuilder ().Upsert (table, values);
			this.Execute (builder.SQL(), builder.bindings);
		}

		public void Delete(string table, object where, int limit = 0)
		{
			DatabaseQueryBuilder builder = new DatabaseQueryBuilder () .Delete (table, where, limit);
			this.Execute (builder.SQL(), builder.bindings);
		}

		public bool HasTable(string tableName)
		{
			// IntValue steps to the single COUNT row. Any sqlite_master entry whose tbl_name
			// equals the name gives true.
			return this.Query<Boolean> ("SELECT COUNT(*) FROM sqlite_master WHERE tbl_name=@name", new { name=tableName }, (DatabaseStatement query) => {
				return (query.IntValue() > 0);
			});
		}

		public void Dispose ()
		{
			// The connection is set to null after closing, so a second Dispose does nothing.
			if (connection != null)
			{
				connection.Close();
				connection.Dispose();
				connection = null;
			}
		}
	}
}

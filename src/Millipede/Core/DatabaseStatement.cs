/*
 * Holds one SqliteCommand and the reader that is opened lazily over it. Callers bind parameters
 * first, then either call Execute for statements with no rows, or call Step repeatedly and read
 * the current row with the Get methods, Row or Columns. IntValue, StringValue and DoubleValue are
 * single-value helpers: each advances one row and reads column 0. Reset closes the reader so the
 * next Step runs the command again. Dispose closes the reader before disposing the command.
 */
using System;
using Mono.Data.Sqlite;
using System.Collections.Generic;

namespace Millipede.Core
{
	public class DatabaseStatement : IDisposable
	{
		public DatabaseStatement (Database database, SqliteConnection connection, string sql)
		{
			command = connection.CreateCommand ();
			command.CommandText = sql;
		}

		SqliteCommand command;
		SqliteDataReader reader;

		public DatabaseStatement Bind<T>(string name, T value)
		{
			command.Parameters.Add (new SqliteParameter (name, value));
			return this;
		}

		public DatabaseStatement BindNull(string name)
		{
			command.Parameters.Add (new SqliteParameter (name, DBNull.Value));
			return this;
		}

		/// <summary>
		/// Converts each value to a storage type. int and long become Int64, float and double
		/// become Double, byte arrays and strings are bound as they are, and null becomes DBNull.
		/// Any other value is bound as its Convert.ToString text; for example, a bool true is bound
		/// as "True".
		/// </summary>
		public DatabaseStatement Bind(IDictionary<string, object> bindings)
		{
			foreach (KeyValuePair<string, object> binding in bindings) {
				if (binding.Value == null) {
					BindNull (binding.Key);
				} else if (binding.Value is int || binding.Value is long) {
					// Integers are converted to Int64 and bound as such.
					Bind<long> (binding.Key, System.Convert.ToInt64 (binding.Value));
				} else if (binding.Value is byte[]) {
					Bind<byte[]> (binding.Key, (byte[]) binding.Value);
				} else if (binding.Value is double || binding.Value is float) {
					Bind<double> (binding.Key, System.Convert.ToDouble (binding.Value));
				} else if (binding.Value is string) {
					Bind<string> (binding.Key, (string) binding.Value);
				} else {
					Bind<string> (binding.Key, System.Convert.ToString (binding.Value));
				}
			}
			return this;
		}

		public void Execute()
		{
			command.ExecuteNonQuery ();
		}

		public Boolean Step()
		{
			// The reader is created only on the first Step, or on the first Step after Reset.
			// Later calls just advance it.
			if (reader == null) {
				reader = command.ExecuteReader();
			}
			return reader.Read ();
		}

		/// <summary>
		/// Each call consumes a row, so a second call reads the next row. It returns 0 when no row
		/// is left and also when the value is NULL.
		/// </summary>
		public Int32 IntValue()
		{
			if (Step ()) {
				return GetInt (0);
			}
			return 0;
		}

		public String StringValue()
		{
			if (Step ()) {
				return GetString (0);
			}
			return null;
		}

		public Double DoubleValue()
		{
			if (Step ()) {
				return GetDouble (0);
			}
			return 0.0;
		}

		public void Reset()
		{
			if (reader != null) {
				reader.Close ();
				reader = null;
			}
		}

		/// <summary>
		/// NULL is returned as 0, so a NULL cannot be told apart from a stored 0. The same holds
		/// for GetLong and GetDouble.
		/// </summary>
		public Int32 GetInt(int column)
		{
			if (reader.IsDBNull (column)) {
				return 0;
			}
			return System.Convert.ToInt32(reader.GetValue (column));
		}

		public Int64 GetLong(int column)
		{
			if (reader.IsDBNull (column)) {
				return 0;
			}
			return System.Convert.ToInt64(reader.GetValue (column));
		}

		public String GetString(int column)
		{
			if (reader.IsDBNull (column)) {
				return null;
			}
			// When the typed string read throws, for example on an integer column, the value falls
			// back to its Convert.ToString text, so the integer 5 comes back as "5".
			try {
				return reader.GetString (column);
			} catch {
				return System.Convert.ToString(reader.GetValue (column));
			}
		}

		public Double GetDouble(int column)
		{
			if (reader.IsDBNull (column)) {
				return 0.0;
			}
			return System.Convert.ToDouble(reader.GetValue (column));
		}

		public Byte[] GetBytes(int column)
		{
			// In ADO.NET, calling GetBytes with a null buffer returns the field length. The second
			// call then fills a buffer of exactly that size.
			long length = reader.GetBytes (column, 0, null, 0, 0);
			Byte[] buffer = new Byte[length];
			reader.GetBytes (column, 0, buffer, 0, (int)length);

			return buffer;
		}

		/// <summary>
		/// NULL columns are left out, so a missing key means NULL. Two result columns with the same
		/// name, such as two "id" columns from a join, make Dictionary.Add throw.
		/// </summary>
		public Dictionary<string, object> Row()
		{
			Dictionary<string, object> columns = new Dictionary<string, object> ();
			for (int i=0; i< reader.FieldCount; i++) {
				if (reader.IsDBNull (i)) {
					continue;
				}
				columns.Add (reader.GetName (i), reader.GetValue (i));
			}
			return columns;
		}

		/// <summary>
		/// Unlike Row, this keeps every column in order, with NULLs present as DBNull.Value.
		/// </summary>
		public Object[] Columns()
		{
			object[] cols = new object[reader.FieldCount];
			reader.GetValues (cols);
			return cols;
		}

		public void Dispose()
		{
			if (reader != null) {
				reader.Close ();
				reader = null;
			}
			if (command != null) {
				command.Dispose ();
				command = null;
			}
		}
	}
}

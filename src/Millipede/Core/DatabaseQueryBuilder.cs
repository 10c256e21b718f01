using OpenTK;
using System.Collections.Generic;

namespace Millipede.Core
{
	using bindings_t = Dictionary<string,object>;

	// PARSEABLE VIA https://www.npmjs.com/package/sqlite-parser

	public class DatabaseQueryBuilder
	{
		/// <summary>
		/// Maps each placeholder name (without the @) to its value, filled as statements are built.
		/// Every key is unique, so several clauses can share one builder.
		/// </summary>
		public bindings_t   bindings;
		/// <summary>
		/// Fragments joined with single spaces by SQL(), in the order they were added, so clause
		/// order depends on call order.
		/// </summary>
		public List<string> clauses;
		int                 suffix;

		public DatabaseQueryBuilder ()
		{
			bindings		= new bindings_t();
			clauses		= new List<string>();
		}

		/// <summary>
		/// Column names and the table name go into the text inside backquotes, while the values
		/// only travel as @ parameters.
		/// </summary>
		public DatabaseQueryBuilder Insert( string table , object valueFields )
		{
			// INSERT INTO MyTable(key1,key2,key3) values(value1,value2,value3);

			clauses.Add ("INSERT INTO `" + table + "`");

			var ks = new List<string>();
			var vs = new List<string>();

			foreach (var i in ObjectUtils.AsDictionary(valueFields))
			{
				var k		= i.Key;
				var v		= i.Value;

				ks.Add("`" + k + "`");
				vs.Add("@" + AddBinding( k , v ));
			}

			clauses.Add ("(");
			clauses.Add (string.Join(", ", ks.ToArray()));
			clauses.Add (") VALUES (");
			clauses.Add (string.Join(", ", vs.ToArray()));
			clauses.Add (")");

			return this;
		}

		public DatabaseQueryBuilder Select( string table , string selectColumns , object whereFields, int limit=0, string orderBy=null )
		{
			clauses.Add ("SELECT " + selectColumns + " FROM `" + table + "`");

			Where(whereFields);
			OrderBy(orderBy);
			Limit(limit);

			return this;
		}

		public DatabaseQueryBuilder Select( string table , object whereFields, int limit=0, string orderBy=null )
		{
			clauses.Add ("SELECT * FROM `" + table + "`");

			Where(whereFields);
			OrderBy(orderBy);
			Limit(limit);

			return this;
		}

		public DatabaseQueryBuilder Update( string table , object valueFields , object whereFields , int limit=0 )
		{
			clauses.Add ("UPDATE `" + table + "`");
		
			var svs = new List<string>();

			foreach (var i in ObjectUtils.AsDictionary(valueFields))
			{
				var k		= i.Key;
				var v		= i.Value;

				svs.Add("`" + k + "` = @" + AddBinding( k , v ));
			}

			clauses.Add ("SET ");
			clauses.Add (string.Join(", ", svs.ToArray()));

			WhereLimited (table, whereFields, limit);

			return this;
		}

		public DatabaseQueryBuilder Upsert( string table , object valueFields )
		{
			// REPLACE INTO MyTable(key1,key2,key3) values(value1,value2,value3);
			// INSERT OR REPLACE INTO MyTable(key1,key2,key3) values(value1,value2,value3);

			// NOTE:  http://dba.stackexchange.com/questions/127005/whats-the-difference-between-replace-and-insert-or-replace-in-sqlite
			//		  But the first query deal with the INTEGER PRIMARY KEY and it replaced the _id with its default value 
			//		  which is the next id in the AUTOINCREMENT order. The second query just replaced _id with the given value. 
			//		  In other words REPLACE INTO behaves like INSERT OR REPLACE IGNORE the duplicates. 
			//		  I would not recomend using REPLACE INTO at all.

			clauses.Add ("INSERT OR REPLACE INTO `" + table + "`");

			var ks = new List<string>();
			var vs = new List<string>();

			foreach (var i in ObjectUtils.AsDictionary(valueFields))
			{
				var k		= i.Key;
				var v		= i.Value;

				ks.Add("`" + k + "`");
				vs.Add("@" + AddBinding( k , v ));
			}

			clauses.Add ("(");
			clauses.Add (string.Join(", ", ks.ToArray()));
			clauses.Add (") VALUES (");
			clauses.Add (string.Join(", ", vs.ToArray()));
			clauses.Add (")");

			return this;
		}

		public DatabaseQueryBuilder Delete( string table , object whereFields , int limit=0 )
		{
			clauses.Add ("DELETE FROM `" + table + "`");
			WhereLimited(table, whereFields, limit);

			return this;
		}

		/// <summary>
		/// A null object or one with no fields adds nothing, which leaves no WHERE at all, so
		/// Update or Delete then hits every row.
		/// </summary>
		public DatabaseQueryBuilder Where( object whereFields )
		{
			if(whereFields != null)
			{
				var wheres = new List<string>();

				foreach (var i in ObjectUtils.AsDictionary(whereFields))
				{
					var k				= i.Key;
					var v				= i.Value;
					string binding		= AddBinding( k , v );
				
					wheres.Add("`" + k + "` = @" + binding );
				}

				if(wheres.Count > 0)
				{
					// Each condition is a column = @param equality joined with AND. A null value
					// therefore never matches, since SQL = NULL is not true.
					clauses.Add ("WHERE (");
					clauses.Add (string.Join(" AND ", wheres.ToArray()));
					clauses.Add (")");
				}
			}	

			return this;
		}

		DatabaseQueryBuilder Limit( int limit )
		{
			// Zero or a negative limit means no LIMIT clause.
			if(limit > 0)
			{
				clauses.Add ("LIMIT " + limit);
			}
			return this;
		}

		/// <summary>
		/// Standard SQLite has no LIMIT on UPDATE or DELETE, so a limit picks the rows by rowid.
		/// </summary>
		DatabaseQueryBuilder WhereLimited( string table , object whereFields , int limit )
		{
			if(limit > 0)
			{
				clauses.Add ("WHERE rowid IN (SELECT rowid FROM `" + table + "`");
			}
			Where(whereFields);
			Limit(limit);
			if(limit > 0)
			{
				clauses.Add (")");
			}
			return this;
		}

		DatabaseQueryBuilder OrderBy( string orderBy )
		{
			if(orderBy != null)
			{
				clauses.Add ("ORDER BY " + orderBy);
			}
			return this;
		}


		string AddBinding( string name, object value )
		{
			if( bindings.ContainsKey( name ))
			{
				string newName;
				do
				{
					suffix++;
					newName = name + "_" + suffix;
				} while( bindings.ContainsKey( newName ));

				bindings.Add(newName,value);
				return newName;
			}
			else
			{
				bindings.Add(name,value);
				return name;
			}
		}

		/// <summary>
		/// Parameter values are not included. Pass the bindings along with this text.
		/// </summary>
		public string SQL()
		{
			return string.Join( " ", clauses.ToArray());
		}
	}
}

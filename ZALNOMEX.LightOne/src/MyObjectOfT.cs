/*
 * Typed lookups over the untyped MyObject finders: each method calls the base finder with
 * typeof(T), keeps only results for which ImplicitlyIs(typeof(T)) holds, and casts them to T.
 * Array variants gather the matches into a list before returning, while Enumerable variants are
 * iterators that query and filter lazily as the caller enumerates.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Data;

namespace ZALNOMEX.LightOne
{
	[Serializable]
	public abstract class MyObject<T> : MyObject where T : MyObject
	{
		
		#region constructors
		
		protected MyObject(Guid id) : base(id)
		{
		}
		
		public MyObject():base()
		{}
		#endregion
		
		#region static methods
		public static T FindById(IDbTransaction trx, Guid id)
		{	
			// Only this overload takes a transaction, and it rejects a null one before building a
			// Finder.
			if (trx == null)
				throw new ArgumentNullException("trx");
			
			Finder finder = new Finder();
			// The as cast turns a record of some other type into null rather than throwing.
			return finder.FindById(typeof(T), id, trx) as T;
		}
		
		public static T FindById(Guid id)
		{
			return FindById(typeof(T), id) as T;
		}
		
		public static T[] FindById(Guid[] ids)
		{
			return Array.ConvertAll(FindById(typeof(T), ids), found => found as T);
		}
		
		public static T[] FindBySql(string sql, params object[] args)
		{
			List<T> list = new List<T>();
			foreach (MyObject o in MyObject.FindBySql(sql, args))
			{
				if (o.ImplicitlyIs(typeof(T)))
					list.Add(o as T);
			}
			return list.ToArray();
		}
		
		public static T[] FindBySql(IDbTransaction trx, string sql, params object[] args)
		{
			List<T> list = new List<T>();
			foreach (MyObject o in MyObject.FindBySql(trx, sql, args))
			{
				if (o.ImplicitlyIs(typeof(T)))
					list.Add(o as T);
			}
			return list.ToArray();
		}
		
		public static T[] FindAll()
		{
			List<T> list = new List<T>();
			foreach (MyObject o in FindAll(typeof(T)))
			{
				if (o.ImplicitlyIs(typeof(T)))
					list.Add(o as T);
			}
			return list.ToArray();
		}

		public static IEnumerable<T> EnumerableFindById(Guid[] ids)
		{
			// No lookup runs until the caller's first MoveNext, and each item is then tested and
			// yielded one at a time.
			foreach (MyObject instance in EnumerableFindById(typeof(T), ids))
			{
				if (instance.ImplicitlyIs(typeof(T)))
					yield return instance as T;
			}
		}
		
		public static IEnumerable<T> EnumerableFindAll()
		{
			foreach (MyObject obj in EnumerableFindAll(typeof(T)))
			{
				if (obj.ImplicitlyIs(typeof(T)))
					yield return obj as T;
			}
		}
		
		public static IEnumerable<T> EnumerableFindBySql(string sql, params object[] args)
		{
			foreach (MyObject obj in MyObject.EnumerableFindBySql(sql, args))
			{
				if (obj.ImplicitlyIs(typeof(T)))
					yield return obj as T;
			}
		}
		#endregion		
	}
}

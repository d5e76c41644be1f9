/*
 * Hands out one LINQ to SQL data context and one open SQL connection per HTTP request. Both are
 * created lazily and stored in HttpContext.Current.Items, so every caller in the same request
 * shares them. Dispose disposes both and clears their slots, so a later access in that request
 * creates fresh ones.
 */
using System;
using System.Collections.Generic;
using System.Collections
	;
using System.Data.Common;
using System.Data.Linq;
using System.Data.SqlClient;
using System.Web;
using ValmeVel.DAL;


namespace ValmeVel.Common
{
	public class UnitOfWork : IDisposable
	{
		static UnitOfWork()
		{
			Current = new UnitOfWork();
		}

		public static UnitOfWork Current { get; internal set; }

		#region PER-REQUEST CACHE MANAGEMENT

		private class Constants
		{
			public const String PerRequestDataContext = "PerRequestDataContext";
			public const String PerRequestDbConnection = "PerRequestDbConnection";

		}

		public IDictionary PerRequestCache
		{
			// Needs a current HTTP request, since HttpContext.Current is null outside one.
			get { return HttpContext.Current.Items; }
		}

		#endregion
		public ValmeVelDBDataContext DataContext
		{
			get
			{
				IDictionary cache = this.PerRequestCache;
				ValmeVelDBDataContext item = (ValmeVelDBDataContext)cache[Constants.PerRequestDataContext];
				if (item == null)
				{
					item = new ValmeVelDBDataContext(CmdbDatabase.Instance.ConnectionString);
					cache[Constants.PerRequestDataContext] = item;
				}
				return item;
			}
		}

		public DbConnection DbConnection
		{
			get
			{
				IDictionary cache = this.PerRequestCache;
				DbConnection item = (DbConnection)cache[Constants.PerRequestDbConnection];
				if (item == null)
				{
					item = new SqlConnection(CmdbDatabase.Instance.ConnectionString);
					// Opened before caching, so callers receive a connection ready for commands.
					item.Open();
					cache[Constants.PerRequestDbConnection] = item;
				}
				return item;
			}
		}

		#region Implementation of IDisposable

		public void Dispose()
		{
			IDictionary cache = this.PerRequestCache;
			DbConnection item1 = (DbConnection)cache[Constants.PerRequestDbConnection];
			if (item1 != null)
			{
				cache[Constants.PerRequestDbConnection] = null;
				item1.Dispose();
			}

			var item2 = (ValmeVelDBDataContext)cache[Constants.PerRequestDataContext];
			if (item2 != null)
			{
				cache[Constants.PerRequestDataContext] = null;
				item2.Dispose();
			}
		}

		#endregion
	}

}

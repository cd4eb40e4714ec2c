using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;

namespace FenbeRio.Common.Domain
{
	/// <summary>
	/// Generic data access for IServiceEntity types. Create, update and delete only stage changes;
	/// call SaveChanges to persist them.
	/// </summary>
	public interface IServiceRepository
	{
		IServiceDatabase Database { get; set; }

		#region [Create]

		/// <summary>
		/// Sets Created before staging; returns the same instance.
		/// </summary>
		T Create<T>(T entity) where T : class, IServiceEntity;

		List<T> Create<T>(params T[] entities) where T : class, IServiceEntity;

		#endregion

		#region [Retrieval]

		/// <summary>
		/// Retrieve an entity by its ID.
		/// </summary>
		T Get<T>(Guid entityId) where T : class, IServiceEntity;

		/// <summary>
		/// Retrieve an entity by a where lamda expression.
		/// </summary>
		T Get<T>(Expression<Func<T, bool>> where) where T : class, IServiceEntity;

		/// <summary>
		/// Retrieve an entity by a list of Ids.
		/// </summary>
		List<T> List<T>(Guid[] entityIds) where T : class, IServiceEntity;

		/// <summary>
		/// Retrieve an entity by a where lamda expression returned ToList
		/// </summary>
		List<T> List<T>(Expression<Func<T, bool>> where) where T : class, IServiceEntity;

		/// <summary>
		/// Retrieve an entity by a where lamda expression returned Queryable
		/// </summary>
		IQueryable<T> ListAsQueryable<T>(Expression<Func<T, bool>> where) where T : class, IServiceEntity;

		/// <summary>
		/// Retrieve an entity by a array of Ids returned Queryable
		/// </summary>
		IQueryable<T> ListAsQueryable<T>(Guid[] entityIds) where T : class, IServiceEntity;

		/// <summary>
		/// Retrieve an entity by page index returned ToList
		/// </summary>
		List<T> List<T>(int pageIndex, int pageSize) where T : class, IServiceEntity;

		/// <summary>
		/// Retrieve an entity by page index with a where condition returned ToList
		/// </summary>
		List<T> List<T>(int pageIndex, int pageSize, Expression<Func<T, bool>> where) where T : class, IServiceEntity;

		/// <summary>
		/// Retrieve an entity by page index with a where condition returned Queryable
		/// </summary>
		IQueryable<T> ListAsQueryable<T>(int pageIndex, int pageSize, Expression<Func<T, bool>> where) where T : class, IServiceEntity;

		#endregion

		#region [Update]

		/// <summary>
		/// Matches rows by Id and copies values; ids with no row are skipped.
		/// </summary>
		List<T> Update<T>(params T[] entities) where T : class, IServiceEntity;

		/// <summary>
		/// Inserts or overwrites by key, without touching timestamps.
		/// </summary>
		List<T> HotUpdate<T>(params T[] entities) where T : class, IServiceEntity;

		#endregion

		#region [Delete]

		/// <summary>
		/// A missing row still returns true.
		/// </summary>
		bool Delete<T>(T entity) where T : class, IServiceEntity;
		/// <summary>
		/// The instances must already be tracked by the context.
		/// </summary>
		bool Delete<T>(T[] entities) where T : class, IServiceEntity;
		bool Delete<T>(Guid entityId) where T : class, IServiceEntity;
		bool Delete<T>(Expression<Func<T, bool>> where) where T : class, IServiceEntity;

		#endregion

		#region [Count]

		/// <summary>
		/// Counts in the database without loading rows.
		/// </summary>
		int CountWhere<T>(Expression<Func<T, bool>> where) where T : class, IServiceEntity;

		int CountAll<T>() where T : class, IServiceEntity;

		#endregion

		/// <summary>
		/// Saves all changes made to the database context for the underlying data class
		/// </summary>
		bool SaveChanges();
	}
}

using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Data.Entity.Migrations;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using EPiServer.ServiceLocation;
using FenbeRio.Common.Integrated.Utilities;
using FenbeRio.Optimizely.Common.Domain;

namespace FenbeRio.Common.Domain
{
	/// <summary>
	/// Registered as the IServiceRepository implementation; all work goes through the injected
	/// IServiceDatabase, so changes stay pending until SaveChanges.
	/// </summary>
	[ServiceConfiguration(ServiceType = typeof(IServiceRepository))]
	public class SqlServiceRepository : IServiceRepository
	{
		public IServiceDatabase Database { get; set; }

		#region [Constructor]
		public SqlServiceRepository(IServiceDatabase database)
		{
			Database = database;
		}
		#endregion

		#region [Create]
		/// <summary>
		/// Only stages the entity in the context and stamps Created with local time; nothing is
		/// written until SaveChanges runs.
		/// </summary>
		public T Create<T>(T entity) where T : class, IServiceEntity
		{
			try
			{
				var entities = Database.GetDbSet<T>();
				entity.Created = DateTime.Now;
				entities.Add(entity);
			}
			catch (Exception ex)
			{
				// Reads entity.GetType(), so a null entity raises NullReferenceException here
				// instead of the wrapped exception.
				throw new CreationFailException("Cannot create data: \r\n " + entity.GetType().Name, ex, "SqlServiceRepository::Create<T>()");
			}

			return entity;
		}

		/// <summary>
		/// Every item gets the same kind of local-time Created stamp; an empty array adds nothing
		/// and returns an empty list.
		/// </summary>
		public List<T> Create<T>(params T[] entities) where T : class, IServiceEntity
		{
			try
			{
				var values = Database.GetDbSet<T>();
				foreach (var item in entities)
				{
					item.Created = DateTime.Now;
					values.Add(item);
				}
			}
			catch (Exception ex)
			{
				throw new CreationFailException("Cannot create list of entities: \r\n " + ex.Message, ex, "SqlServiceRepository::Create<T>()");
			}

			return entities.ToList();
		}

		#endregion

		#region [Retrieval]

		/// <summary>
		/// Retrieve an entity by its ID.
		/// </summary>
		public T Get<T>(Guid entityId) where T : class, IServiceEntity
		{
			// Returns null when no row matches the id.
			return Database.GetDbSet<T>().FirstOrDefault(x => x.Id.Equals(entityId));
		}

		/// <summary>
		/// Retrieve an entity by a where lamda expression.
		/// </summary>
		public T Get<T>(Expression<Func<T, bool>> where) where T : class, IServiceEntity
		{
			return Database.GetDbSet<T>().FirstOrDefault(where);
		}

		/// <summary>
		/// Retrieve an entity by a list of Ids.
		/// </summary>
		public List<T> List<T>(Guid[] entityIds) where T : class, IServiceEntity
		{
			// The id array becomes an SQL IN list; an empty array yields an empty result.
			return Database.GetDbSet<T>().Where(x => entityIds.Contains(x.Id)).ToList();
		}

		/// <summary>
		/// Retrieve an entity by a where lamda expression returned ToList
		/// </summary>
		public List<T> List<T>(Expression<Func<T, bool>> where) where T : class, IServiceEntity
		{
			return Database.GetDbSet<T>().Where(where).ToList();
		}

		/// <summary>
		/// Retrieve an entity by a where lamda expression returned Queryable
		/// </summary>
		public IQueryable<T> ListAsQueryable<T>(Expression<Func<T, bool>> where) where T : class, IServiceEntity
		{
			// Deferred query: it runs only when enumerated, so the context must still be alive
			// then.
			return Database.GetDbSet<T>().Where(where);
		}

		/// <summary>
		/// Retrieve an entity by a array of Ids returned Queryable
		/// </summary>
		public IQueryable<T> ListAsQueryable<T>(Guid[] entityIds) where T : class, IServiceEntity
		{
			return Database.GetDbSet<T>().Where(x => entityIds.Contains(x.Id));
		}

		/// <summary>
		/// Retrieve an entity by page index returned ToList
		/// </summary>
		public List<T> List<T>(int pageIndex, int pageSize) where T : class, IServiceEntity
		{
			// pageIndex is one-based: page 3 of size 20 skips 40 and takes 20. Page 0 gives a
			// negative skip, which fails.
			return Database.GetDbSet<T>().OrderBy(x => x.Id).Skip((pageIndex - 1) * pageSize).Take(pageSize).ToList();
		}

		/// <summary>
		/// Retrieve an entity by page index with a where condition returned ToList
		/// </summary>
		public List<T> List<T>(int pageIndex, int pageSize, Expression<Func<T, bool>> where) where T : class, IServiceEntity
		{
			// Filtering happens before paging, so page numbers count only matching rows.
			return Database.GetDbSet<T>().Where(where).OrderBy(x => x.Id).Skip((pageIndex - 1) * pageSize).Take(pageSize).ToList();
		}

		/// <summary>
		/// Retrieve an entity by page index with a where condition returned Queryable
		/// </summary>
		public IQueryable<T> ListAsQueryable<T>(int pageIndex, int pageSize, Expression<Func<T, bool>> where) where T : class, IServiceEntity
		{
			return Database.GetDbSet<T>().Where(where).OrderBy(x => x.Id).Skip((pageIndex - 1) * pageSize).Take(pageSize);
		}

		#endregion

		#region [Update]

		/// <summary>
		/// Copies values onto the tracked row found by Id, so the passed objects stay untracked;
		/// ids with no row are skipped silently and still returned.
		/// </summary>
		public List<T> Update<T>(params T[] entities) where T : class, IServiceEntity
		{
			try
			{
				var values = Database.GetDbSet<T>();

				foreach (var entity in entities)
				{
					var val = values.FirstOrDefault(x => x.Id == entity.Id);
					if (val == null) continue;

					Mapper.Map(entity, val);
					// Only Modified is stamped here; Created comes from whatever Mapper copies.
					val.Modified = DateTime.Now;
				}
			}
			catch (Exception ex)
			{
				throw ex;
			}

			return entities.ToList();
		}

		/// <summary>
		/// AddOrUpdate inserts or overwrites by key without stamping Created or Modified.
		/// </summary>
		public List<T> HotUpdate<T>(params T[] entities) where T : class, IServiceEntity
		{
			try
			{
				Database.GetDbSet<T>().AddOrUpdate(entities);
			}
			catch (Exception ex)
			{
				throw ex;
			}

			return entities.ToList();
		}

		#endregion

		#region [Delete]

		public bool Delete<T>(T entity) where T : class, IServiceEntity
		{
			try
			{
				var entities = Database.GetDbSet<T>();
				// Looks the row up by Id so a detached instance can be deleted; a missing row
				// still returns true.
				var model = entities.FirstOrDefault(x => x.Id == entity.Id);
				if (model != null)
				{
					entities.Remove(model);
				}
				return true;
			}
			catch (Exception ex)
			{
				throw ex;
			}
		}

		public bool Delete<T>(T[] entities) where T : class, IServiceEntity
		{
			try
			{
				var value = Database.GetDbSet<T>();
				foreach (var entity in entities)
				{
					// Removes the given instances directly, so they must already be tracked by
					// this context.
					value.Remove(entity);
				}
				return true;
			}
			catch (Exception ex)
			{
				throw ex;
			}
		}

		public bool Delete<T>(Guid entityId) where T : class, IServiceEntity
		{
			try
			{
				var entities = Database.GetDbSet<T>();
				var model = entities.FirstOrDefault(x => x.Id == entityId);
				if (model != null)
				{
					entities.Remove(model);
				}
				return true;
			}
			catch (Exception ex)
			{
				throw ex;
			}
		}

		/// <summary>
		/// Matching rows are loaded and marked removed; they leave the database only on
		/// SaveChanges.
		/// </summary>
		public bool Delete<T>(Expression<Func<T, bool>> where) where T : class, IServiceEntity
		{
			try
			{
				var entity = Database.GetDbSet<T>();
				var queryable = entity.Where(where);
				if (queryable != null)
				{
					if (queryable.Count() > 0)
					{
						entity.RemoveRange(queryable);
					}
				}

				return true;
			}
			catch (Exception ex)
			{
				throw ex;
			}
		}

		#endregion

		#region [Count]

		public int CountWhere<T>(Expression<Func<T, bool>> where) where T : class, IServiceEntity
		{
			return Database.GetDbSet<T>().Count(where);
		}

		public int CountAll<T>() where T : class, IServiceEntity
		{
			return Database.GetDbSet<T>().Count();
		}

		#endregion

		//Save changes
		public bool SaveChanges()
		{
			try
			{
				// Waits for the context's save to finish; this checks whether the
				// returned task finished and did not fault.
				var save = Database.SaveChanges();
				save.Wait();
				return save.IsCompleted && !save.IsFaulted;
			}
			catch (Exception ex)
			{
				throw ex;
			}
		}
	}
}

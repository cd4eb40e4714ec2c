/*
 * Abstraction over a data context that hands out typed entity sets and saves changes
 * asynchronously.
 */
using System;
using System.Data.Entity;
using System.Threading.Tasks;

namespace FenbeRio.Common.Domain
{
	public interface IServiceDatabase : IDisposable
	{
		DbSet<T> GetDbSet<T>() where T : class, IServiceEntity;

		Task SaveChanges();
	}
}

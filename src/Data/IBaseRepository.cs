/*
 * Generic asynchronous data-access contract for any BaseEntity subtype: an IQueryable for
 * composing queries, plus add, update, remove and expression-filtered single or multiple lookups.
 */
using Solviren.App.Desktop.Data.Entity;
using System.Linq.Expressions;

namespace Solviren.App.Desktop.Data
{
    public interface IBaseRepository<T> where T : BaseEntity
    {
        IQueryable<T> Get();
        Task AddAsync(T entity);
        Task UpdateAsync(T entity);
        /// <summary>
        /// Overload that takes property-selector expressions alongside the entity.
        /// </summary>
        Task UpdateAsync(T entity, params Expression<Func<T, object>>[] includeProperties);
        Task UpdateAsync(IEnumerable<T> entities);
        Task<IEnumerable<T>> GetAllAsync(Expression<Func<T, bool>> filter);
        Task AddAsync(IEnumerable<T> entities);
        Task RemoveAsync(T entities);
        Task<T> GetAsync(Expression<Func<T, bool>> filter);
    }
}

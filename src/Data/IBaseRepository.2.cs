/*
 * Generic repository contract for BaseEntity-derived types: it exposes an IQueryable source for
 * composing queries, async add, update and remove for one entity or a sequence, and filtered
 * lookups by predicate.
 */
using Solviren.App.Desktop.Data.Entity;
using System.Linq.Expressions;

namespace Solviren.App.Desktop.Data;

public interface IBaseRepository<T> where T : BaseEntity
    {
        IQueryable<T> Get();
        Task AddAsync(T entity);
        Task UpdateAsync(T entity);
        /// <summary>
        /// The property selectors name which members of the entity the update call is given.
        /// </summary>
        Task UpdateAsync(T entity, params Expression<Func<T, object>>[] includeProperties);
        Task UpdateAsync(IEnumerable<T> entities);
        Task<IEnumerable<T>> GetAllAsync(Expression<Func<T, bool>> filter);
        Task AddAsync(IEnumerable<T> entities);
        Task RemoveAsync(T entities);
        Task<T> GetAsync(Expression<Func<T, bool>> filter);
    }

/*
 * Generic data access over one entity set of a shared context. Reads come back either as an
 * untracked query or as tracked results. Every write method stages its change on the set and then
 * calls SaveChangesAsync at once, so each call is its own save. Because the context is shared,
 * that save also writes any changes other code has left pending on the same context.
 */
using Microsoft.EntityFrameworkCore;
using Newtonsoft.Json.Linq;
using System.Linq.Expressions;

namespace Solviren.App.Desktop.Data
{
    public class BaseRepository<T> : IBaseRepository<T> where T : Solviren.App.Desktop.Data.Entity.BaseEntity
    {
        private readonly SolvirenDBContext _solvirenDBContext;
        private readonly DbSet<T> _dbSet;

        public BaseRepository(SolvirenDBContext solvirenDBContext)
        {
            _solvirenDBContext = solvirenDBContext;
            _dbSet = _solvirenDBContext.Set<T>();
        }

        public IQueryable<T> Get()
        {
            // The query is untracked, so edits to its results are saved only by passing the
            // entities to an UpdateAsync overload.
            return _dbSet.AsNoTracking();
        }

        public async Task<T> Get(int id)
        {
            // FirstAsync throws when no row has this id, while GetAsync returns null in that case.
            return await _dbSet.FirstAsync(x => x.Id == id).ConfigureAwait(true);
        }

        public async Task<IEnumerable<T>> GetAllAsync(Expression<Func<T, bool>> filter)
        {
            return await _dbSet
                   .Where(filter)
                   .ToListAsync().ConfigureAwait(true);
        }
        
        public async Task<T> GetAsync(Expression<Func<T, bool>> filter)
        {
            return await _dbSet
                   .Where(filter)
                   .FirstOrDefaultAsync().ConfigureAwait(true);
        }

        public async Task AddAsync(T entity)
        {
            await _dbSet.AddAsync(entity);
            await _solvirenDBContext.SaveChangesAsync();
        }

        public async Task<bool> AnyAsync(Expression<Func<T, bool>> filter)
        {
            return await _dbSet.AnyAsync(filter);
        }

        public async Task UpdateAsync(T entity)
        {
            // Update marks every property as modified, so all columns are written, not only the
            // ones that changed.
            _dbSet.Update(entity);
            await _solvirenDBContext.SaveChangesAsync();
        }

        public async Task UpdateAsync(T entity, params Expression<Func<T, object>>[] includeProperties)
        {
            // Attach tracks the entity as unchanged, so only the listed properties are written;
            // with none listed, saving updates nothing for it.
            _dbSet.Attach(entity);
            var entry = _solvirenDBContext.Entry(entity);

            foreach (var includeProperty in includeProperties)
            {
                entry.Property(includeProperty).IsModified = true;
            }

            await _solvirenDBContext.SaveChangesAsync();
        }

        public async Task UpdateAsync(IEnumerable<T> entities)
        {
            _dbSet.UpdateRange(entities);
            await _solvirenDBContext.SaveChangesAsync();
        }

        public async Task AddAsync(IEnumerable<T> entities)
        {
            await _dbSet.AddRangeAsync(entities);
            await _solvirenDBContext.SaveChangesAsync();
        }

        public async Task RemoveRangeAsync(List<T> entities)
        {
            _dbSet.RemoveRange(entities);
            await _solvirenDBContext.SaveChangesAsync();

        }

        public async Task RemoveAsync(T entities)
        {
            _dbSet.Remove(entities);
            await _solvirenDBContext.SaveChangesAsync();
        }
    }
}

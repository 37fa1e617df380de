/*
 * Provides generic data access for any BaseEntity type over one EF Core DbSet taken from the
 * shared context at construction. Reads either return a no-tracking IQueryable or run a filter
 * expression on the database. Every add, update and remove method calls SaveChangesAsync straight
 * away, so each call is its own save.
 */
using System.Linq.Expressions;

using Microsoft.EntityFrameworkCore;

using Solviren.App.Desktop.Data.Entity;

namespace Solviren.App.Desktop.Data;

public class BaseRepository<T> : IBaseRepository<T> where T : BaseEntity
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
        // Entities from this query are not tracked, so changing them has no effect unless they are
        // passed to an update method.
        return _dbSet.AsNoTracking();
    }

    public async Task<T> Get(int id)
    {
        // FirstAsync throws if no row has the id; GetAsync returns null instead.
        return await _dbSet.FirstAsync(x => x.Id == id).ConfigureAwait(true);
    }

    public async Task<IEnumerable<T>> GetAllAsync(Expression<Func<T, bool>> filter)
    {
        return await _dbSet.Where(filter).ToListAsync().ConfigureAwait(true);
    }

    public async Task<T> GetAsync(Expression<Func<T, bool>> filter)
    {
        // Returns null when nothing matches the filter.
        return await _dbSet.Where(filter).FirstOrDefaultAsync().ConfigureAwait(true);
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
        // Update marks every property as modified, so all columns are written.
        _dbSet.Update(entity);

        await _solvirenDBContext.SaveChangesAsync();
    }


    public async Task UpdateAsync(T entity, params Expression<Func<T, object>>[] includeProperties)
    {
        // Attach starts an untracked entity as Unchanged, so only the properties flagged below are
        // sent; passing x => x.Name writes just that column.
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

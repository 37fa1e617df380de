/*
 * Supplies the integer Id that the entity configurations declare as the primary key.
 */
namespace Solviren.App.Desktop.Data.Entity
{
    public class BaseEntity
    {
        public int Id { get; set; }
    }
}

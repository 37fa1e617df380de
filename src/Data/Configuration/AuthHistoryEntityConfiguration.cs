/*
 * Maps AuthHistoryEntity to the AuthHistory table, keyed by the Id it inherits from BaseEntity;
 * the other columns follow EF Core conventions.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using Solviren.App.Desktop.Data.Entity;

namespace Solviren.App.Desktop.Data.Configuration
{
    public class AuthHistoryEntityConfiguration : IEntityTypeConfiguration<AuthHistoryEntity>
    {
        public void Configure(EntityTypeBuilder<AuthHistoryEntity> builder)
        {
            builder.ToTable("AuthHistory");
            builder.HasKey(x => x.Id);
        }
    }
}

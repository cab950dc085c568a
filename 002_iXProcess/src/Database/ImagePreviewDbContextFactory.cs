/*
 * Builds an ImagePreviewDbContext for design-time tooling from the folder given as the first
 * argument, then brings its database schema up to date before returning it.
 */
using System.Linq;
using System.Reflection;
using Microsoft.EntityFrameworkCore;

namespace iXProcess.Database
{
    class ImagePreviewDbContextFactory : BaseDesignTimeDbContextFactory<ImagePreviewDbContext>
    {
        public override ImagePreviewDbContext CreateDbContext(string[] args)
        {
            var optionsBuilder = new DbContextOptionsBuilder<ImagePreviewDbContext>();
            var folderPath = GetFolderPath(args);
            optionsBuilder.UseSqlite("Filename=" + folderPath + "\\Previews.db", options => options.MigrationsAssembly(Assembly.GetExecutingAssembly().FullName));
            var context = new ImagePreviewDbContext(folderPath);
            // Migrate runs only when at least one migration is pending, so the returned context's
            // database has the current schema.
            if (context.Database.GetPendingMigrations().Any())
            {
                context.Database.Migrate();
            }
            return context;
        }
    }
}

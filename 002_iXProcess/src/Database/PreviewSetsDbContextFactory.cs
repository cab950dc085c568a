/*
 * Builds a PreviewSetsDbContext for a folder taken from the arguments and applies any pending
 * migrations before returning it.
 */
using System.Linq;
using System.Reflection;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Design;

namespace iXProcess.Database;

internal class PreviewSetsDbContextFactory : BaseDesignTimeDbContextFactory<PreviewSetsDbContext> {
    public override PreviewSetsDbContext CreateDbContext(string[] args)
    {
        var optionsBuilder = new DbContextOptionsBuilder<PreviewSetsDbContext>();

        var folderPath = GetFolderPath(args);
        // The database file is PreviewSets.db inside the resolved folder.
        optionsBuilder.UseSqlite("Filename=" + folderPath + @"\PreviewSets.db",
            options => options.MigrationsAssembly(Assembly.GetExecutingAssembly().FullName));
        var context = new PreviewSetsDbContext(folderPath);
        // Migrate runs only when migrations are pending, so an up-to-date database is opened
        // unchanged.
        if (context.Database.GetPendingMigrations().Any()) {
            context.Database.Migrate();
        }
        return context;
    }
}

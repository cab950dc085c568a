/*
 * Maps PersistentPreviewSet records to the PreviewSets table of a SQLite file named PreviewSets.db
 * in the folder given to the constructor. Each set is keyed on SetId, with a required FolderPath
 * and an optional Name.
 */
using System.Reflection;
using iXProcess.PreviewsManagement;
using Microsoft.EntityFrameworkCore;

namespace iXProcess.Database
{
    class PreviewSetsDbContext : DbContext
    {
        public PreviewSetsDbContext(string folderPath)
        {
            _folderPath = folderPath;
        }

        protected override void OnConfiguring(DbContextOptionsBuilder optionsBuilder)
        {
            // This is a separate file from Previews.db in the same folder, so no foreign key links
            // a set to the ImagePreview rows that carry its SetId.
            optionsBuilder.UseSqlite("Filename=" + _folderPath + "\\PreviewSets.db", options => 
                options.MigrationsAssembly(Assembly.GetExecutingAssembly().FullName));
            base.OnConfiguring(optionsBuilder);
        }

        protected override void OnModelCreating(ModelBuilder modelBuilder)
        {
            modelBuilder.Entity<PersistentPreviewSet>().ToTable("PreviewSets");
            modelBuilder.Entity<PersistentPreviewSet>(img =>
            {
                // SetId is the key, so each set id appears only once.
                img.HasKey(i => i.SetId);
                img.Property(i => i.FolderPath).IsRequired();
                img.Property(i => i.Name);
            });

            base.OnModelCreating(modelBuilder);
        }

        public DbSet<PersistentPreviewSet> PreviewSets { get; set; }
        private readonly string _folderPath;
    }
}

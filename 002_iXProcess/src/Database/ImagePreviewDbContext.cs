/*
 * Maps ImagePreview records to a SQLite file named Previews.db inside the folder given to the
 * constructor, with migrations looked up in the running assembly. The context configures itself in
 * OnConfiguring, so it needs only the folder path.
 */
using System;
using System.Reflection;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Diagnostics;

namespace iXProcess.Database
{
    class ImagePreviewDbContext : DbContext
    {
        public ImagePreviewDbContext(string folderPath)
        {
            _folderPath = folderPath;
        }

        protected override void OnConfiguring(DbContextOptionsBuilder optionsBuilder)
        {
            // The path is joined with a backslash, so the folder must be given without a trailing
            // separator to avoid a doubled one.
            optionsBuilder.UseSqlite("Filename=" + _folderPath + "\\Previews.db", options => options.MigrationsAssembly(Assembly.GetExecutingAssembly().FullName));
            // The DateTime.Now default below differs from the snapshot on every run; EF Core 9+ would
            // refuse to Migrate() for that unless the warning is ignored.
            optionsBuilder.ConfigureWarnings(w => w.Ignore(RelationalEventId.PendingModelChangesWarning));
            base.OnConfiguring(optionsBuilder);
        }

        protected override void OnModelCreating(ModelBuilder modelBuilder)
        {
            modelBuilder.Entity<ImagePreview>().ToTable("ImagePreviews");
            modelBuilder.Entity<ImagePreview>(img =>
            {
                // ImageUniqueId is the primary key, so a second preview with the same id cannot be
                // stored.
                img.HasKey(i => i.ImageUniqueId);
                // SetId and HighResPreviewPath are required, while the low-resolution path and the
                // serialized config may be null.
                img.Property(i => i.SetId).IsRequired();
                img.Property(i => i.HighResPreviewPath).IsRequired();
                img.Property(i => i.LowResPreviewPath);
                img.Property(i => i.SerializedConvertConfig);
                // DateTime.Now is evaluated once, when the model is built, so the column default
                // is that moment and not the time of each insert.
                img.Property(i => i.CreationTime).IsRequired()
                    .HasDefaultValue(DateTime.Now);
            });
            
            base.OnModelCreating(modelBuilder);
        }

        public DbSet<ImagePreview> ImagePreviews { get; set; }
        private readonly string _folderPath;
    }
}

using iXProcess.Database;
using iXProcess.PreviewsManagement;

namespace iXProcess.Tests;

public class Issue11Tests
{
    [Fact]
    public void PreviewSet_IsFoundByNameAfterReopening_AndRemoved()
    {
        string folder = Path.Combine(Directory.CreateTempSubdirectory("ix11").FullName, "Previews");
        var factory = new PreviewSetsDbContextFactory();
        using (var db = factory.CreateDbContext(new[] { folder }))
        {
            db.PreviewSets.Add(new PersistentPreviewSet("P1", "Previews/P1") { Name = "Balanced" });
            db.SaveChanges();
        }
        using (var db = factory.CreateDbContext(new[] { folder }))
        {
            var set = db.PreviewSets.AsEnumerable().Single(s => s.Name == "Balanced");
            Assert.Equal(("P1", "Previews/P1"), (set.SetId, set.FolderPath));
            db.PreviewSets.Remove(set);
            db.SaveChanges();
        }
        using (var db = factory.CreateDbContext(new[] { folder }))
            Assert.Null(db.PreviewSets.Find("P1"));
    }

    [Fact]
    public void ImagePreviews_MigrateOnThisEfCore_AndKeepTheirRecords()
    {
        string folder = Path.Combine(Directory.CreateTempSubdirectory("ix11").FullName, "Previews");
        var factory = new ImagePreviewDbContextFactory();
        var time = new DateTime(2026, 1, 2, 3, 4, 5);
        using (var db = factory.CreateDbContext(new[] { folder }))
        {
            db.ImagePreviews.Add(new ImagePreview("img1", "P1", "P1/img1.jpg", null, "{}", time));
            db.SaveChanges();
        }
        using (var db = factory.CreateDbContext(new[] { folder }))
            Assert.Equal(time, db.ImagePreviews.Find("img1")!.CreationTime);
    }
}

/*
 * Tests Updater.Update on real files; xUnit makes a new instance per test, so each test gets its
 * own temporary folder, and Dispose deletes it with everything inside.
 */
using System;
using System.IO;
using System.IO.Compression;
using TinyUpdater;
using Xunit;

public class UpdaterTests : IDisposable
{
    private readonly string folder = Directory.CreateTempSubdirectory().FullName;

    public void Dispose()
    {
        Directory.Delete(folder, true);
    }

    [Fact]
    public void InstallsArchiveOverOlderFiles()
    {
        string target = Directory.CreateDirectory(Path.Combine(folder, "app")).FullName;
        // An older file under the same name checks that overwrite true replaces it instead of
        // throwing.
        File.WriteAllText(Path.Combine(target, "PurpleNet.exe"), "old");
        string zip = Path.Combine(folder, "update.zip");
        using (ZipArchive archive = ZipFile.Open(zip, ZipArchiveMode.Create))
        {
            using (var writer = new StreamWriter(archive.CreateEntry("PurpleNet.exe").Open()))
            {
                writer.Write("new");
            }
            // This entry has no folder entry of its own, so the test checks that Update creates
            // lib itself.
            archive.CreateEntry("lib/core.dll").Open().Dispose();
        }

        Assert.True(Updater.Update(zip, target, true));
        Assert.Equal("new", File.ReadAllText(Path.Combine(target, "PurpleNet.exe")));
        Assert.True(File.Exists(Path.Combine(target, "lib", "core.dll")));
    }

    [Fact]
    public void MissingArchiveReturnsFalse()
    {
        Assert.False(Updater.Update(Path.Combine(folder, "missing.zip"), folder, true));
        // A missing archive returns before anything is written, so the folder stays empty.
        Assert.Empty(Directory.GetFileSystemEntries(folder));
    }
}

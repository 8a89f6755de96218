using System.IO;
using System.IO.Compression;

namespace TinyUpdater
{
    public static class Updater
    {
        /// <summary>
        /// Extracts every entry of the ZIP archive into targetDirectory, keeping the entries'
        /// folders. Returns false when no file stands at archivePath; with overwrite false an
        /// existing file throws IOException.
        /// </summary>
        public static bool Update(string archivePath, string targetDirectory, bool overwrite)
        {
            if (!File.Exists(archivePath))
            {
                return false;
            }
            using (ZipArchive archive = ZipFile.OpenRead(archivePath))
            {
                foreach (ZipArchiveEntry entry in archive.Entries)
                {
                    string path = Path.Combine(targetDirectory, entry.FullName);
                    // Folder entries have an empty name and only create their folder.
                    if (entry.Name.Length == 0)
                    {
                        Directory.CreateDirectory(path);
                        continue;
                    }
                    Directory.CreateDirectory(Path.GetDirectoryName(path));
                    entry.ExtractToFile(path, overwrite);
                }
            }
            return true;
        }
    }
}

// Imported by InstallViewModel; nothing in it is used yet.
namespace TinyUpdater.NetStandard
{
}

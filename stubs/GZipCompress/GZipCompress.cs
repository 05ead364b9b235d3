// Working replacement for the GZipCompress component, which cannot be had here: it packs a project's
// working folder into one file and back, on System.IO.Compression.
using System.IO;
using System.IO.Compression;

namespace GZipCompress
{
    public static class GZipCompress
    {
        /// <summary>Packs every file of the folder (and its subfolders) into the archive, replacing it.</summary>
        public static void Compress(string sourceDirectory, string archiveFile)
        {
            if (File.Exists(archiveFile))
                File.Delete(archiveFile);
            ZipFile.CreateFromDirectory(sourceDirectory, archiveFile);
        }

        /// <summary>Unpacks the archive into the folder, creating it; files already there are replaced.</summary>
        public static void DeCompress(string archiveFile, string targetDirectory)
        {
            Directory.CreateDirectory(targetDirectory);
            using (ZipArchive zip = ZipFile.OpenRead(archiveFile))
            {
                foreach (ZipArchiveEntry entry in zip.Entries)
                {
                    string path = Path.Combine(targetDirectory, entry.FullName);
                    Directory.CreateDirectory(Path.GetDirectoryName(path));
                    if (entry.Name.Length > 0)
                        entry.ExtractToFile(path, true);
                }
            }
        }
    }
}

/*
 * Folder helpers built on System.IO. They empty a folder, copy one file into a folder that may
 * need creating, and copy a folder tree recursively. Both copy methods overwrite existing
 * destination files.
 */
using System.IO;

namespace PreCad.Utility
{
    class FileUtility
    {

        public static void DeleteFiles(string folder, bool withSubFolder)
        {
            // The folder itself is kept. With withSubFolder false, subfolders and their contents
            // are left untouched; otherwise each subfolder is deleted recursively.
            var di = new DirectoryInfo(folder);
            foreach (var f in di.GetFiles())
            {
                f.Delete();
            }
            if (withSubFolder)
            {
                foreach (var d in di.GetDirectories())
                {
                    d.Delete(true);
                }
            }
        }
        public static void CreateDirAndCopyFile(string sourceFullPath, string distFullPath)
        {
            string distFolder = Path.GetDirectoryName(distFullPath);
            if (!Directory.Exists(distFolder))
            {
                // CreateDirectory also creates any missing parent folders.
                Directory.CreateDirectory(distFolder);
            }
            File.Copy(sourceFullPath, distFullPath, true);
        }
        /// <summary>
        /// フォルダごとコピーする
        /// </summary>
        /// <param name="sourcePath"></param>
        /// <param name="destinationPath"></param>
        public static void DirectoryCopy(string sourcePath, string destinationPath)
        {
            DirectoryInfo sourceDirectory = new DirectoryInfo(sourcePath);
            DirectoryInfo destinationDirectory = new DirectoryInfo(destinationPath);

            if (!destinationDirectory.Exists)
            {
                destinationDirectory.Create();
                // Attributes are copied only onto a newly created folder; an existing destination
                // keeps its own attributes.
                destinationDirectory.Attributes = sourceDirectory.Attributes;
            }
            foreach (FileInfo fileInfo in sourceDirectory.GetFiles())
            {
                fileInfo.CopyTo(Path.Combine(destinationDirectory.FullName, fileInfo.Name), true);
            }
            foreach (DirectoryInfo directoryInfo in sourceDirectory.GetDirectories())
            {
                // Recurses once per subfolder, after the files at this level have been copied.
                DirectoryCopy(directoryInfo.FullName, Path.Combine(destinationDirectory.FullName, directoryInfo.Name));
            }
        }
    }
}

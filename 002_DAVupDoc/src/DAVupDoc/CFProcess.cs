using System;
using System.IO;
using System.IO.Compression;

namespace CFDSIntakeLib
{
    /// <summary>
    /// Zips the files of a folder that match a filter, with paths relative to that folder. The zip
    /// itself may lie inside the folder; it is left out.
    /// </summary>
    public class CFProcess
    {
        public CFProcess(String sourceDir, String zipFile, String filter, bool recurse)
        {
            String zipPath = Path.GetFullPath(zipFile);
            String root = Path.GetFullPath(sourceDir).TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
            String[] files = Directory.GetFiles(root, filter, recurse ? SearchOption.AllDirectories : SearchOption.TopDirectoryOnly);
            using (ZipArchive zip = ZipFile.Open(zipPath, ZipArchiveMode.Create))
            {
                foreach (String file in files)
                {
                    if (!Path.GetFullPath(file).Equals(zipPath))
                    {
                        zip.CreateEntryFromFile(file, file.Substring(root.Length).Replace(Path.DirectorySeparatorChar, '/'));
                    }
                }
            }
        }
    }
}

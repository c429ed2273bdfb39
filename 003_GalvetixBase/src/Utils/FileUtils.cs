/*
 * Prepares a directory tree and deletes it. ClearReadOnly resets the attributes of a directory,
 * its files and every subdirectory, recursing down the tree. Recursive deletion can fail on
 * read-only files, so calling ClearReadOnly before DeleteDirectoryFull lets the whole tree and its
 * contents be removed.
 */
using System.IO;
using System.Security;
using System.Security.Cryptography;

namespace Galvetix.Base.Utils
{
	public static class FileUtils
	{
        public static void ClearReadOnly(DirectoryInfo parentDirectory)
        {
            // A null directory is ignored.
            if (parentDirectory != null)
            {
                // Setting Normal replaces every attribute, not just ReadOnly, so flags such as
                // Hidden are cleared as well.
                parentDirectory.Attributes = FileAttributes.Normal;
                foreach (FileInfo fi in parentDirectory.GetFiles())
                {
                    fi.Attributes = FileAttributes.Normal;
                }
                foreach (DirectoryInfo di in parentDirectory.GetDirectories())
                {
                    ClearReadOnly(di);
                }
            }
        }

        public static void DeleteDirectoryFull(DirectoryInfo parentDirectory)
        {
            parentDirectory.Delete(true);
        }

	}
}

namespace OBRIVIA.Utilities.Updater.Utils
{
    /// <summary>
    /// Recursive copy helpers used when installing package content.
    /// </summary>
    public static class FileSystemUtils
    {
        /// <summary>
        /// Copies the contents of the specified directory to the destination directory.
        /// </summary>
        /// <param name="sourcePath">The path of the directory to copy.</param>
        /// <param name="destination">The destination directory path.</param>
        /// <param name="copySecurity">Indicates whether to copy directory security settings.</param>
        /// <exception cref="DirectoryNotFoundException">Thrown when the source directory does not exist.</exception>
        public static void CopyDirectory(string sourcePath, string destination, bool copySecurity = false)
        {
            // Validate that the source directory exists
            if (!Directory.Exists(sourcePath))
            {
                throw new DirectoryNotFoundException($"The origin directory '{sourcePath}' does not exist.");
            }

            // Copy all files recursively
            foreach (var fileSourceFilePath in Directory.EnumerateFiles(sourcePath, "*.*", SearchOption.AllDirectories))
            {
                // Calculate the relative path of the current file and build the destination file path
                var relativePath = Path.GetRelativePath(sourcePath, fileSourceFilePath);
                var fileDestFilePath = Path.Join(destination, relativePath);

                // Ensure the destination file's directory exists
                string directoryPath = Path.GetDirectoryName(fileDestFilePath)!;
                // Folders are created only on the way to a file, so empty source subfolders are
                // not reproduced.
                Directory.CreateDirectory(directoryPath);

                // Copy the file to the destination path, overwriting if it already exists
                File.Copy(fileSourceFilePath, fileDestFilePath, overwrite: true);
                // Copy directory security if requested and if OS is windows
                if (OperatingSystem.IsWindows())
                {
                    // Copy directory security if requested
                    if (copySecurity)
                    {
                        // Copy directory security settings
                        var directoryInfo = new DirectoryInfo(Path.GetDirectoryName(fileSourceFilePath)!);
                        var directoryDestInfo = new DirectoryInfo(directoryPath);

                        var directoryAccessControl = directoryInfo.GetAccessControl();
                        // Protecting the ACL and keeping inherited rules as explicit ones means
                        // the destination ends up with the source's effective rules, whatever its
                        // own parent grants. The directory ACL is reapplied once for every file
                        // the directory contains.
                        directoryAccessControl.SetAccessRuleProtection(true, true);
                        directoryDestInfo.SetAccessControl(directoryAccessControl);

                        // Copy file security settings
                        var fileInfo = new FileInfo(fileSourceFilePath);
                        var fileDestInfo = new FileInfo(fileDestFilePath);

                        var fileAccessControl = fileInfo.GetAccessControl();
                        // Same protection for the file, so the copy keeps the source file's
                        // effective rules.
                        fileAccessControl.SetAccessRuleProtection(true, true);
                        fileDestInfo.SetAccessControl(fileAccessControl);
                    }
                }
            }
        }
    }
}

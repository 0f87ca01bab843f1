/*
 * Implements IFileUtility as thin instance wrappers over System.IO, so callers work through an
 * interface rather than static file APIs. It also adds several helpers: extension and name-mask
 * filtering of directory listings, unique temp file and folder creation, retried reads of files
 * another process may still hold, path combining with optional directory creation, and numbered
 * backup names. The helpers build on each other; for example, GetTempSubFolderPath uses
 * GetTempFilePath and DeleteFile, and AppBaseDirectory feeds the app-relative path methods.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Windows.Markup;

namespace ServiceToolLibrary.Utils
{
    public class FileUtility : IFileUtility
    {
        public const string LinkedSupportingFileSubDirSuffix = "_files";

        private const string Wildcard = "*";

        /// <summary>
        /// Capacity of the buffer handed to the Win32 GetTempFileName call, which writes the full
        /// path into it.
        /// </summary>
        private const int MAX_PATH = 260;

        
        /// <summary>
        /// Returns 0 on failure; SetLastError lets Marshal.GetLastWin32Error read the error code
        /// afterwards.
        /// </summary>
        [DllImport("kernel32.dll", SetLastError = true)]
        static extern uint GetTempFileName(string lpPathName, string lpPrefixString, uint uUnique, [Out] StringBuilder lpTempFileName);

        public string GetFullPath(string path)
        {
            return Path.GetFullPath(path);
        }

        public string GetParentName(string path)
        {
            // For a root path such as C:\ Directory.GetParent returns null, so this and
            // GetParentFullPath throw there.
            return Directory.GetParent(path).Name;
        }

        public string GetParentFullPath(string path)
        {
            return Directory.GetParent(path).FullName;
        }

        public bool ParentPathExists(string filePath)
        {
            return DirectoryExists(GetParentFullPath(filePath));
        }

        public string GetPathRoot(string path)
        {
            return Path.GetPathRoot(path);
        }

        public string GetDirOrFileName(string path)
        {
            return Path.GetFileName(path);
        }

      

        /// <summary>
        /// Returns an empty array when the folder does not exist. Extensions are matched with a
        /// case-insensitive EndsWith, so .txt matches a.TXT. A file is kept only if it matches some
        /// include entry (when given) and no exclude entry (when given).
        /// </summary>
        public IList<string> GetFullPathsOfFilesInDir(string path, bool searchSubDirs = false, string[] extensionsToInclude = null, string[] extensionsToExclude = null)
        {
            if (!DirectoryExists(path))
            {
                return new string[0];
            }
            var searchOption = searchSubDirs? SearchOption.AllDirectories: SearchOption.TopDirectoryOnly;
            var allFilePaths = Directory.GetFiles(path, Wildcard, searchOption);
            if (extensionsToInclude == null && extensionsToExclude == null)
            {
                return allFilePaths;
            }

            
            var includedFilePaths = allFilePaths.Where(
                    filePath => (extensionsToInclude == null || extensionsToInclude.Any(
                        x => filePath.EndsWith(x, StringComparison.InvariantCultureIgnoreCase)))
                    &&
                    (extensionsToExclude == null || !extensionsToExclude.Any(
                        x => filePath.EndsWith(x, StringComparison.InvariantCultureIgnoreCase)))
                ).ToList();
            return includedFilePaths;
        }

        /// <summary>
        /// Prefix and suffix are checked against the name without its extension, and a null value
        /// skips that check. Because of params, a call with no extensions passes an empty array
        /// rather than null, so no file passes the include filter and the result is empty.
        /// </summary>
        public IList<string> GetFullPathsOfFilesWithNameMask(string path, string prefix, string suffix, params string[] extensionsToInclude)
        {
            const bool searchSubDirs = false;
            const string[] extensionsToExclude = null;

            var fullPathsInDir = GetFullPathsOfFilesInDir(path, searchSubDirs, extensionsToInclude, extensionsToExclude);

            var filteredFilePaths = fullPathsInDir.Where(filePath => 
                    (prefix == null || GetFileNameWithoutExtension(filePath).StartsWith(prefix, StringComparison.InvariantCultureIgnoreCase))
                    &&
                    (suffix == null || GetFileNameWithoutExtension(filePath).EndsWith(suffix, StringComparison.InvariantCultureIgnoreCase))
                    ).ToList();

            return filteredFilePaths;
        }

        public string[] GetFullPathsOfDirectoriesInDir(string path)
        {
            return Directory.GetDirectories(path);
        }

        /// <summary>
        /// Gives an escaped relative URI with forward slashes: parent C:\a\ and file C:\a\b\c.txt
        /// give b/c.txt. Without the trailing backslash on the parent, its last segment counts as a
        /// file name and the result is a/b/c.txt.
        /// </summary>
        public string GetRelativeUriPathOfFileInSubDir(string parentPath, string subPath)
        {
            var uriOfParent = new Uri(parentPath);
            var uriOfFile = new Uri(subPath);

            var relativeUriToFile = uriOfParent.MakeRelativeUri(uriOfFile);
            return relativeUriToFile.OriginalString;
        }

        /// <summary>
        /// Without the check, File.Delete does not throw for a missing file, so the method still
        /// returns true.
        /// </summary>
        public bool DeleteFile(string path, bool checkIfExists = false)
        {

            if (checkIfExists && !FileExists(path))
            {
                return false;
            }
            File.Delete(path);
            return true;
        }

        public void ReplaceFile(string sourceFilePath, string destinationFilePath)
        {
            // Passing null as the backup means the destination's old content is not kept; the
            // destination must already exist.
            File.Replace(sourceFilePath, destinationFilePath, null);
        }

        public void MoveDirectory(string sourceDirName, string destDirName)
        {
            Directory.Move(sourceDirName, destDirName);
        }

        public void MoveFile(string sourceFilePath, string destFilePath)
        {
            File.Move(sourceFilePath, destFilePath);
        }

        public void DeleteDirectory(string path)
        {
            // Recursive, so all contents go with the directory.
            Directory.Delete(path, true);
        }

        public string GetSpecialFolder(Environment.SpecialFolder specialFolder)
        {
            return Environment.GetFolderPath(specialFolder);
        }

        public void EnsurePathToFileExists(string path)
        {
            var dirName = Path.GetDirectoryName(path);
            EnsureDirectoryExists(dirName);
        }

        /// <summary>
        /// Can create entire directory path down to subdirectory. Note that this will never throw on existing paths.
        /// </summary>
        /// <param name="path"></param>
        /// <returns>path</returns>
        public string EnsureDirectoryExists(string path)
        {
            if (!DirectoryExists(path))
            {
                CreateDirectory(path);
            }
            return path;
        }

        public bool DirectoryExists(string path)
        {
            return Directory.Exists(path);
        }

        public bool DirectoryIsHidden(string path)
        {
            if (!Directory.Exists(path))
            {
                return false;
            }
            var info = new DirectoryInfo(path);
            return ((info.Attributes & FileAttributes.Hidden) == FileAttributes.Hidden);
        }

        public void HideFile(string filePath)
        {

            var setHidden = true;
            // Clears ReadOnly and Temporary as a side effect, because SetFileFlags applies all
            // three flags.
            SetFileFlags(filePath, isReadOnly: false, isTemporary: false, isHidden: setHidden);
        }

        /// <summary>
        /// Each flag is either set or cleared, and every other attribute bit is left as it was.
        /// </summary>
        public void SetFileFlags(string filePath, bool isReadOnly = false, bool isTemporary = false, bool isHidden = false)
        {
            var fileAttributes = File.GetAttributes(filePath);
            
            fileAttributes = isReadOnly ? (fileAttributes | FileAttributes.ReadOnly) : (fileAttributes & ~FileAttributes.ReadOnly);
            fileAttributes = isTemporary ? (fileAttributes | FileAttributes.Temporary) : (fileAttributes & ~FileAttributes.Temporary);
            fileAttributes = isHidden ? (fileAttributes | FileAttributes.Hidden) : (fileAttributes & ~FileAttributes.Hidden);

            File.SetAttributes(filePath, fileAttributes);
        }

        public bool IsFile(string path)
        {
            return FileExists(path);
        }

        public bool FileExists(string path)
        {
            return File.Exists(path);
        }

        /// <summary>
        /// The length in bytes, returned as a double.
        /// </summary>
        public double GetFileSize(string filePath)
        {
            var fileInfo = new FileInfo(filePath);
            return fileInfo.Length;
        }

        public void CreateDirectory(string path)
        {
            Directory.CreateDirectory(path);
        }

        /// <summary>
        /// Makes up to five attempts and sleeps 20 ms after each failure. It returns an empty
        /// string when the path is null, the file is missing, or every attempt throws.
        /// </summary>
        public string GetFileContentAsStringTryMultipleTimes(string filePath)
        {
            //The PO page will try to upload the file before the background worker process has completed writing to the file
            //We handle it here by trying 5 times with a 20ms wait period if the access to the file was denied.
            var fileContentAsString = string.Empty;
            if (filePath != null && File.Exists(filePath))
            {
                for (var i = 0; i < 5; i++)
                {
                    try
                    {
                        fileContentAsString = File.ReadAllText(filePath);
                        break;
                    }
                    catch
                    {
                        //Wait for subprocess to writeout file
                        Thread.Sleep(20);
                    }
                }
            }
            return fileContentAsString;
        }

        public string GetPathRelativeToApp(string path)
        {
            return Path.Combine(AppBaseDirectory, path);
        }

        public string GetFileContentsAsString(string path)
        {
            using (var streamReader = new StreamReader(path))
            {
                return streamReader.ReadToEnd();
            }
        }

        /// <summary>
        /// Joins the path to the root of the app folder; an app in D:\Tools\App with path x\y gives
        /// D:\x\y.
        /// </summary>
        public string GetFullPathOnSameDriveAsApp(string path)
        {
            return Path.Combine(GetPathRoot(AppBaseDirectory), path);
        }

        public string GetFileNameWithoutExtension(string filePath)
        {
            return Path.GetFileNameWithoutExtension(filePath);
        }

        public string GetExtension(string fileName)
        {
            // Includes the dot and is lowercased, so a.TXT gives .txt; a name with no extension
            // gives an empty string.
            return Path.GetExtension(fileName).ToLower();
        }

        public string[] GetPathParts(string path)
        {
            // Splits only on the platform separator, so forward slashes stay inside parts, and a
            // leading separator gives an empty first part.
            var parts = path.Split(new[] { Path.DirectorySeparatorChar });
            return parts;
        }

        public void SetCurrentDirectoryToAppBase()
        {
            Directory.SetCurrentDirectory(AppBaseDirectory);
        }

        /// <summary>
        /// Computed on each access from the assembly's CodeBase URI, turned into a local path, and
        /// then reduced to its parent folder.
        /// </summary>
        public string AppBaseDirectory
        {
            get
            {
                // This method could be cached (now that I know we never call SetCurrentDirectory).

                //Get the assembly path
                var assemblyPath = MethodBase.GetCurrentMethod().DeclaringType.Assembly.CodeBase;

                //Convert the URI
                var localPath = new Uri(assemblyPath).LocalPath;

                var parentPath = GetParentFullPath(localPath);

                return parentPath;
            }
        }


        public void CopyFile(string sourceFilePath, string destFilePath, bool shouldOverwrite = false)
        {
            File.Copy(sourceFilePath, destFilePath, shouldOverwrite);
        }

        public string GetTempFolderPath()
        {
            // It's an unspoken law of .net dev to drop the underscore before TempPath. But fxcop rules
            //are not the laws of morality.
            return Path.GetTempPath();
        }

        /// <summary>
        /// GetTempFilePath creates an empty file, which is deleted so that a directory with the
        /// same name, extension included, can be created in the temp folder.
        /// </summary>
        public string GetTempSubFolderPath()
        {
            var uniqueTempFilePath = GetTempFilePath();

            // Deleting the file (necessary so that we don't get an error when we create the dir below)
            // is a little weird.
            const bool checkIfExists = false;
            DeleteFile(uniqueTempFilePath, checkIfExists);

            var dirName = GetDirOrFileName(uniqueTempFilePath);
            var tempSubDirPath = CombinePath(GetTempFolderPath(), dirName);

            EnsureDirectoryExists(tempSubDirPath);
            return tempSubDirPath;
        }

        /// <summary>
        /// Both branches create an empty, uniquely named file and return its path. When an
        /// extension is given, that file is deleted and the extension appended, so X.tmp plus .html
        /// returns X.tmp.html, which does not exist yet.
        /// </summary>
        public string GetTempFilePath(string folderPath = null, string fileExtension = null)
        {
            string uniquePath;
            if (folderPath == null)
            {
                // does this create an empty file for us (we want this) or does it just make
                // up a file name? as of now (v4.0?) it appears that it it creates the file for us.
                uniquePath = Path.GetTempFileName();
            }
            else
            {
                var sb = new StringBuilder(MAX_PATH);
                // A zero uUnique makes the call pick a unique name and create the file; the prefix
                // is null.
                UInt32 result = GetTempFileName(folderPath, null, 0, sb);
                if (result == 0)
                {
                    throw new ApplicationException(string.Format("Unable to get temp file name in path [{0}]. Win32 Error: {1}", folderPath, Marshal.GetLastWin32Error()));
                }
                uniquePath = sb.ToString();
            }

            if (fileExtension != null)
            {
                // we can't have an existing filename with an extension, so delete it
                const bool checkIfExists = false;
                DeleteFile(uniquePath, checkIfExists);

                uniquePath = uniquePath + fileExtension;
            }

            return uniquePath;
        }

        /// <summary>
        /// The temp file is placed in the same folder as filePath and gets its extension,
        /// lowercased.
        /// </summary>
        public string GetTempFilePathSimilarTo(string filePath)
        {
            var sameFolderAsFilePath = GetParentFullPath(filePath);
            var extension = GetExtension(filePath);

            return GetTempFilePath(sameFolderAsFilePath, extension);
        }

        public DateTime GetFileModifiedDate(string filePath)
        {
            var fileModifiedDate = File.GetLastWriteTime(filePath);
            return fileModifiedDate;
        }

        public string GetFileModifiedUtcDateString(string filePath)
        {
            var dateTime = File.GetLastWriteTimeUtc(filePath);
            // InvariantCulture fixes the pattern to MM/dd/yyyy HH:mm:ss whatever the machine's
            // culture.
            var fileModifiedUtcDateAsString = dateTime.ToString(CultureInfo.InvariantCulture);
            return fileModifiedUtcDateAsString;
        }

        public string CombinePath(string path1, string path2, bool ensureExists = false)
        {
            var combinedPath = CombinePath(ensureExists,path1, path2);
            return combinedPath;
        }

        /// <summary>
        /// Combines multiple paths together into a single path.
        /// </summary>
        /// <param name="ensureExists"></param>
        /// <param name="paths"></param>
        /// <returns></returns>
        public string CombinePath(bool ensureExists, params string[] paths)
        {
            // Fewer than two parts throws. Path.Combine drops everything before a later part that
            // is rooted. With ensureExists the combined path is treated as a directory and
            // created.
            if (paths == null || paths.Length < 2)
            {
                throw new ArgumentException("Must have at least 2 paths to combine");
            }

            var combinedPath = paths[0];
            for (var i =1; i < paths.Length; i++)
            {
                combinedPath = Path.Combine(combinedPath, paths[i]);
            }

            if (ensureExists)
            {
                EnsureDirectoryExists(combinedPath);
            }

            return combinedPath;
        }

        /// <summary>
        /// Both paths are made absolute against the current directory and then compared ordinally,
        /// so C:\A and c:\a count as different.
        /// </summary>
        public bool ArePathsEqual(string path1, string path2)
        {
            var path1Full = Path.GetFullPath(path1);
            var path2Full = Path.GetFullPath(path2);

            // possible enhancement would be to check windows for case insensitive file systems?
            var pathsAreEqual = string.Equals(path1Full, path2Full);
            return pathsAreEqual;
        }

        public byte[] ReadBytesFromFile(string path)
        {
            return File.ReadAllBytes(path);
        }

        public void WriteBytesToFile(byte[] bytes, string path)
        {
            File.WriteAllBytes(path, bytes);
        }

        /// <summary>
        /// The file created by GetTempFilePath is overwritten with the bytes, and the caller owns
        /// the returned path.
        /// </summary>
        public string WriteBytesToTempFile(byte[] bytes)
        {
            var tempHtmlFilePath = GetTempFilePath();
            WriteBytesToFile(bytes, tempHtmlFilePath);
            return tempHtmlFilePath;
        }

        public void WriteStringToFile(string fileContent, string path)
        {
            File.WriteAllText(path, fileContent);
        }

        /// <summary>
        /// Open specified file as a read stream. Note that because of an issue with safe file
        /// handles in CefSharp we can NOT open the file and then pass the stream to other code!!! 
        /// </summary>
        /// <param name="filePath"></param>
        /// <param name="lockFile"></param>
        /// <param name="retriesAllowed"></param>
        /// <returns></returns>
        public Stream OpenReadStream(string filePath, bool lockFile = false, int retriesAllowed = 0)
        {
            // Only IOException is retried. With retriesAllowed 2 there are three attempts with a
            // 50 ms pause after each of the first two failures; after the third failure the
            // counter is already 0, so the exception is rethrown.
            var retries = retriesAllowed;
            do
            {
                try
                {
                    if(lockFile)
                    {
                        return new FileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.Read);
                    }

                    return new FileStream(filePath, FileMode.Open, FileAccess.Read);
                }
                catch (IOException)
                {
                    if (retries-- > 0)
                    {
                        Thread.Sleep(50);
                    }
                    else
                    {
                        throw;
                    }
                }
            } while (retries >= 0);

            throw new ApplicationException(string.Format("Unable to read specified file [{0}] after {1} retries", filePath, retriesAllowed));
        }



        public IEnumerable<string> OpenReadStreamLines(string filePath)
        {
            var fileLines = File.ReadAllLines(filePath);
            return fileLines;
        }

        public Stream OpenWriteFileStream(string filePath)
        {
            return new FileStream(filePath, FileMode.Create, FileAccess.Write);
        }

        public string GetUnquotedFilePath(string filePath)
        {
            if (filePath == null)
            {
                return null;
            }
            // Strips one pair of surrounding double quotes; a path quoted on one side only is
            // returned unchanged.
            if (filePath.StartsWith("\"") && filePath.EndsWith("\""))
            {
                return filePath.Substring(1,filePath.Length - 2);
            }
            return filePath;
        }

        /// <summary>
        /// Tries path.bak first, then path.bak01, path.bak02 and so on until a name is free; the
        /// {2:00} format pads to two digits, so after 99 the suffix grows to three.
        /// </summary>
        public string GetBackupFilePath(string filePath)
        {
            var bakPath = filePath + ".bak";

            // We don't want to overwrite older file backups, so handle the collisions by adding and incrementing a numberic suffix
            var i = 1;
            while (FileExists(bakPath))
            {
                bakPath = string.Format("{0}{1}{2:00}", filePath, ".bak", i++);
            }

            return bakPath;
        }
    }
}

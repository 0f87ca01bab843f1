/*
 * Declares the file-system operations that callers reach through one interface rather than a
 * concrete class: inspecting and combining paths, listing files and directories, copying, moving
 * and deleting, setting attribute flags, building temp and backup paths, and reading or writing
 * bytes, strings and streams. Code that depends only on this interface can be handed any
 * implementation of it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms; // Application

using ServiceToolLibrary.Utils;

namespace ServiceToolLibrary.Utils
{
	public interface IFileUtility
    {
        string GetFullPath(string path);
        string GetParentName(string path);
        string GetParentFullPath(string path);
        bool ParentPathExists(string filePath);
        string GetPathRoot(string path);
        string GetDirOrFileName(string path);

        /// <summary>
        /// Arguments left out of a call made through this interface take the defaults declared
        /// here, compiled into the caller; an implementing class's own defaults apply only to calls
        /// made through the class type.
        /// </summary>
        IList<string> GetFullPathsOfFilesInDir(string path, bool searchSubDirs = false, string[] extensionsToInclude = null, string[] extensionsToExclude = null);

        /// <summary>
        /// Extensions after prefix and suffix are passed inline, as in (dir, "a", "b", ".txt",
        /// ".log"); passing none gives an empty array, not null.
        /// </summary>
        IList<string> GetFullPathsOfFilesWithNameMask(string path, string prefix, string suffix, params string[] extensionsToInclude);

        string[] GetFullPathsOfDirectoriesInDir(string path);
        string GetRelativeUriPathOfFileInSubDir(string parentPath, string subPath);

        bool DeleteFile(string path, bool checkIfExists = false);
        void ReplaceFile(string sourceFilePath, string destinationFilePath);
        void MoveDirectory(string sourceDirName, string destDirName);
        void MoveFile(string sourceFilePath, string destFilePath);
        void DeleteDirectory(string path);

        string GetSpecialFolder(Environment.SpecialFolder specialFolder);

        void EnsurePathToFileExists(string path);
        string EnsureDirectoryExists(string path);
        bool DirectoryExists(string path);
        bool DirectoryIsHidden(string path);
        void HideFile(string filePath);
        /// <summary>
        /// Three positional bools are easy to swap, so named arguments such as isHidden: true keep
        /// calls clear; any flag left out is passed as false.
        /// </summary>
        void SetFileFlags(string filePath, bool isReadOnly = false, bool isTemporary = false, bool isHidden = false);
        bool IsFile(string path);
        bool FileExists(string path);
        double GetFileSize(string filePath);

        void CreateDirectory(string path);

        string GetFileContentAsStringTryMultipleTimes(string filePath);

        string GetPathRelativeToApp(string path);
        string GetFileContentsAsString(string path);
        string GetFullPathOnSameDriveAsApp(string path);
        string GetFileNameWithoutExtension(string filePath);
        string GetExtension(string fileName);

        string[] GetPathParts(string path);

        /// <summary>
        /// Only a getter is exposed, so code that uses the interface cannot change this value.
        /// </summary>
        string AppBaseDirectory { get; }
        void SetCurrentDirectoryToAppBase();

        void CopyFile(string sourceFilePath, string destFilePath, bool shouldOverwrite = false);
        string GetTempFolderPath();
        string GetTempSubFolderPath();
        string GetTempFilePath(string folderPath = null, string fileExtension = null);
        string GetTempFilePathSimilarTo(string filePath);
        DateTime GetFileModifiedDate(string filePath);
        string GetFileModifiedUtcDateString(string filePath);
        /// <summary>
        /// A call with two strings resolves to this overload; in the next overload ensureExists
        /// comes first because a params array must be the last parameter.
        /// </summary>
        string CombinePath(string path1, string path2, bool ensureExists = false);
        string CombinePath(bool ensureExists, params string[] paths);
        bool ArePathsEqual(string path1, string path2);

        byte[] ReadBytesFromFile(string path);
        void WriteBytesToFile(byte[] bytes, string path);
        string WriteBytesToTempFile(byte[] bytes);

        void WriteStringToFile(string fileContent, string path);

        /// <summary>
        /// The returned Stream is disposable and is left to the caller to close.
        /// </summary>
        Stream OpenReadStream(string filePath, bool lockFile = false, int retriesAllowed = 0);
        IEnumerable<string> OpenReadStreamLines(string filePath);
        Stream OpenWriteFileStream(string filePath);

        string GetUnquotedFilePath(string filePath);
        string GetBackupFilePath(string filePath);
    }
}

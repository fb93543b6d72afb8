// Stands in for EasyStorage's PCSaveDevice (the library is not served): files live under
// RootDirectory/container/file on the local file system.
using System;
using System.IO;

namespace EasyStorage
{
    public class PCSaveDevice : ISaveDevice
    {
        public string RootDirectory { get; set; }

        public PCSaveDevice(string gameName)
        {
            RootDirectory = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), gameName);
        }

        private string getContainerPath(string containerName)
        {
            return Path.Combine(RootDirectory, containerName);
        }

        private string getFilePath(string containerName, string fileName)
        {
            return Path.Combine(getContainerPath(containerName), fileName);
        }

        public bool Save(string containerName, string fileName, FileAction saveAction)
        {
            string path = getFilePath(containerName, fileName);
            try
            {
                Directory.CreateDirectory(Path.GetDirectoryName(path));
                using (FileStream stream = new FileStream(path, FileMode.Create, FileAccess.Write))
                {
                    saveAction(stream);
                }
                return true;
            }
            catch (IOException)
            {
                return false;
            }
            catch (UnauthorizedAccessException)
            {
                return false;
            }
        }

        public bool Load(string containerName, string fileName, FileAction loadAction)
        {
            string path = getFilePath(containerName, fileName);
            if (!File.Exists(path))
            {
                return false;
            }
            try
            {
                using (FileStream stream = new FileStream(path, FileMode.Open, FileAccess.Read))
                {
                    loadAction(stream);
                }
                return true;
            }
            catch (IOException)
            {
                return false;
            }
            catch (UnauthorizedAccessException)
            {
                return false;
            }
        }

        public bool FileExists(string containerName, string fileName)
        {
            return File.Exists(getFilePath(containerName, fileName));
        }

        public DateTime FileTimestamp(string containerName, string fileName)
        {
            string path = getFilePath(containerName, fileName);
            if (!File.Exists(path))
            {
                return DateTime.MinValue;
            }
            return File.GetLastWriteTimeUtc(path);
        }

        public string[] GetFiles(string containerName, string directory, string pattern)
        {
            string containerPath = getContainerPath(containerName);
            string searchPath = directory == null ? containerPath : Path.Combine(containerPath, directory);
            if (!Directory.Exists(searchPath))
            {
                return new string[0];
            }
            string[] files = Directory.GetFiles(searchPath, pattern);
            for (int i = 0; i < files.Length; i++)
            {
                files[i] = Path.GetRelativePath(containerPath, files[i]);
            }
            return files;
        }
    }
}

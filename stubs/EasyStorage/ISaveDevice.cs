// Stands in for EasyStorage's ISaveDevice interface (the library is not served).
using System;

namespace EasyStorage
{
    public interface ISaveDevice
    {
        bool Save(string containerName, string fileName, FileAction saveAction);
        bool Load(string containerName, string fileName, FileAction loadAction);
        bool FileExists(string containerName, string fileName);
        DateTime FileTimestamp(string containerName, string fileName);
        string[] GetFiles(string containerName, string directory, string pattern);
    }
}

// Stands in for EasyStorage's FileAction delegate (the library is not served).
using System.IO;

namespace EasyStorage
{
    public delegate void FileAction(Stream stream);
}

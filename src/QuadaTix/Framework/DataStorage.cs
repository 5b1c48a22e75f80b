/*
 * Checks whether a file exists on disk, through one shared instance.
 */
using System.IO;

namespace QuadaTix.Framework
{
    public class DataStorage : Singleton<DataStorage>
    {
        public bool FileExists(string path)
        {
            return File.Exists(path);
        }
    }
}

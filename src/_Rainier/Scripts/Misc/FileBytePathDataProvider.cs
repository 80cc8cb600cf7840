/*
 * Serves bytes from the local file system. GetData reads rootPath itself as one file, while
 * GetDataAsync treats rootPath as a folder and reads relativePath under it.
 */
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using LANNOLIX.AssetBundleSystem;

namespace _Rainier.Scripts.Misc
{
    public class FileBytePathDataProvider : IDataProvider<byte[]>
    {
        private readonly string rootPath;
        
        public FileBytePathDataProvider(string rootPath)
        {
            this.rootPath = rootPath;
        }

        public Task<byte[]> GetData(CancellationToken ctx)
        {
            // Both methods read synchronously and return an already completed task.
            return Task.FromResult(File.ReadAllBytes(rootPath));
        }

        public Task<byte[]> GetDataAsync(string relativePath, CancellationToken cancellationToken)
        {
            return Task.FromResult(File.ReadAllBytes(Path.Combine(rootPath, relativePath)));
        }
    }
}

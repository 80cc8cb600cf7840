/*
 * Serves text from the local file system. GetData reads rootPath as one file, while GetDataAsync
 * reads relativePath combined under rootPath. Both read synchronously and return a completed task.
 */
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using LANNOLIX.AssetBundleSystem;

namespace _Rainier.Scripts.Network
{
    public class FileTextDataProvider : IDataProvider<string>
    {
        private readonly string rootPath;
        
        public FileTextDataProvider(string rootPath)
        {
            this.rootPath = rootPath;
        }

        public Task<string> GetData(CancellationToken ctx)
        {
            return Task.FromResult(File.ReadAllText(rootPath));
        }

        public Task<string> GetDataAsync(string relativePath, CancellationToken cancellationToken)
        {
            return Task.FromResult(File.ReadAllText(Path.Combine(rootPath, relativePath)));
        }
    }
}

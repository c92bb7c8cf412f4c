/*
 * Blob storage contract keyed by container name and file name. Uploads accept either an open
 * stream or a local file path, and each write reports its result as a bool.
 */
using System.IO;
using System.Threading.Tasks;

namespace ralnelia.Services.AzureStorage
{
    public interface IBlobService
    {        
        Task<bool> DeleteItemAsync(string blobContainerName, string filename);
        Task<bool> UploadItemAsync(string blobContainerName, Stream source, string fileName);
        Task<bool> UploadItemAsync(string blobContainerName, string filePath, string fileName);
        Task<string> GetItemUrlAsync(string blobContainerName, string filename);
    }

}

/*
 * Stores, deletes and gives addresses for media files in Azure Blob storage. Each call builds a
 * new client from GlobalSetting's connection string, so a changed setting takes effect on the next
 * call. Uploads and deletes first make sure the container exists, with public read access at blob
 * level.
 */
using System.IO;
using System.Threading.Tasks;
using Azure.Storage.Blobs;
using Azure.Storage.Blobs.Models;

namespace ralnelia.Services.AzureStorage
{
    /// <summary>
    /// Keeps media in Azure Blob storage, in containers whose blobs anyone can read by URL.
    /// </summary>
    public class BlobService : IBlobService
    {
        private static BlobContainerClient Container(string blobContainerName)
        {
            return new BlobServiceClient(GlobalSetting.Instance.BlobConnectionString).GetBlobContainerClient(blobContainerName);
        }

        /// <summary>
        /// The container, created with public read access for blobs when it does not exist.
        /// </summary>
        private static async Task<BlobContainerClient> CreatedContainerAsync(string blobContainerName)
        {
            var container = Container(blobContainerName);
            await container.CreateIfNotExistsAsync(PublicAccessType.Blob);
            return container;
        }

        public async Task<bool> DeleteItemAsync(string blobContainerName, string filename)
        {
            var container = await CreatedContainerAsync(blobContainerName);
            // Deleting gives false when no blob had that name; the container was created just
            // above if it was missing, so a missing container does not make this fail.
            var deleted = await container.DeleteBlobIfExistsAsync(filename);
            return deleted.Value;
        }

        public async Task<bool> UploadItemAsync(string blobContainerName, Stream source, string fileName)
        {
            var container = await CreatedContainerAsync(blobContainerName);
            // overwrite: true replaces a blob of the same name instead of failing; both upload
            // overloads return true, and failures surface as exceptions.
            await container.GetBlobClient(fileName).UploadAsync(source, overwrite: true);
            return true;
        }

        public async Task<bool> UploadItemAsync(string blobContainerName, string filePath, string fileName)
        {
            var container = await CreatedContainerAsync(blobContainerName);
            await container.GetBlobClient(fileName).UploadAsync(filePath, overwrite: true);
            return true;
        }

        public Task<string> GetItemUrlAsync(string blobContainerName, string filename)
        {
            // The URL is built locally from the endpoint, container and file name; no request is
            // sent, and the blob need not exist.
            return Task.FromResult(Container(blobContainerName).GetBlobClient(filename).Uri.AbsoluteUri);
        }
    }
}

using System.IO;
using System.Threading.Tasks;

namespace Lorvevia.Core.Utilities.S3
{
    /// <summary>
    /// Interface for S3/R2 compatible object storage operations.
    /// </summary>
    public interface IS3Service
    {
        /// <summary>
        /// Uploads a file to the storage bucket.
        /// </summary>
        /// <param name="key">Object key (path) within the bucket</param>
        /// <param name="fileStream">File content stream</param>
        /// <param name="contentType">MIME content type</param>
        /// <returns>Task</returns>
        Task UploadFileAsync(string key, Stream fileStream, string contentType);

        /// <summary>
        /// Downloads a file from the storage bucket.
        /// </summary>
        /// <param name="key">Object key (path) within the bucket</param>
        /// <returns>File content stream</returns>
        Task<Stream> DownloadFileAsync(string key);

        /// <summary>
        /// Deletes a file from the storage bucket.
        /// </summary>
        /// <param name="key">Object key (path) within the bucket</param>
        /// <returns>Task</returns>
        Task DeleteFileAsync(string key);

        /// <summary>
        /// Lists all files in the storage bucket.
        /// </summary>
        /// <returns>List of object keys</returns>
        Task<List<string>> ListFilesAsync();

        /// <summary>
        /// Generates a pre-signed URL for downloading a file.
        /// </summary>
        /// <param name="key">Object key (path) within the bucket</param>
        /// <param name="expiry">URL expiration time</param>
        /// <returns>Pre-signed download URL</returns>
        Task<string> GeneratePresignedUrlAsync(string key, TimeSpan expiry);

        /// <summary>
        /// Generates a pre-signed URL for uploading a file.
        /// </summary>
        /// <param name="key">Object key (path) within the bucket</param>
        /// <param name="expiry">URL expiration time</param>
        /// <param name="contentType">MIME content type of the file to be uploaded</param>
        /// <returns>Pre-signed upload URL</returns>
        Task<string> GeneratePresignedUrlForUploadAsync(string key, TimeSpan expiry, string contentType = null);
    }
}

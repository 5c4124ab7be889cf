using Azure.Storage.Sas;
using RenraRa.AllaBex.Common.Model;
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace RenraRa.AllaBex.Common.FileStorage
{
    /// <summary>
    /// A null or empty containerName selects the default container, per the member docs below.
    /// </summary>
    public interface IFileStorageService
    {
        /// <summary>
        /// BlobUpload overloads. DeleteAsync also takes a string path, so a bare null argument is
        /// ambiguous between the two.
        /// </summary>
        Task<bool> RenameAsync(BlobUpload upload, string containerName = null);


        Task<bool> DeleteAsync(BlobUpload upload, string containerName = null);

        /// <summary>
        /// Upload a file
        /// </summary>
        /// <param name="stream">Souce stream</param>
        /// <param name="path">File path</param>
        /// <param name="contentType">File mime type</param>
        /// <param name="containerName">Container Name, use default if is null or empty</param>
        /// <returns></returns>
        Task UploadAsync(Stream stream, string path, string contentType = "application/octet-stream", string containerName = null);


        /// <summary>
        /// Returns a bool outcome, unlike the path-based UploadAsync and DeleteAsync, which return
        /// only Task.
        /// </summary>
        Task<bool> SetMetadataAsync(string path, IDictionary<string, string> metadata, string containerName = null);

        /// <summary>
        /// Return the file 64 bit string of the blob
        /// </summary>
        /// <param name="containerName">Container Name, use default if is null or empty</param>
        /// <param name="subFolder">contain the subfolder</param>
        /// <param name="fileName">fileName</param>
        /// <returns></returns>
        Task<string> GetBlobBase64StringAsync(string subFolder = null, string fileName = null, string containerName = null);

        /// <summary>
        /// Get a file
        /// </summary>
        /// <param name="path">File Path</param>
        /// <param name="containerName">Container Name, use default if is null or empty</param>
        /// <returns></returns>
        Task<Stream> GetAsync(string path, string containerName = null);

        /// <summary>
        /// Get file information
        /// </summary>
        /// <param name="path">File Path</param>
        /// <param name="containerName">Container Name, use default if is null or empty</param>
        /// <returns></returns>
        Task<FileInfo> GetInfoAsync(string path, string containerName = null);

        /// <summary>
        /// Delete a file
        /// </summary>
        /// <param name="path">File Path</param>
        /// <param name="containerName">Container Name, use default if is null or empty</param>
        /// <returns></returns>
        Task DeleteAsync(string path, string containerName = null);

        /// <summary>
        /// Get all files by prefix
        /// </summary>
        /// <param name="prefix">Prefix</param>
        /// <param name="recursive">if true return all files inside the virtual folder (i.e include files in sub-folders)</param>
        /// <param name="containerName">Container Name, use default if is null or empty</param>
        /// <returns></returns>
        Task<IEnumerable<string>> ListFilesAsync(string prefix, bool recursive = false, string containerName = null);

        /// <summary>
        /// Get all "virtual" folders by prefix
        /// </summary>
        /// <param name="prefix">Prefix</param>
        /// <param name="containerName">Container Name, use default if is null or empty</param>
        /// <returns></returns>
        Task<IEnumerable<string>> ListFoldersAsync(string prefix, string containerName = null);

        /// <summary>
        /// Get the folders and files of a folder
        /// </summary>
        /// <param name="folder">Folder</param>
        /// <param name="mainContainer">Container Name</param>
        /// <returns></returns>
        Task<StorageExplorer> GetStorageExplorerAsync(string folder, string mainContainer, CancellationToken cancellationToken = default);

        /// <summary>
        /// Get <see cref="StorageFileType"/> based on mime content type.
        /// </summary>
        /// <param name="contentType">Content type</param>
        /// <returns></returns>
        StorageFileType GetFileType(string contentType);

        /// <summary>
        /// Get all "containers"
        /// </summary>
        /// <returns></returns>
        Task<IEnumerable<string>> ListContainersAsync();


        /// <summary>
        /// BlobSasPermissions is a flags enum, so combine values with | to grant more than Read. A
        /// null lifespan leaves the duration to the implementation.
        /// </summary>
        Task<string> GetSasUriAsync(string blobName, string containerName = null, TimeSpan? lifespan = default, BlobSasPermissions permission = BlobSasPermissions.Read);

        /// <summary>
        /// Both containers must be given explicitly; unlike the other members, this one has no
        /// default container.
        /// </summary>
        Task<bool> MoveAsync(string path, string sourceContainerName, string destinationContainerName, IDictionary<string, string> metadata);
    }

}

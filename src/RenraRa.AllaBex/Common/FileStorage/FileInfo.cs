using System;
using System.Collections.Generic;

namespace RenraRa.AllaBex.Common.FileStorage
{
    /// <summary>
    /// Describes one stored file. Modified, Created, Length, Exists and Metadata can only be set
    /// inside this assembly, so outside callers read them as the storage code filled them. Metadata
    /// stays null until that code assigns it.
    /// </summary>
    public class FileInfo
    {
        private const string DefaultContentType = "application/octet-stream";

        public FileInfo()
        {
            // Starts every instance with the generic binary content type, so ContentType is never
            // null unless a caller sets it to null.
            ContentType = DefaultContentType;
        }

        /// <summary>
        /// Gets the date and time that the file was last modified.
        /// </summary>
        /// <value>A new <c>System.DateTimeOffset</c> that contains the date and time
        /// that the file was last modified. The value is null if the file does not exist.</value>
        public DateTimeOffset? Modified { get; internal set; }

        /// <summary>
        /// Gets the creation date and time of the file.
        /// </summary>
        /// <value>A new <c>System.DateTimeOffset</c> that contains the date and time
        /// that the file was created. The value is null if the file does not exist.</value>
        public DateTimeOffset? Created { get; internal set; }

        /// <summary>
        /// Gets or sets the content type for this instance.
        /// </summary>
        /// <value>The MIME content type of the content at the associated URI.</value>
        public string ContentType { get; set; }

        /// <summary>
        /// Gets the Content-MD5 of the file.
        /// </summary>
        public string MD5 { get; set; }

        /// <summary>
        /// Gets the length of the content retrieved from the resource requested.
        /// </summary>
        /// <value>The length of the content retrieved from the resource requested, in bytes.</value>
        public long Length { get; internal set; }

        /// <summary>
        /// Gets a value indicating whether the file exists in the BlobServices service.
        /// </summary>
        /// <value><b>true</b> if the file exists; otherwise, <b>false</b>.</value>
        public bool Exists { get; internal set; }

        /// <summary>
        /// Gets the URI of the resource.
        /// </summary>
        /// <value>The URI of the resource.</value>
        public Uri Uri { get; set; }

        /// <summary>
        /// Gets the cloud file's user-defined metadata.
        /// </summary>
        /// <value>The user-defined metadata.</value>
        public IDictionary<string, string> Metadata { get; internal set; }

    }
}

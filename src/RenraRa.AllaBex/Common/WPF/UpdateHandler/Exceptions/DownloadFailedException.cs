/*
 * Exception the download window throws for a truncated download or an MD5 mismatch.
 */
using System;

namespace RenraRa.AllaBex.Common.WPF.UpdateHandler.Exceptions
{
    public class DownloadFailedException : Exception
    {
        public DownloadFailedException(string message): base(message)
        {
            
        }
    }
}

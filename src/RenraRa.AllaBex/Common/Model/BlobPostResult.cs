/*
 * Holds the two result strings, Primary and Secondary, from posting a blob.
 */
namespace RenraRa.AllaBex.Common.Model
{
    public class BlobPostResult
    {
        public string Primary { get; set; }

        public string Secondary { get; set; }
    }
}

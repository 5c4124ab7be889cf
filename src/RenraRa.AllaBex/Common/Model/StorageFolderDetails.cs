/*
 * One folder entry in a storage listing; it holds only the folder name.
 */
namespace RenraRa.AllaBex.Common.Model
{
    public class StorageFolderDetails
    {
        public string Name { get; set; }
    }
}

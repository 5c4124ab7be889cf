/*
 * Carries image bytes together with a name, an object id and an object type.
 */
namespace RenraRa.AllaBex.Common.Model
{
    public class ImageUpload
    {
        public string ObjectId { get; set; }
        public string ObjectType { get; set; }
        public string Name { get; set; }
        public byte[] ImageData { get; set; }
    }
}

using SQLite;

namespace giftcardbal.Model
{
    /// <summary>
    /// A card photo as JPEG bytes with its 150x150 thumbnail. With encryption on, the plain blobs
    /// are stored empty and the *Encrypt blobs hold them.
    /// </summary>
    public class GiftCardImage
    {
        [PrimaryKey, AutoIncrement]
        public int GiftCardImageId { get; set; }
        public byte[] ImageBlob { get; set; }
        public byte[] ThumbnailBlob { get; set; }
        public byte[] ImageBlobEncrypt { get; set; }
        public byte[] ThumbnailBlobEncrypt { get; set; }
        public string ImagePath { get; set; }

        public object Clone()
        {
            return MemberwiseClone();
        }
    }
}

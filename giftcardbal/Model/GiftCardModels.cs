using System.Collections.Generic;

namespace giftcardbal.Model
{
    /// <summary>
    /// A card type with its query setting, as the server sends them; an absent part has id 0.
    /// </summary>
    public class GiftCardTypeSetting
    {
        public GiftCardType GiftCardType { get; set; }
        public GiftCardTypeQuery GiftCardTypeQuery { get; set; }
    }

    /// <summary>
    /// One SMS balance check of a card type; SmsType "MissCall" means a call instead of a message.
    /// </summary>
    public class GiftCardTypeSms
    {
        public string SmsLabel { get; set; }
        public string SmsTemplate { get; set; }
        public string SmsExample { get; set; }
        public string SmsNote { get; set; }
        public string SmsNumber { get; set; }
        public string SmsType { get; set; }
    }

    public class GiftCardFieldLabel
    {
        public string FieldKey { get; set; }
        public string FieldName { get; set; }
    }

    /// <summary>
    /// What the balance page reports through its local callback.
    /// </summary>
    public class GiftCardQueryBalance
    {
        public string Balance { get; set; }
        public string Expiry { get; set; }
    }

    /// <summary>
    /// One card of a backup file with its photos.
    /// </summary>
    public class GiftCardBackup
    {
        public GiftCardBackup()
        {
            GiftCardImage = new List<GiftCardImage>();
        }

        public GiftCard GiftCard { get; set; }
        public List<GiftCardImage> GiftCardImage { get; set; }
    }

    public class FieldItem
    {
        public FieldItem(string id, string fieldType, string value)
        {
            Id = id;
            FieldType = fieldType;
            Value = value;
        }

        public string Id { get; set; }
        public string Sequence { get; set; }
        public string FieldType { get; set; }
        public string Value { get; set; }
    }
}

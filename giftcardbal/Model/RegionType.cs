/*
 * A region row keyed by RegionTypeId. GiftCardType.fk_RegionTypeId refers to it and picks the
 * flag{id}.png image.
 */
using SQLite;

namespace giftcardbal.Model
{
    public class RegionType
    {
        [PrimaryKey]
        public int RegionTypeId { get; set; }
        public string RegionTypeName { get; set; }
        public string RegionTypeAbbr { get; set; }
        public bool IsActive { get; set; }
        public bool IsUnicode { get; set; }
    }
}

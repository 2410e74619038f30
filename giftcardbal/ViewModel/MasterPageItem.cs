/*
 * Plain data holder pairing a title and two icon source strings with a target Type.
 */
using System;
using lori.lib.mob.Control;

namespace giftcardbal.ViewModel
{
    [Preserve(AllMembers = true)]
    public class MasterPageItem
    {
        public string Title { get; set; }
        public string IconSource { get; set; }
        public string IconHighlight { get; set; }
        public Type TargetType { get; set; }
    }
}

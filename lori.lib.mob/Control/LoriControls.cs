using System;
using Xamarin.Forms;

namespace lori.lib.mob.Control
{
    public class LoriImageButton : ImageButton
    {
    }

    public class LoriLabel : Label
    {
    }

    public class LoriFrame : Frame
    {
    }

    public class LoriEditor : Editor
    {
    }

    /// <summary>
    /// A one-pixel separator line.
    /// </summary>
    public class LoriLine : BoxView
    {
        public LoriLine()
        {
            HeightRequest = 1;
            Color = Color.LightGray;
        }
    }

    /// <summary>
    /// The place of an AdMob banner; the ad itself is drawn by the platform's renderer.
    /// </summary>
    public class LoriAdMobView : View
    {
        public int AppearingCount { get; set; }
    }

    public class LoriAdMicrosoftView : View
    {
    }

    /// <summary>
    /// Tells the linker to keep a class.
    /// </summary>
    [AttributeUsage(AttributeTargets.All)]
    public sealed class PreserveAttribute : Attribute
    {
        public bool AllMembers;
        public bool Conditional;
    }
}

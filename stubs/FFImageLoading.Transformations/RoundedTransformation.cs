// Stand-in for FFImageLoading.Transformations: the rounded-corner transformation as XAML sets it.
using FFImageLoading.Work;

namespace FFImageLoading.Transformations
{
    /// <summary>
    /// Unlike FFImageLoading's, this never rounds an image.
    /// </summary>
    public class RoundedTransformation : ITransformation
    {
        public double Radius { get; set; } = 30;
        public double BorderSize { get; set; }
        public string BorderHexColor { get; set; }

        public string Key
        {
            get { return "RoundedTransformation,radius=" + Radius + ",borderSize=" + BorderSize + ",borderHexColor=" + BorderHexColor; }
        }
    }
}

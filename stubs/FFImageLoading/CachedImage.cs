// Stands in for FFImageLoading's CachedImage: an Image whose source the real one loads through
// its cache, decoded down to the view's size when DownsampleToViewSize is set. Here nothing is
// drawn, so the image keeps its Source and the setting as given.
using Xamarin.Forms;

namespace FFImageLoading.Forms
{
    public class CachedImage : Image
    {
        public bool DownsampleToViewSize { get; set; }
    }
}

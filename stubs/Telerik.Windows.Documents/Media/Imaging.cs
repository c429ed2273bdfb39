// Stand-in for Telerik UI for WPF (imaging), written from this program's callers:
// only the members 007 uses; not the vendor's code. Encoding goes through WPF's own encoders.
using System.IO;
using System.Windows.Media.Imaging;

namespace Telerik.Windows.Media.Imaging
{
    public class RadBitmap
    {
        public RadBitmap(BitmapSource source)
        {
            Source = source;
        }

        internal BitmapSource Source { get; }
    }
}

namespace Telerik.Windows.Media.Imaging.FormatProviders
{
    public class PngFormatProvider
    {
        public void Export(RadBitmap bitmap, Stream output)
        {
            var encoder = new PngBitmapEncoder();
            encoder.Frames.Add(BitmapFrame.Create(bitmap.Source));
            encoder.Save(output);
        }
    }

    public class JpegFormatProvider
    {
        public void Export(RadBitmap bitmap, Stream output)
        {
            var encoder = new JpegBitmapEncoder();
            encoder.Frames.Add(BitmapFrame.Create(bitmap.Source));
            encoder.Save(output);
        }
    }
}

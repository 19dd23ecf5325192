/*
 * Creates WriteableBitmaps in the Pbgra32 pixel format, either blank at 96 DPI or from an existing
 * BitmapSource, so callers get one uniform format.
 */
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace System.Windows.Media.Imaging
{
    public static class BitmapFactory
    {
        public static WriteableBitmap New(int pixelWidth, int pixelHeight)
        {
            return new WriteableBitmap(pixelWidth, pixelHeight,96, 96, PixelFormats.Pbgra32, null);
        }

        public static WriteableBitmap ConvertToPbgra32Format(BitmapSource source)
        {
            // A source already in Pbgra32 goes straight into a WriteableBitmap without a
            // FormatConvertedBitmap pass.
            if (source.Format == PixelFormats.Pbgra32)
                return new WriteableBitmap(source);

            var fcb = new FormatConvertedBitmap();
            fcb.BeginInit();
            fcb.Source = source;
            fcb.DestinationFormat = PixelFormats.Pbgra32;
            fcb.EndInit();
            return new WriteableBitmap(fcb);
        }
    }
}

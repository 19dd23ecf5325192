// Stand-in for WriteableBitmapEx (WriteableBitmapEx.Wpf.dll: System.Windows.Media.Imaging.BitmapContext),
// written from this program's callers: a context keeps a WriteableBitmap locked while it is drawn into.
namespace System.Windows.Media.Imaging
{
    /// <summary>
    /// Locks the bitmap for drawing into its back buffer (32 bits per pixel, as BitmapFactory.New
    /// makes it). Contexts nest, since WPF counts the locks; disposing one marks the whole bitmap
    /// dirty and releases its lock, so the image shows the drawing once the last one is gone.
    /// </summary>
    public struct BitmapContext : IDisposable
    {
        private readonly WriteableBitmap writeableBitmap;

        /// <summary>
        /// Size in pixels, start of the back buffer and bytes per row, read once while locked.
        /// </summary>
        internal readonly int Width;
        internal readonly int Height;
        internal readonly IntPtr BackBuffer;
        internal readonly int Stride;

        public BitmapContext(WriteableBitmap writeableBitmap)
        {
            this.writeableBitmap = writeableBitmap;
            writeableBitmap.Lock();
            Width = writeableBitmap.PixelWidth;
            Height = writeableBitmap.PixelHeight;
            BackBuffer = writeableBitmap.BackBuffer;
            Stride = writeableBitmap.BackBufferStride;
        }

        public void Dispose()
        {
            writeableBitmap.AddDirtyRect(new Int32Rect(0, 0, Width, Height));
            writeableBitmap.Unlock();
        }
    }
}

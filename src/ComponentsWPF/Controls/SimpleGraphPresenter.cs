/*
 * Draws a graph into a WriteableBitmap that a WPF control shows as its image source, using the
 * WriteableBitmapEx extension methods. ReSize must run first, because it creates the bitmap and
 * returns the ImageSource to display; every drawing call and the pixel-size queries use that
 * bitmap. Antialias and DrawColor are shared settings that each drawing call reads, and
 * SetParameter can change them between calls. BeginDrawing and EndDrawing hold one bitmap context
 * open around a batch of drawing, and the DrawingStarted flag stops a second context from being
 * taken while one is open.
 */
using System;
using System.Linq;
using Infrastructure.Interfaces;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Infrastructure;
using System.IO;

namespace ComponentsWPF.Controls
{
    /// <summary>
    /// This class may be a part of Controller in MVC pattern.
    /// It can separate logic of graph drawing from it's visual representation (View).
    /// WPF's graph (Control) should include SimpleGraphPresenter and redirect the redered bitmap to the my Image as its source.
    /// </summary>
    public class SimpleGraphPresenter : IGraphDrawing
    {
        private bool Antialias = false;
        private Color DrawColor;

        private GraphType GraphKind;
        private WriteableBitmap GraphBitmap;
        /// <summary>
        /// Passed unchanged to Helpers.GetPixelSize to turn the device-independent size given to
        /// ReSize into a pixel size.
        /// </summary>
        private Matrix DPI2Pix; //Dots Per Inch to Pixels per inch conversion
        private int GraphHeightPix, GraphWidthPix;
        private double GraphHeight, GraphWidth;
        private BitmapContext CurrentContext;
        /// <summary>
        /// Stays true from BeginDrawing until EndDrawing, so repeated BeginDrawing calls reuse the
        /// context already held.
        /// </summary>
        private bool DrawingStarted;

        /// <summary>
        /// Initializes a new instance of the SimpleGraphPresenter class.
        /// </summary>
        public SimpleGraphPresenter(GraphType gt, Matrix dpi2pix)
        {
            GraphKind = gt;
            DPI2Pix = dpi2pix;
            // Both graph kinds get the same settings. Any other GraphType leaves Antialias false
            // and DrawColor at the default Color, whose alpha is zero.
            switch (GraphKind)
            {
                case GraphType.gtAnalog:
                    Antialias = false;
                    DrawColor = System.Windows.Media.Colors.Black;
                    break;
                case GraphType.gtDigital:
                    Antialias = false;
                    DrawColor = System.Windows.Media.Colors.Black;
                    break;
            }
        }

        /// <summary>
        /// Returns pixel-size according to ActualHeight/Width and own dpi value
        /// </summary>
        private Size GetOwnPixelSize(Size dpi)
        {
            return Helpers.GetPixelSize(DPI2Pix,dpi);
        }

        /// <summary>
        /// Clears graph using specified color
        /// </summary>
        public void Clear(System.Windows.Media.Color clr)
        {
            GraphBitmap.Clear(clr);
        }
        
        /// <summary>
        /// Ensures drawing is possible 
        /// </summary>
        public void BeginDrawing()
        {
            if (!DrawingStarted)
            {
                CurrentContext = GraphBitmap.GetBitmapContext();
                DrawingStarted = true;
            }
        }

        public void EndDrawing()
        {
            // Expects a prior BeginDrawing: before the first BeginDrawing, CurrentContext is still
            // null.
            CurrentContext.Dispose();
            DrawingStarted = false;
        }

        /// <summary>
        /// Draws a point
        /// </summary>
        public void DrawPoint(int x, int y)
        {
            // Points outside the bitmap are dropped silently, so callers may pass unclipped
            // coordinates.
            if (y >= GraphBitmap.Height || x >= GraphBitmap.Width || x < 0 || y < 0) return;
            GraphBitmap.SetPixel( x, y, DrawColor);
        }

        public void DrawLine(int x1, int y1, int x2, int y2)
        {
            // The Antialias setting selects the anti-aliased or the plain line routine. Both draw
            // in DrawColor, and the horizontal and vertical helpers below go through this method
            // too.
            if (Antialias)
            {
                GraphBitmap.DrawLineAa(x1, y1, x2, y2, DrawColor);
            }
            else
            {
                GraphBitmap.DrawLine(x1, y1, x2, y2, DrawColor);
            }
        }
        public void DrawHorizontalLine(int x1, int x2, int y)
        {
            DrawLine(x1, y, x2, y);
        }
        public void DrawVerticalLine(int x, int y1, int y2)
        {
            DrawLine(x, y1, x, y2);
        }
        /// <summary>
        /// Points is a flat x,y list in the form the bitmap extension expects, so a two-segment
        /// line needs six values.
        /// </summary>
        public void DrawPolyline(int[] points)
        {
            GraphBitmap.DrawPolyline(points, DrawColor);
        }
        public void FillPolygon(int[] points)
        {
            GraphBitmap.FillPolygon(points, DrawColor);
        }

        public void WritePixels(System.Windows.Int32Rect sourceRect, System.Array pixels, int stride, int offset)
        {
            GraphBitmap.WritePixels(sourceRect, pixels, stride, offset);
        }

        /// <summary>
        /// If control resized then we should call this presenter method.
        /// Size should passed in Density Independent Pixels
        /// </summary>
        public ImageSource ReSize(System.Windows.Size dpi)
        {
            // Each call discards the old bitmap and its drawing and creates a new one, so the
            // caller must show the returned source. Math.Round uses banker's rounding here, so 2.5
            // becomes 2. A size of 199.6 by 0.4 pixels rounds to 200 by 0, and the clamps below
            // turn that into a 200 by 1 bitmap.
            GraphHeight = dpi.Height;
            GraphWidth = dpi.Width;
            Size pdim = GetOwnPixelSize(dpi);
            GraphHeightPix = (int)Math.Round(pdim.Height, 0);
            GraphWidthPix = (int)Math.Round(pdim.Width, 0);
            if (GraphHeightPix <= 0) GraphHeightPix = 1;
            if (GraphWidthPix <= 0) GraphWidthPix = 1;
            GraphBitmap = BitmapFactory.New(GraphWidthPix, GraphHeightPix);
            return GraphBitmap;
        }

        public void SetParameter(IGraphDrawingParameters igdp, object val)
        {
            // The value is unboxed to the type each setting needs, so a mismatched type throws
            // InvalidCastException. Pixel width and height are not handled, so setting them has no
            // effect.
            switch (igdp)
            {
                case IGraphDrawingParameters.igdpAntialias: Antialias = (bool)val; break;
                case IGraphDrawingParameters.igdpDrawColor: DrawColor = (Color)val; break;
            }
        }

        public object GetParameter(IGraphDrawingParameters igdp)
        {
            // An unknown id returns null. The pixel-size ids read the bitmap, so they need ReSize
            // to have run first.
            object res = null;
            switch (igdp)
            {
                case IGraphDrawingParameters.igdpAntialias: res = Antialias; break;
                case IGraphDrawingParameters.igdpDrawColor: res = DrawColor; break;
                case IGraphDrawingParameters.igdpPixelWidth: res = GraphBitmap.PixelWidth; break;
                case IGraphDrawingParameters.igdpPixelHeight: res = GraphBitmap.PixelHeight; break;
            }
            return res;
        }

        [Obsolete]
        public bool Save(Stream stream, string fmt)
        {
            // Only "JPG" in any letter case selects JPEG; every other format string, including
            // "JPEG", writes PNG, and the method returns true in both cases.
            if (fmt.ToUpper() == "JPG")
            {
                JpegBitmapEncoder encoder = new JpegBitmapEncoder();
                encoder.Frames.Add(BitmapFrame.Create(GraphBitmap));
                encoder.Save(stream);
            }
            else
            {
                PngBitmapEncoder encoder = new PngBitmapEncoder();
                encoder.Frames.Add(BitmapFrame.Create(GraphBitmap));
                encoder.Save(stream);
            }
            return true;
        }
    }
}

/*
 * Declares a drawing surface with integer-coordinate primitives, polygon fill, raw pixel writes,
 * clearing and BeginDrawing/EndDrawing calls. Settings are read and written by keys from
 * IGraphDrawingParameters.
 */
using System;
using System.Windows;
using System.Windows.Media;

namespace Infrastructure.Interfaces
{
    public interface IGraphDrawing
    {
        void Clear(Color clr);
        void BeginDrawing();
        void EndDrawing();
        void DrawPoint(int x, int y);
        void DrawLine(int x1, int y1, int x2, int y2);
        void DrawHorizontalLine(int x1, int x2, int y);
        void DrawVerticalLine(int x, int y1, int y2);
        void DrawPolyline(int[] points);
        void FillPolygon(int[] points);
        void WritePixels(Int32Rect sourceRect, Array pixels, int stride, int offset);
        ImageSource ReSize(Size dpi);
        /// <summary>
        /// Values travel as object, so caller and implementer must agree on each key's type, and a
        /// mismatch shows only at run time.
        /// </summary>
        void SetParameter(IGraphDrawingParameters igdp, object val);
        object GetParameter(IGraphDrawingParameters igdp);
        [Obsolete]
        bool Save(System.IO.Stream stream, string fmt);
    }

    /// <summary>
    /// Each member's number is set explicitly, so reordering members keeps the stored values.
    /// </summary>
    public enum IGraphDrawingParameters
    {
        igdpAntialias = 0,
        igdpDrawColor = 1,
        igdpPixelWidth = 2,
        igdpPixelHeight = 3,
    }
}

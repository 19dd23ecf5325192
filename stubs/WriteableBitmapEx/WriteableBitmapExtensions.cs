// Stand-in for WriteableBitmapEx (WriteableBitmapEx.Wpf.dll: the WriteableBitmap drawing extensions in
// System.Windows.Media.Imaging), written from this program's callers: Clear, SetPixel, DrawLine,
// DrawLineAa, DrawPolyline and FillPolygon on a 32-bit premultiplied (Pbgra32) bitmap.
using System.Collections.Generic;

namespace System.Windows.Media.Imaging
{
    /// <summary>
    /// Drawing into a WriteableBitmap. Each call takes a BitmapContext, so it also works inside one
    /// the caller holds open. Coordinates are pixels; what falls outside the bitmap is cut off.
    /// </summary>
    public static class WriteableBitmapExtensions
    {
        public static BitmapContext GetBitmapContext(this WriteableBitmap bmp)
        {
            return new BitmapContext(bmp);
        }

        /// <summary>
        /// Fills the whole bitmap with the color.
        /// </summary>
        public static void Clear(this WriteableBitmap bmp, Color color)
        {
            int c = ConvertColor(color);
            using (BitmapContext context = bmp.GetBitmapContext())
            {
                for (int y = 0; y < context.Height; y++)
                {
                    for (int x = 0; x < context.Width; x++)
                    {
                        Put(context, x, y, c);
                    }
                }
            }
        }

        public static void SetPixel(this WriteableBitmap bmp, int x, int y, Color color)
        {
            using (BitmapContext context = bmp.GetBitmapContext())
            {
                Put(context, x, y, ConvertColor(color));
            }
        }

        /// <summary>
        /// Draws a one-pixel line (Bresenham), both end points included.
        /// </summary>
        public static void DrawLine(this WriteableBitmap bmp, int x1, int y1, int x2, int y2, Color color)
        {
            using (BitmapContext context = bmp.GetBitmapContext())
            {
                DrawLine(context, x1, y1, x2, y2, ConvertColor(color));
            }
        }

        /// <summary>
        /// Draws an anti-aliased line (Wu): each step covers two pixels across the line, blended
        /// over the bitmap in proportion to how far the line passes from each.
        /// </summary>
        public static void DrawLineAa(this WriteableBitmap bmp, int x1, int y1, int x2, int y2, Color color)
        {
            int c = ConvertColor(color);
            using (BitmapContext context = bmp.GetBitmapContext())
            {
                if (!ClipLine(context.Width, context.Height, ref x1, ref y1, ref x2, ref y2)) return;
                bool steep = Math.Abs(y2 - y1) > Math.Abs(x2 - x1);
                if (steep)
                {
                    Swap(ref x1, ref y1);
                    Swap(ref x2, ref y2);
                }
                if (x1 > x2)
                {
                    Swap(ref x1, ref x2);
                    Swap(ref y1, ref y2);
                }
                double gradient = (x2 == x1) ? 0 : (double)(y2 - y1) / (x2 - x1);
                double y = y1;
                for (int x = x1; x <= x2; x++)
                {
                    int yi = (int)Math.Floor(y);
                    int cover = (int)Math.Round((y - yi) * 255);
                    if (steep)
                    {
                        Blend(context, yi, x, c, 255 - cover);
                        Blend(context, yi + 1, x, c, cover);
                    }
                    else
                    {
                        Blend(context, x, yi, c, 255 - cover);
                        Blend(context, x, yi + 1, c, cover);
                    }
                    y += gradient;
                }
            }
        }

        /// <summary>
        /// Draws lines through the points, given as x,y pairs: x1, y1, x2, y2, ...
        /// </summary>
        public static void DrawPolyline(this WriteableBitmap bmp, int[] points, Color color)
        {
            int c = ConvertColor(color);
            using (BitmapContext context = bmp.GetBitmapContext())
            {
                for (int i = 0; i + 3 < points.Length; i += 2)
                {
                    DrawLine(context, points[i], points[i + 1], points[i + 2], points[i + 3], c);
                }
            }
        }

        /// <summary>
        /// Fills the polygon whose corners are the x,y pairs (the last corner joins the first), row
        /// by row between pairs of edge crossings (even-odd rule).
        /// </summary>
        public static void FillPolygon(this WriteableBitmap bmp, int[] points, Color color)
        {
            int c = ConvertColor(color);
            int n = points.Length / 2;
            if (n < 3) return;
            using (BitmapContext context = bmp.GetBitmapContext())
            {
                int yMin = int.MaxValue, yMax = int.MinValue;
                for (int i = 0; i < n; i++)
                {
                    yMin = Math.Min(yMin, points[2 * i + 1]);
                    yMax = Math.Max(yMax, points[2 * i + 1]);
                }
                yMin = Math.Max(yMin, 0);
                yMax = Math.Min(yMax, context.Height - 1);
                List<int> crossings = new List<int>();
                for (int y = yMin; y <= yMax; y++)
                {
                    crossings.Clear();
                    for (int i = 0; i < n; i++)
                    {
                        int j = (i + 1) % n;
                        int xa = points[2 * i], ya = points[2 * i + 1];
                        int xb = points[2 * j], yb = points[2 * j + 1];
                        // An edge counts from its upper end up to, not including, its lower end, so
                        // a corner shared by two edges is crossed once.
                        if ((ya <= y && yb > y) || (yb <= y && ya > y))
                        {
                            crossings.Add(xa + (int)Math.Round((double)(y - ya) * (xb - xa) / (yb - ya)));
                        }
                    }
                    crossings.Sort();
                    for (int k = 0; k + 1 < crossings.Count; k += 2)
                    {
                        int from = Math.Max(crossings[k], 0);
                        int to = Math.Min(crossings[k + 1], context.Width - 1);
                        for (int x = from; x <= to; x++)
                        {
                            Put(context, x, y, c);
                        }
                    }
                }
            }
        }

        private static void DrawLine(BitmapContext context, int x1, int y1, int x2, int y2, int c)
        {
            if (!ClipLine(context.Width, context.Height, ref x1, ref y1, ref x2, ref y2)) return;
            int dx = Math.Abs(x2 - x1), sx = x1 < x2 ? 1 : -1;
            int dy = -Math.Abs(y2 - y1), sy = y1 < y2 ? 1 : -1;
            int err = dx + dy;
            while (true)
            {
                Put(context, x1, y1, c);
                if (x1 == x2 && y1 == y2) break;
                int e2 = 2 * err;
                if (e2 >= dy)
                {
                    err += dy;
                    x1 += sx;
                }
                if (e2 <= dx)
                {
                    err += dx;
                    y1 += sy;
                }
            }
        }

        /// <summary>
        /// Cuts the line to the bitmap (Liang-Barsky); false when no part of it lies inside.
        /// </summary>
        private static bool ClipLine(int width, int height, ref int x1, ref int y1, ref int x2, ref int y2)
        {
            double dx = (double)x2 - x1, dy = (double)y2 - y1;
            double[] p = { -dx, dx, -dy, dy };
            double[] q = { x1, width - 1.0 - x1, y1, height - 1.0 - y1 };
            double t0 = 0, t1 = 1;
            for (int i = 0; i < 4; i++)
            {
                if (p[i] == 0)
                {
                    if (q[i] < 0) return false;
                }
                else
                {
                    double t = q[i] / p[i];
                    if (p[i] < 0)
                    {
                        if (t > t1) return false;
                        if (t > t0) t0 = t;
                    }
                    else
                    {
                        if (t < t0) return false;
                        if (t < t1) t1 = t;
                    }
                }
            }
            double sx = x1, sy = y1;
            x1 = (int)Math.Round(sx + t0 * dx);
            y1 = (int)Math.Round(sy + t0 * dy);
            x2 = (int)Math.Round(sx + t1 * dx);
            y2 = (int)Math.Round(sy + t1 * dy);
            return true;
        }

        /// <summary>
        /// The Pbgra32 value of a color: each channel premultiplied by alpha.
        /// </summary>
        private static int ConvertColor(Color color)
        {
            int a = color.A;
            return (a << 24) | ((color.R * a / 255) << 16) | ((color.G * a / 255) << 8) | (color.B * a / 255);
        }

        private static unsafe void Put(BitmapContext context, int x, int y, int c)
        {
            if (x < 0 || y < 0 || x >= context.Width || y >= context.Height) return;
            int* row = (int*)((byte*)context.BackBuffer + (long)y * context.Stride);
            row[x] = c;
        }

        /// <summary>
        /// Puts the color over the pixel with the given coverage (0..255).
        /// </summary>
        private static unsafe void Blend(BitmapContext context, int x, int y, int c, int cover)
        {
            if (x < 0 || y < 0 || x >= context.Width || y >= context.Height) return;
            int* row = (int*)((byte*)context.BackBuffer + (long)y * context.Stride);
            int d = row[x];
            int inv = 255 - ((c >> 24) & 0xFF) * cover / 255;
            int a = ((c >> 24) & 0xFF) * cover / 255 + ((d >> 24) & 0xFF) * inv / 255;
            int r = ((c >> 16) & 0xFF) * cover / 255 + ((d >> 16) & 0xFF) * inv / 255;
            int g = ((c >> 8) & 0xFF) * cover / 255 + ((d >> 8) & 0xFF) * inv / 255;
            int b = (c & 0xFF) * cover / 255 + (d & 0xFF) * inv / 255;
            row[x] = (a << 24) | (r << 16) | (g << 8) | b;
        }

        private static void Swap(ref int a, ref int b)
        {
            int t = a;
            a = b;
            b = t;
        }
    }
}

/*
 * Names the two resampling methods: nearest neighbour and bilinear.
 */
namespace System.Windows.Media.Imaging
{
    public enum Interpolation
    {
        NearestNeighbor,
        Bilinear,
    }
}

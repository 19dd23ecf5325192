/*
 * Names the two axes along which an image can be flipped.
 */
namespace System.Windows.Media.Imaging
{
    public enum FlipMode
    {
        Vertical,
        Horizontal,
    }
}

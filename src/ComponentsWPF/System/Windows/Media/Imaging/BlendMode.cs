/*
 * Lists the blend modes for combining source and destination colours.
 */
namespace System.Windows.Media.Imaging
{
    public enum BlendMode
    {
        Alpha,
        Additive,
        Subtractive,
        Mask,
        Multiply,
        ColorKeying,
        None,
    }
}

/*
 * Distinguishes read-only access to image data from read-write access.
 */
namespace System.Windows.Media.Imaging
{
    public enum ReadWriteMode
    {
        ReadOnly,
        ReadWrite,
    }
}

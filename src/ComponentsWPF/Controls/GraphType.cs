/*
 * Enumerates two graph kinds, analog and digital, with explicit values.
 */
namespace ComponentsWPF.Controls
{
    public enum GraphType
    {
        gtAnalog = 0,
        gtDigital = 1
    }
}

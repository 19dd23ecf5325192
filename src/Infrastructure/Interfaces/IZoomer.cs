/*
 * Declares a single settable flag for a zoom area's checked state.
 */
using System.Windows;

namespace Infrastructure.Interfaces
{
    public interface IZoomer
    {
        bool ZoomAreaIsChecked { get; set; }
    }
}

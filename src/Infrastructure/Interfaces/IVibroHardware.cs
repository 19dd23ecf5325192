/*
 * Extends IHardware with session clearing, file-driven actions chosen by a byte number, and
 * sending sensor data by index.
 */
using Infrastructure.Calculations;

namespace Infrastructure.Interfaces
{
    public interface IVibroHardware : IHardware
    {
        void VibroSessionClear(bool RefineOnly);
        bool RunAction(string filename, System.Action<string> progress, byte ActionNumber);
        void FlashSpiSensorsDataBaseSend(int[] indexes);
    }
}

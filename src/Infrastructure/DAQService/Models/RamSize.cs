/*
 * Byte-backed RAM sizes, each tagged with a ConfigCompatibility text. The values don't follow size
 * order: 16KW and 32KW come after 2MW, at 4 and 5.
 */
using Infrastructure.DaqService.Attributes;

namespace Infrastructure.DaqService.Models
{
    public enum RamSize : byte
    {
        [ConfigCompatibility("256KW")]
        Kw256 = 0x00,
        [ConfigCompatibility("512KW")]
        Kw512 = 0x01,
        [ConfigCompatibility("1MW")]
        Mw1 = 0x02,
        [ConfigCompatibility("2MW")]
        Mw2 = 0x03,
        [ConfigCompatibility("16KW")]
        Kw16 = 0x04,
        [ConfigCompatibility("32KW")]
        Kw32 = 0x05
    }
}

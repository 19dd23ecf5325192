namespace Infrastructure.DaqService.Models
{
    /// <summary>
    /// The byte values are explicit, so reordering members does not shift them.
    /// </summary>
    public enum Options : byte
    {
        BASIC = 0x00, // None = CX504 15 , 25 or 50 day license
        STANDARD = 0x01, // OPT = CX504 No Time Limit License
        ADVANCED = 0x02,
    }
}

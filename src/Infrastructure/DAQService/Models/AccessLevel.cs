/*
 * Each higher level's bits contain all lower ones, so Admin 0x07 includes ReadWrite 0x03 and Read
 * 0x01.
 */
using System;


namespace Infrastructure.DaqService.Models
{
    /// <summary>
    /// AccessLevel: user priviledge
    /// </summary>
    [Flags]
    public enum AccessLevel : byte
    {
        None = 0x00,
        Read = 0x01,
        ReadWrite = 0x03,
        Admin = 0x07,
    }
}

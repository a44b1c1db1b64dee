/*
 * Packs a compression setting into bit fields. The low four bits (MaskType) pick the type, and
 * higher fields, read by masking and then shifting, hold the LZX window or the Quantum level and
 * memory. For example, Lzx with window 21 is 0x03 | (21 << 8) = 0x1503.
 */
using System;

namespace Talnelio.Common.CabHandler
{
    #pragma warning disable 1591
    [Flags]
    public enum FciCompression
    {
        MaskType = 0xf,
        None = 0x00,
        MsZip = 0x01,
        Quantum = 0x02,
        Lzx = 0x03,
        Bad = 0xf,
        MaskLzxWindow = 0x1f00,
        LzxWindowLo = 0x0f00,
        LzxWindowHi = 0x1500,
        ShiftLzxWindow = 8,
        MaskQuantumLevel = 0xf0,
        QuantumLevelLo = 0x10,
        QuantumLevelHi = 0x70,
        ShiftQuantumLevel = 4,
        MaskQuantumMem = 0x1f00,
        QuantumMemLo = 0x0a00,
        QuantumMemHi = 0x1500,
        ShiftQuantumMem = 8,
        MaskReserved = 0xE000
    }
    #pragma warning restore 1591
}

/*
 * Opaque 8-byte struct, used here only through pointers to native COM objects.
 */
using System.Runtime.InteropServices;

namespace Tornevan.AddIn
{
    [StructLayout(LayoutKind.Sequential, Size = 8)]
    public struct IUnknown
    {
        private long zp;
    }
}

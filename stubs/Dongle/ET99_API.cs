// Stand-in for ET99_API, the P/Invoke wrapper of the ET99 USB token (a device).
// There is no token here: every call answers that no token is present (nonzero status, count 0).
using System;

namespace BePro
{
    internal static class ET99_API
    {
        /// <summary>Status returned when no token is present.</summary>
        public const uint ET_E_NO_TOKEN = 0xF0000001;

        public static uint et_FindToken(byte[] pid, out int count)
        {
            count = 0;
            return ET_E_NO_TOKEN;
        }

        public static uint et_OpenToken(ref IntPtr hToken, byte[] pid, int index)
        {
            return ET_E_NO_TOKEN;
        }

        public static uint et_Verify(IntPtr hToken, int flag, byte[] pin)
        {
            return ET_E_NO_TOKEN;
        }

        public static uint et_Read(IntPtr hToken, ushort offset, int length, byte[] buffer)
        {
            return ET_E_NO_TOKEN;
        }

        public static uint et_CloseToken(IntPtr hToken)
        {
            return 0;
        }
    }
}

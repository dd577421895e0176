/*
 * Maps a Windows language identifier to its ANSI code page through the GDI TranslateCharsetInfo
 * call.
 */
using System;
using System.Runtime.InteropServices;

namespace cp_work
{
    public class TranslateCharsetInfoWrapper
    {
        /// <summary>
        /// Mirrors the Win32 CHARSETINFO layout field for field, and Sequential layout keeps the
        /// order the native call fills in.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet=CharSet.Auto)]
        struct CHARSETINFO
        {
            public UInt32 ciCharset;
            public UInt32 ciACP;
            public UInt32 fsUsb0;
            public UInt32 fsUsb1;
            public UInt32 fsUsb2;
            public UInt32 fsUsb3;
            public UInt32 fsCsb0;
            public UInt32 fsCsb1;
        }

        [DllImport("Gdi32.dll")]
        private static extern int TranslateCharsetInfo(int nLangID, ref CHARSETINFO charSetInfo, int dwLang);
        [DllImport("Kernel32.dll")]
        private static extern uint GetLastError();

        public static int TCI_SRCCHARSET = 1;
        public static int TCI_SRCCODEPAGE = 2;
        public static int TCI_SRCFONTSIG = 3;
        /// <summary>
        /// Tells TranslateCharsetInfo to take its first argument as a locale identifier.
        /// </summary>
        public static int TCI_SRCLOCALE = 0x1000;

        public static int GetCodePageFromLangID(int nLangID)
        {
            CHARSETINFO csi = new CHARSETINFO();
            // A failed call, as for an unknown language identifier, returns -1.
            if (0 == TranslateCharsetInfo(nLangID, ref csi, TCI_SRCLOCALE))
                return -1;
            // On success ciACP holds the ANSI code page for that locale.
            return (int)csi.ciACP;
        }
    }
}

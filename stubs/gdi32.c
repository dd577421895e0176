/*
 * Stand-in for the one Windows GDI call that src/TranslateCharsetInfoWrapper.cs makes,
 * TranslateCharsetInfo, on machines that have no Gdi32.dll. Built by gcc as libGdi32.dll.so
 * beside cp_work.exe. Only TCI_SRCLOCALE is served: it gives the ANSI code page of a language.
 */

#define TCI_SRCLOCALE 0x1000

typedef struct
{
    unsigned int ciCharset;
    unsigned int ciACP;
    unsigned int fsUsb[4];
    unsigned int fsCsb[2];
} CHARSETINFO;

/* Primary language identifier and its Windows ANSI code page. */
static const struct { int primary; int codepage; } languages[] =
{
    { 0x1e, 874 }, { 0x11, 932 }, { 0x12, 949 },
    { 0x05, 1250 }, { 0x0e, 1250 }, { 0x15, 1250 }, { 0x18, 1250 }, { 0x1a, 1250 },
    { 0x1b, 1250 }, { 0x1c, 1250 }, { 0x24, 1250 },
    { 0x02, 1251 }, { 0x19, 1251 }, { 0x22, 1251 }, { 0x23, 1251 }, { 0x2f, 1251 },
    { 0x3f, 1251 }, { 0x40, 1251 }, { 0x44, 1251 }, { 0x50, 1251 },
    { 0x03, 1252 }, { 0x06, 1252 }, { 0x07, 1252 }, { 0x09, 1252 }, { 0x0a, 1252 },
    { 0x0b, 1252 }, { 0x0c, 1252 }, { 0x0f, 1252 }, { 0x10, 1252 }, { 0x13, 1252 },
    { 0x14, 1252 }, { 0x16, 1252 }, { 0x1d, 1252 }, { 0x21, 1252 }, { 0x2d, 1252 },
    { 0x36, 1252 }, { 0x38, 1252 }, { 0x3e, 1252 }, { 0x41, 1252 }, { 0x56, 1252 },
    { 0x08, 1253 }, { 0x1f, 1254 }, { 0x0d, 1255 },
    { 0x01, 1256 }, { 0x20, 1256 }, { 0x29, 1256 },
    { 0x25, 1257 }, { 0x26, 1257 }, { 0x27, 1257 }, { 0x2a, 1258 },
};

static int CodePageOfLanguage(int nLangID)
{
    int primary = nLangID & 0x3ff;
    int sublanguage = nLangID >> 10;
    unsigned int i;
    if (primary == 0x04)
        return sublanguage == 2 || sublanguage == 4 ? 936 : 950;
    if (primary == 0x1a && sublanguage == 3)
        return 1251;
    for (i = 0; i < sizeof(languages) / sizeof(languages[0]); ++i)
        if (languages[i].primary == primary)
            return languages[i].codepage;
    return 0;
}

int TranslateCharsetInfo(int src, CHARSETINFO *cs, int flags)
{
    int codepage;
    if (flags != TCI_SRCLOCALE)
        return 0;
    codepage = CodePageOfLanguage(src & 0xffff);
    if (codepage == 0)
        return 0;
    cs->ciACP = codepage;
    return 1;
}

/*
 * Command-line tool that lists code pages, shows the code page for a language identifier, or
 * rewrites a text file in place between a code page and UTF-16. Main first calls
 * AnalyzeCommandLine, which fills the static fields eAction, szFileName and nCodePage. The action
 * methods then read those fields, so their values are meaningful only after parsing returns true.
 * A conversion reads the whole file into a list of lines with one encoding and writes it back to
 * the same path with the other.
 */
using System;
using System.Text;
using System.Collections;
using System.IO;

namespace cp_work
{
    class ClassApp
    {
        /// <summary>
        /// Three columns: the code page left-aligned in 15 characters, the header name in 25, then
        /// the description. The header rows and each encoding row share this format, so they line
        /// up.
        /// </summary>
        private static string SZ_CODEPAGE_FORMAT = "{0,-15}{1,-25}{2}";
        enum EAction
        {
            ACTION_SHOW_HELP,
            ACTION_SHOW_CODEPAGES,
            ACTION_CONVERT_LANGID,
            ACTION_MAKE_UNICODE,
            ACTION_MAKE_MBCS
        }
        /// <summary>
        /// Stays ACTION_SHOW_HELP when no option is given, so running with no arguments prints the
        /// help text.
        /// </summary>
        static EAction eAction = EAction.ACTION_SHOW_HELP;
        static string szFileName = null;
        /// <summary>
        /// Set either from a language identifier or from the second plain argument, and 0 until
        /// then.
        /// </summary>
        static int nCodePage = 0;

        private static void ShowEncodingInfo(Encoding encoding)
        {
            Console.WriteLine(SZ_CODEPAGE_FORMAT, encoding.CodePage, encoding.HeaderName, encoding.EncodingName);
        }
        private static void ShowCodepages()
        {
            Console.WriteLine("Default codepages...");
            Console.WriteLine(SZ_CODEPAGE_FORMAT, "Code Page", "Name", "Description");
            ClassApp.ShowEncodingInfo(Encoding.Default);
            
            Console.WriteLine("Known codepages...");
            Console.WriteLine(SZ_CODEPAGE_FORMAT, "Code Page", "Name", "Description");
            // Each EncodingInfo the runtime reports is turned into an Encoding, so it prints the
            // same three columns as the default row.
            foreach (EncodingInfo encodingInfo in Encoding.GetEncodings())
            {
                ClassApp.ShowEncodingInfo(encodingInfo.GetEncoding());
            }
        }
        private static void ShowHelp()
        {
            Console.WriteLine("Syntax: cp_work.exe <command> [<file_name> <code_page>|--lang<language_id>]");
            Console.WriteLine("Commands: ");
            Console.WriteLine("\t-c - show all known codepages");
            Console.WriteLine("\t-l<language_id> - show codepage for specified <language_id>");
            Console.WriteLine("\t-u - convert <file_name> from specified <code_page> to unicode");
            Console.WriteLine("\t-m - convert <file_name> from unicode to specified <code_page>");
            Console.WriteLine("Options: ");
            Console.WriteLine("\t-l<language_id> - specify <language_id> instead <code_page>");
        }
        private static void ShowLangID()
        {
            Console.WriteLine(SZ_CODEPAGE_FORMAT, "Code Page", "Name", "Description");
            // nCodePage is the one found from the language identifier.
            ClassApp.ShowEncodingInfo(Encoding.GetEncoding(ClassApp.nCodePage));
        }
        /// <summary>
        /// Reads every line of szFileName into memory, decoding as UTF-16 when bUnicode is true and
        /// with nCodePage otherwise; ReadLine drops the line terminators.
        /// </summary>
        private static ArrayList ReadFile(bool bUnicode)
        {
            ArrayList lines = new ArrayList();
            TextReader reader = new StreamReader(szFileName, bUnicode ? Encoding.Unicode : Encoding.GetEncoding(nCodePage));
            string szLine = null;
            while ((szLine = reader.ReadLine()) != null)
            {
                lines.Add(szLine);
            }
            reader.Close();
            return lines;
        }
        private static void WriteFile(bool bUnicode, ArrayList lines)
        {
            // Passing false for append truncates szFileName, which is why the whole file must
            // already be read. Each line goes through WriteLine, so every line, the last included,
            // ends with the writer's newline.
            TextWriter writer = new StreamWriter(szFileName, false, bUnicode ? Encoding.Unicode : Encoding.GetEncoding(nCodePage));
            foreach (string szLine in lines)
            {
                writer.WriteLine(szLine);
            }
            writer.Close();
        }
        private static bool InvalidArgument(string szArg)
        {
            Console.WriteLine("Invalid argument specified \"{0}\"", szArg);
            return false;
        }
        /// <summary>
        /// Parses decimal, or hexadecimal after a 0x prefix, from the last character back, adding
        /// each digit times a growing power of the base; any other character gives -1. For example
        /// "0x419" gives 9 + 1*16 + 4*256 = 1049, and "1251" gives 1251. An empty string gives 0,
        /// and "0x" alone fails the length test for a prefix, so its x yields -1.
        /// </summary>
        private static int StringToInteger(string _szString)
        {
            string szString = _szString.ToLower();
            bool hasPrefix = szString.Length > 2 && szString[0] == '0' && szString[1] == 'x';
            int multiplier = 1;
            int result = 0;
            for (int i = szString.Length - 1; i >= (hasPrefix ? 2 : 0); --i)
            {
                char c = szString[i];
                int currentDigit = 0;
                if (c >= '0' && c <= '9')
                {
                    currentDigit = c - '0';
                }
                else if (hasPrefix && c >= 'a' && c <= 'f')
                {
                    currentDigit = c - 'a' + 10;
                }
                else
                {
                    return -1;
                }
                result += currentDigit * multiplier;
                multiplier *= hasPrefix ? 16 : 10;
            }
            return result;
        }
        private static int LangIDToCodePage(int nLangID)
        {
            // Returns -1 when the language identifier has no mapping, which the caller checks.
            return TranslateCharsetInfoWrapper.GetCodePageFromLangID(nLangID);
        }
        private static bool AnalyzeCommandLine(string[] args)
        {
            bool bConvertFromLangID = false;
            foreach (string szSrcArg in args)
            {
                string szArg = szSrcArg.ToLower();
                // Matching uses the lowercased copy, while szSrcArg keeps its case for the file
                // name and for error messages.
                if (szArg[0] == '-')
                {
                    if (szArg.Length == 1)
                        return InvalidArgument(szSrcArg);
                    else if (szArg[1] == 'c' || szArg == "--code-pages")
                    {
                        // Only one action option is allowed, since each action branch rejects its
                        // argument once eAction has left ACTION_SHOW_HELP. For short forms only
                        // the second character is tested, so "-cx" also lands here.
                        if (eAction != EAction.ACTION_SHOW_HELP)
                            return InvalidArgument(szSrcArg);
                        eAction = EAction.ACTION_SHOW_CODEPAGES;
                    }
                    else if (szArg[1] == 'l' || szArg.Length > 6 && szArg.Substring(0, 6) == "--lang")
                    {
                        // -l is rejected after -c or when given a second time. Before -u or -m it
                        // sets ACTION_CONVERT_LANGID, after which -u and -m are rejected. So to
                        // convert with a language identifier, -l must follow -u or -m, which keep
                        // their action.
                        if (eAction == EAction.ACTION_SHOW_CODEPAGES || bConvertFromLangID)
                            return InvalidArgument(szSrcArg);
                        else if (eAction == EAction.ACTION_SHOW_HELP)
                            eAction = EAction.ACTION_CONVERT_LANGID;
                        
                        // "-l1049" is cut after two characters and "--lang1049" after six, both
                        // leaving "1049".
                        string szLcidString = szArg[1] == 'l' ? szArg.Substring(2) : szArg.Substring(6);
                        int nLcid = StringToInteger(szLcidString);                        
                        if (nLcid == -1)
                            return InvalidArgument(szSrcArg);
                        nCodePage = LangIDToCodePage(nLcid);
                        if (nCodePage == -1)
                            return InvalidArgument(szSrcArg);
                        // Marks the code page as known, so a later conversion takes only a file
                        // name from the plain arguments.
                        bConvertFromLangID = true;
                    }
                    else if (szArg[1] == 'u' || szArg == "--unicode")
                    {
                        if (eAction != EAction.ACTION_SHOW_HELP)
                            return InvalidArgument(szSrcArg);
                        eAction = EAction.ACTION_MAKE_UNICODE;
                    }
                    else if (szArg[1] == 'm' || szArg == "--multi-byte")
                    {
                        if (eAction != EAction.ACTION_SHOW_HELP)
                            return InvalidArgument(szSrcArg);
                        eAction = EAction.ACTION_MAKE_MBCS;
                    }
                    else
                    {
                        return InvalidArgument(szSrcArg);
                    }
                }
                else
                {
                    // Either conversion takes plain arguments until both a file name and a code
                    // page are set.
                    if ((eAction == EAction.ACTION_MAKE_UNICODE || eAction == EAction.ACTION_MAKE_MBCS) && (null == szFileName || !bConvertFromLangID))
                    {
                        // The first plain argument is always the file name. Once -l has supplied
                        // the code page, only the file name is still accepted here.
                        if (null == szFileName)
                            szFileName = szSrcArg;
                        else
                        {
                            // The second plain argument is the code page. It sets
                            // bConvertFromLangID, which here only marks that a code page is known.
                            nCodePage = StringToInteger(szArg);
                            if (nCodePage == -1)
                                return InvalidArgument(szSrcArg);
                            bConvertFromLangID = true;
                        }

                    }
                    else
                    {
                        // Plain arguments are rejected without a conversion action, or once both
                        // the file name and the code page are set.
                        return InvalidArgument(szSrcArg);
                    }
                }
            }
            // A conversion needs both values, so "-u in.txt" alone ends here with a message.
            if (eAction == EAction.ACTION_MAKE_UNICODE || eAction == EAction.ACTION_MAKE_MBCS)
            {
                if (null == szFileName || !bConvertFromLangID)
                {
                    Console.WriteLine("Not enough parameters.");
                    return false;
                }
            }
            return true;
        }
        [STAThread]
        static void Main(string[] args)
        {
            // On a parsing failure a message has already been printed and nothing else runs.
            if (ClassApp.AnalyzeCommandLine(args))
            {
                // For -u the file is read with nCodePage and written as UTF-16; for -m it is read
                // as UTF-16 and written with nCodePage. ReadFile runs as the argument, so the file
                // is fully read before WriteFile truncates it.
                if (EAction.ACTION_SHOW_HELP == eAction)
                    ClassApp.ShowHelp();
                else if (EAction.ACTION_SHOW_CODEPAGES == eAction)
                    ClassApp.ShowCodepages();
                else if (EAction.ACTION_CONVERT_LANGID == eAction)
                    ClassApp.ShowLangID();
                else
                    ClassApp.WriteFile(eAction == EAction.ACTION_MAKE_UNICODE, ClassApp.ReadFile(eAction == EAction.ACTION_MAKE_MBCS));
            }
        }
    }
}

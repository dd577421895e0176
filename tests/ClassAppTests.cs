/*
 * Runs the built cp_work.exe under mono against files in a per-case temp folder and checks what it
 * prints and what it leaves in those files. Run gives the printed lines, WriteFile plants the
 * input file, and Unicode builds the bytes expected after a conversion to UTF-16. xUnit makes a
 * new instance for each case, so each case gets its own folder and Dispose removes it.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using Xunit;

namespace cp_work.Tests
{
    // Each case starts the built cp_work.exe under mono, as a user runs it, in a temp folder of its own.
    public class ClassAppTests : IDisposable
    {
        /// <summary>
        /// From a test output folder such as tests/bin/Debug/net8.0/, the four ".." steps reach the
        /// repository root, and the Parent name (Debug) picks the same configuration under src/bin.
        /// </summary>
        static readonly string Exe = Path.GetFullPath(Path.Combine(AppContext.BaseDirectory, "..", "..", "..", "..",
            "src", "bin", new DirectoryInfo(AppContext.BaseDirectory).Parent.Name, "net48", "cp_work.exe"));
        static readonly byte[] Cp1251Text = { 0xCF, 0xF0, 0xE8, 0xE2, 0xE5, 0xF2, 0x0A }; // "Привет\n"
        /// <summary>
        /// The folder is created when the instance is built and is the working directory of every
        /// Run.
        /// </summary>
        readonly string dir = Directory.CreateTempSubdirectory("cp_work").FullName;

        public void Dispose() => Directory.Delete(dir, true);

        string[] Run(params string[] args)
        {
            var start = new ProcessStartInfo("mono") { RedirectStandardOutput = true, WorkingDirectory = dir };
            start.ArgumentList.Add(Exe);
            foreach (string arg in args)
                start.ArgumentList.Add(arg);
            using var process = Process.Start(start);
            // Standard output is read to its end before WaitForExit, so a full pipe cannot stall
            // the child. Standard error is not redirected.
            string output = process.StandardOutput.ReadToEnd();
            process.WaitForExit();
            // RemoveEmptyEntries drops the empty piece after the final newline and any blank
            // lines.
            return output.Split('\n', StringSplitOptions.RemoveEmptyEntries);
        }

        string WriteFile(byte[] bytes)
        {
            // Every call writes the same path, so a case works on one file.
            string path = Path.Combine(dir, "file.txt");
            File.WriteAllBytes(path, bytes);
            return path;
        }

        /// <summary>
        /// The UTF-16 little-endian preamble (FF FE) comes before the text, so the byte comparison
        /// also checks that the byte order mark is written.
        /// </summary>
        static byte[] Unicode(string text) => Encoding.Unicode.GetPreamble().Concat(Encoding.Unicode.GetBytes(text)).ToArray();

        /// <summary>
        /// The row is matched whole, including its padding spaces.
        /// </summary>
        const string Row1251 = "1251           windows-1251             Cyrillic (Windows)";

        [Fact]
        public void NoArgumentsShowsHelp()
        {
            string[] lines = Run();
            Assert.StartsWith("Syntax: cp_work.exe <command>", lines[0]);
            Assert.Contains("\t-c - show all known codepages", lines);
        }

        [Fact]
        public void CodePagesListsTheDefaultAndTheKnownOnes()
        {
            string[] lines = Run("--code-pages");
            Assert.Equal("Default codepages...", lines[0]);
            Assert.Contains("Known codepages...", lines);
            Assert.Contains(Row1251, lines);
        }

        [Theory]
        [InlineData("-l0x419")]
        [InlineData("--lang1049")]
        public void LanguageShowsItsCodePage(string arg)
        {
            // Both arguments give the same value, 0x419 hex being 1049 decimal, so the last
            // printed line must be the same row.
            Assert.Equal(Row1251, Run(arg).Last());
        }

        [Fact]
        public void MakeUnicodeConvertsFromTheCodePage()
        {
            string path = WriteFile(Cp1251Text);
            Run("-u", path, "1251");
            Assert.Equal(Unicode("Привет\n"), File.ReadAllBytes(path));
        }

        [Fact]
        public void MakeUnicodeTakesTheCodePageOfALanguage()
        {
            string path = WriteFile(new byte[] { 0x93, 0xFA, 0x96, 0x7B, 0x0A }); // "日本\n" in Shift-JIS
            Run("-u", path, "-l0x411");
            Assert.Equal(Unicode("日本\n"), File.ReadAllBytes(path));
        }

        [Fact]
        public void MakeMultiByteConvertsToAHexCodePage()
        {
            string path = WriteFile(Unicode("Γεια\n"));
            Run("-m", path, "0x4e5");
            Assert.Equal(new byte[] { 0xC3, 0xE5, 0xE9, 0xE1, 0x0A }, File.ReadAllBytes(path));
        }

        [Theory]
        [InlineData("Invalid argument specified \"-x\"", "-x")]
        [InlineData("Invalid argument specified \"-u\"", "-c", "-u")]
        [InlineData("Invalid argument specified \"-l0x419\"", "-c", "-l0x419")]
        [InlineData("Invalid argument specified \"-l0xzz\"", "-l0xzz")]
        [InlineData("Invalid argument specified \"-l0x7f\"", "-u", "FILE", "-l0x7f")]
        [InlineData("Not enough parameters.", "-u")]
        [InlineData("Not enough parameters.", "-u", "FILE")]
        [InlineData("Invalid argument specified \"12z\"", "-u", "FILE", "12z")]
        [InlineData("Invalid argument specified \"866\"", "-u", "FILE", "1251", "866")]
        [InlineData("Invalid argument specified \"866\"", "-u", "FILE", "-l0x419", "866")]
        public void ArgumentErrorsAreRefused(string message, params string[] args)
        {
            string path = WriteFile(Cp1251Text);
            // A FILE marker becomes the real path, and the output must be exactly that one line.
            Assert.Equal(new[] { message }, Run(args.Select(arg => arg == "FILE" ? path : arg).ToArray()));
            // A refused command must leave the input file byte for byte as written.
            Assert.Equal(Cp1251Text, File.ReadAllBytes(path));
        }
    }
}

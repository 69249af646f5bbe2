/*
 * Tests for the program's command-line parser, registration tool, defragmentation manager,
 * whole-drive defrag and the main form's background work, run against real files on Linux. Helpers
 * make fresh temporary folders and run external tools such as filefrag, mount and mkfs.ext4,
 * failing the test on any nonzero exit. They also build fragmented files by appending synced
 * blocks to several files in turns. The extent count that filefrag reports is the reference for
 * every fragment count, and each defrag test also checks that file contents are unchanged byte for
 * byte.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using Xunit;

namespace xDefrag.Tests
{
    public class Jobs
    {
        /// <summary>
        /// Two directories above the test's base directory; the bin and stubs folders used by the
        /// registration tests are found under it.
        /// </summary>
        static readonly string Root = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", ".."));

        static string TempFolder()
        {
            // Format "N" gives 32 hex digits without hyphens, so every call yields a new, empty
            // folder.
            string folder = Path.Combine(Path.GetTempPath(), "xdefrag-test-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            return folder;
        }

        static string Run(string file, string arguments, string home = null)
        {
            // Redirection requires UseShellExecute to be false, which also lets
            // EnvironmentVariables be changed.
            ProcessStartInfo start = new ProcessStartInfo(file, arguments) { UseShellExecute = false, RedirectStandardOutput = true };
            if (home != null)
            {
                // Only HOME is replaced; the child inherits the rest of the environment.
                start.EnvironmentVariables["HOME"] = home;
            }
            using (Process process = Process.Start(start))
            {
                // Output is read to the end before waiting, so a child that fills the pipe cannot
                // block while the test waits for it to exit.
                string output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                // The failure message carries the command and everything it printed.
                Assert.True(process.ExitCode == 0, file + " " + arguments + ": " + output);
                return output;
            }
        }

        static int FileFrag(string file)
        {
            // For output such as "…/a: 70 extents found" this yields 70; "extents?" also matches
            // the singular "1 extent found". The path is quoted so spaces survive.
            return int.Parse(Regex.Match(Run("filefrag", "\"" + file + "\""), @"(\d+) extents? found").Groups[1].Value);
        }

        [DllImport("libc")]
        static extern int fsync(IntPtr fd);

        /// <summary>
        /// Writes the files in turns of 8 KiB, each synced to disk, so each gets more extents than
        /// DefragManager asks for at once.
        /// </summary>
        static Dictionary<string, byte[]> WriteFragmented(params string[] files)
        {
            // A fixed seed makes the written bytes the same on every run.
            Random random = new Random(1);
            Dictionary<string, List<byte>> written = files.ToDictionary(f => f, f => new List<byte>());
            // 70 rounds of 8192 bytes give 573,440 bytes per file. Writing to every file in each
            // round interleaves their blocks on disk, leaving room for the check below that
            // demands more than 64 extents.
            for (int round = 0; round < 70; round++)
            {
                foreach (string file in files)
                {
                    byte[] block = new byte[8192];
                    random.NextBytes(block);
                    using (FileStream stream = new FileStream(file, FileMode.Append))
                    {
                        stream.Write(block, 0, block.Length);
                    }
                    // Synced once closed, as `sync FILE` does, so that each piece gets a place of its own.
                    using (FileStream stream = File.OpenRead(file))
                    {
                        // The handle's raw value is passed to fsync as the file descriptor.
                        fsync(stream.SafeFileHandle.DangerousGetHandle());
                    }
                    // The expected contents are kept so that defrag results can be compared byte
                    // for byte.
                    written[file].AddRange(block);
                }
            }
            foreach (string file in files)
            {
                Assert.True(FileFrag(file) > 64, file + " is not fragmented enough");
            }
            return written.ToDictionary(w => w.Key, w => w.Value.ToArray());
        }

        static BackgroundWorker Worker()
        {
            // The DoWork handlers are called directly with these workers, so CancelAsync before
            // the call is seen as a pending cancellation.
            return new BackgroundWorker { WorkerReportsProgress = true, WorkerSupportsCancellation = true };
        }

        [Fact]
        public void ParseCommandLine_SplitsAsWindows()
        {
            // Windows rules apply: the quoted part keeps its space, the double space only
            // separates arguments, and in "C:\"" the backslash-quote becomes a literal quote,
            // giving C:".
            string[] args = new Helpers.Comandline().ParseCommandLine("\"C:\\Program Files\\x Defrag\\xDefrag.exe\"  D:\\a\\b \"C:\\\"");
            Assert.Equal(new[] { @"C:\Program Files\x Defrag\xDefrag.exe", @"D:\a\b", "C:\"" }, args);
        }

        static string RegisterIn(string folder, string home, string argument)
        {
            foreach (string file in new[] { "Register.exe", "xDefrag.xml", "defrag.bmp" })
            {
                // Overwrite is allowed so that a second call on the same folder, as in the
                // DeRegister test, can copy again.
                File.Copy(Path.Combine(Root, "bin", file), Path.Combine(folder, file), true);
            }
            // Register does not wait for rundll32, but its output ends only when rundll32 has run.
            Run(Path.Combine(Root, "stubs", "run"), "\"" + Path.Combine(folder, "Register.exe") + "\" " + argument, home);
            // The record file is read from the given home, so tests never touch each other's or
            // the user's records.
            return File.ReadAllText(Path.Combine(home, ".pdcmse64-registry"));
        }

        [Fact]
        public void Register_RewritesXmlAndRegisters()
        {
            string folder = TempFolder();
            string home = TempFolder();
            string registry = RegisterIn(folder, home, "/Register");

            string[] xml = File.ReadAllLines(Path.Combine(folder, "xDefrag.xml"));
            // Indices are zero-based; the paths are joined to the Windows file names with a
            // backslash.
            Assert.Equal("<Executable>" + folder + "\\xDefrag.exe</Executable>", xml[14]);
            Assert.Equal(" <IconFile>" + folder + "\\defrag.bmp</IconFile>", xml[17]);
            // One line per registration: XML path, executable and icon, separated by tabs and
            // ending in a newline.
            Assert.Equal(Path.Combine(folder, "xDefrag.xml") + "\t" + folder + "\\xDefrag.exe\t" + folder + "\\defrag.bmp\n", registry);
        }

        [Fact]
        public void DeRegister_RemovesTheEntry()
        {
            string folder = TempFolder();
            string home = TempFolder();
            Assert.Contains("xDefrag.exe", RegisterIn(folder, home, "/Register"));
            // After deregistering, the record file is left empty.
            Assert.Equal("", RegisterIn(folder, home, "/DeRegister"));
        }

        [Fact]
        public void DefragManager_CountsAndJoinsFragments()
        {
            string folder = TempFolder();
            string a = Path.Combine(folder, "a"), b = Path.Combine(folder, "b"), empty = Path.Combine(folder, "empty");
            // Only a's bytes are kept; b is written so that a's blocks are interleaved with b's.
            byte[] bytes = WriteFragmented(a, b)[a];
            File.WriteAllBytes(empty, new byte[0]);
            DefragManager manager = new DefragManager();

            Assert.Equal(FileFrag(a), manager.Fragments(a));
            manager.Defrag(a);
            Assert.Equal(1, manager.Fragments(a));
            Assert.Equal(1, FileFrag(a));
            Assert.Equal(bytes, File.ReadAllBytes(a));
            // A file with no data reports zero fragments.
            Assert.Equal(0, manager.Fragments(empty));
            // Defrag leaves no extra files behind in the folder.
            Assert.Equal(new[] { "a", "b", "empty" }, Directory.GetFiles(folder).Select(Path.GetFileName).OrderBy(n => n));
        }

        [Fact]
        public void DiskDefrag_DefragmentsEveryFragmentedFileOnTheDrive()
        {
            string folder = TempFolder();
            string image = Path.Combine(folder, "d.img"), drive = Path.Combine(folder, "drive");
            Directory.CreateDirectory(drive);
            // A 64 MiB image is formatted quietly; -F is needed because the target is a regular
            // file, and loop mounting needs the rights to mount.
            Run("truncate", "-s 64M " + image);
            Run("mkfs.ext4", "-q -F " + image);
            Run("mount", "-o loop " + image + " " + drive);
            try
            {
                // Files in a subfolder check that the drive is searched below its root.
                Directory.CreateDirectory(Path.Combine(drive, "sub"));
                string whole = Path.Combine(drive, "whole.txt");
                File.WriteAllText(whole, "one piece");
                Dictionary<string, byte[]> files = WriteFragmented(Path.Combine(drive, "a.dat"), Path.Combine(drive, "sub", "b"));
                DiskDefrag form = new DiskDefrag(new DriveInfo(drive), true);

                // Stopped before the first file, it defragments nothing.
                BackgroundWorker stopped = Worker();
                // Cancellation is pending before the handler starts, so it must stop before
                // touching any file.
                stopped.CancelAsync();
                DoWorkEventArgs cancelled = new DoWorkEventArgs(null);
                form.backgroundWorker1_DoWork(stopped, cancelled);
                Assert.True(cancelled.Cancel);
                Assert.All(files.Keys, file => Assert.True(FileFrag(file) > 1));

                DoWorkEventArgs run = new DoWorkEventArgs(null);
                // A fresh worker has no pending cancellation, so the run goes to the end.
                form.backgroundWorker1_DoWork(Worker(), run);
                Assert.False(run.Cancel);
                foreach (KeyValuePair<string, byte[]> file in files)
                {
                    Assert.Equal(1, FileFrag(file.Key));
                    Assert.Equal(file.Value, File.ReadAllBytes(file.Key));
                }
                Assert.Equal("one piece", File.ReadAllText(whole));
            }
            finally
            {
                // Unmounting in finally frees the mount point even when an assertion fails.
                Run("umount", drive);
            }
        }

        [Fact]
        public void Form1_AnalysesAndDefragmentsTheSelectedFiles()
        {
            string folder = TempFolder();
            string given = Path.Combine(folder, "given");
            Directory.CreateDirectory(given);
            string a = Path.Combine(given, "a.txt"), b = Path.Combine(given, "b"), c = Path.Combine(folder, "c.log");
            Dictionary<string, byte[]> files = WriteFragmented(a, b, c);
            File.WriteAllText(Path.Combine(given, "whole.txt"), "one piece");
            Form1 form = new Form1(new string[0], true);

            // Besides the folder and a direct file, a path that does not exist is passed; neither
            // it nor whole.txt produces a row.
            DoWorkEventArgs analyse = new DoWorkEventArgs(new[] { given, c, Path.Combine(folder, "missing") });
            form.backgroundWorkerAnalyse_DoWork(Worker(), analyse);
            // Rows are sorted by their text, the file name, giving a.txt, b, c.log; Tag holds the
            // full path.
            List<ListViewItem> rows = ((List<ListViewItem>)analyse.Result).OrderBy(r => r.Text).ToList();
            Assert.Equal(new[] { a, b, c }, rows.Select(r => (string)r.Tag));
            Assert.Equal(new[] { "a.txt", "b", "c.log" }, rows.Select(r => r.SubItems[0].Text));
            // The type column is the upper-cased extension followed by " File", or just "File"
            // without an extension.
            Assert.Equal(new[] { "TXT File", "File", "LOG File" }, rows.Select(r => r.SubItems[1].Text));
            Assert.Equal(new[] { a, b, c }.Select(f => FileFrag(f).ToString()), rows.Select(r => r.SubItems[3].Text));

            int fragmentsOfB = FileFrag(b);
            // Only a and c are chosen; b is left out to show that unselected files are not
            // changed.
            DoWorkEventArgs defrag = new DoWorkEventArgs(new[] { rows[0], rows[2] });
            form.backgroundWorkerDefrag_DoWork(Worker(), defrag);
            // The result maps each defragmented row to its new fragment count.
            Assert.Equal(new[] { 1, 1 }, ((Dictionary<ListViewItem, int>)defrag.Result).Values);
            Assert.Equal(1, FileFrag(a));
            Assert.Equal(1, FileFrag(c));
            Assert.Equal(fragmentsOfB, FileFrag(b));
            foreach (KeyValuePair<string, byte[]> file in files)
            {
                // All three files, including the untouched b, keep their contents.
                Assert.Equal(file.Value, File.ReadAllBytes(file.Key));
            }
        }
    }
}

/*
 * Decides which window to open from the command line. With nothing beyond the program itself, it
 * defragments the drive that holds the executable. If an argument names a drive root, it
 * defragments that drive. Otherwise it opens Form1 with the raw arguments. The bool passed to
 * DiskDefrag is true only in the first case.
 */
using System;
using System.Windows.Forms;
using System.IO;

namespace xDefrag
{
    static class Program
    {
        [STAThread]
        static void Main(string[] args)
        {
            Helpers.Comandline cmd = new Helpers.Comandline();
            string[] cmdArgs = cmd.ParseCommandLine(Environment.CommandLine);
            bool drive_found = false;
            string tmpCmdArgs = "";

            // Element 0 holds the program itself, so a length of 1 means no further arguments were
            // given.
            if (cmdArgs.Length == 1)
            {
                tmpCmdArgs = Path.GetDirectoryName(Application.ExecutablePath);
                Application.EnableVisualStyles();
                Application.SetCompatibleTextRenderingDefault(false);
                Application.Run(new DiskDefrag(new System.IO.DriveInfo(tmpCmdArgs), true));

            }
            else
            {
                for (int i = 0; i < cmdArgs.Length; i++)
                {
                    // A three-character argument that names a drive's root, such as C:\, is taken
                    // as that drive. The first one found wins.
                    if (cmdArgs[i].Length == 3 && Array.Exists(DriveInfo.GetDrives(),
                        d => d.Name.Equals(cmdArgs[i].Replace("\"", @"\"), StringComparison.OrdinalIgnoreCase)))
                    {
                        tmpCmdArgs = cmdArgs[i];
                        drive_found = true;
                        break;
                    }
                }

                if (!drive_found)
                {
                    Application.EnableVisualStyles();
                    Application.SetCompatibleTextRenderingDefault(false);
                    Application.Run(new Form1(args, false));
                }
                else
                {
                    // A double quote is replaced by a backslash, the same mapping the drive test
                    // used, so C:" becomes a drive root with a backslash.
                    tmpCmdArgs = tmpCmdArgs.Replace("\"", @"\");
                    Application.EnableVisualStyles();
                    Application.SetCompatibleTextRenderingDefault(false);
                    Application.Run(new DiskDefrag(new System.IO.DriveInfo(tmpCmdArgs), false));
                }
            }
        }
    }
}

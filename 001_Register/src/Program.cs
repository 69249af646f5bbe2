/*
 * Registers or unregisters an extension described by xDefrag.xml by calling rundll32 on
 * pdcmse64.dll in the executable's folder. Main first stores that folder, ending in a backslash,
 * in Pfad, which both actions need to build the DLL path. The first argument then picks the
 * action, and no argument does nothing.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using System.Diagnostics;
using System.IO;

namespace Register
{
    static class Program
    {
        static string Pfad;
        /// <summary>
        /// Der Haupteinstiegspunkt für die Anwendung.
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {
            Pfad = Path.GetDirectoryName(Application.ExecutablePath);
            if (!Pfad.EndsWith(@"\"))
                Pfad += @"\";

            if (args.Length == 0)
            {
                 
            }
            else
            {
                // Contains is used rather than equality, and both checks run, so one argument that
                // holds both switches registers and then unregisters.
                if (args[0].Contains(@"/Register"))
                {
                    Register();
                }

                if (args[0].Contains(@"/DeRegister"))
                {
                    DeRegister();
                }
            }

        }

        private static void DeRegister()
        {
            Process myprocess = new Process();
            // The DLL path is quoted so that a folder with spaces stays one argument for rundll32.
            myprocess.StartInfo.Arguments = "\"" + Pfad + "pdcmse64.dll\",UnregisterExtension xDefrag.xml";
            myprocess.StartInfo.FileName = "rundll32.exe ";
            myprocess.Start();
        }

        private static void Register()
        {
            string pfad = Path.GetDirectoryName(Application.ExecutablePath);
            if (!pfad.EndsWith(@"\"))
                pfad += @"\";

            string datei = Path.GetDirectoryName(Application.ExecutablePath);
            if (!datei.EndsWith(@"\"))
                datei += @"\";

            datei += @"xDefrag.xml";

            String[] datensatz;
            // Lines are replaced by index, so the file needs at least 18 lines: index 14 gets the
            // absolute executable path and index 17 the icon path.
            datensatz = File.ReadAllLines(datei);

            // Pfad ändern
            datensatz[14] = @"<Executable>"+ pfad + @"xDefrag.exe</Executable>";
            datensatz[17] = @" <IconFile>"+ pfad + @"defrag.bmp</IconFile>";
            // The edited lines overwrite the same xDefrag.xml before registration reads it.
            File.WriteAllLines(pfad + @"xDefrag.xml", datensatz);

            Process myprocess = new Process();
            myprocess.StartInfo.Arguments = "\"" + Pfad + "pdcmse64.dll\",RegisterExtension xDefrag.xml";
            myprocess.StartInfo.FileName = "rundll32.exe ";
            myprocess.Start();
        }
    }
}

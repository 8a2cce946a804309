/*
 * Program entry point with two modes. With no arguments it sets up the shared cglobal objects,
 * starts loading fonts in the background, applies any saved visual theme and runs frmMain as a
 * normal window. With arguments it builds a frmMain that is never shown, fills its source,
 * destination, qualifier and delimiter from the options, checks the files, picks the text
 * encoding, then loads the parameters file and processes the source. Messages go to the console on
 * the .NET Framework and to message boxes elsewhere.
 */
using System;
using System.Text;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.Threading;
using System.Threading.Tasks;
using System.IO;

namespace me_tabbed
{
    class subMain
    {
        /// <summary>
        /// Passing -1 to AttachConsole attaches to the console of the parent process, such as the
        /// shell that started the program.
        /// </summary>
        private const int ATTACH_PARENT_PROCESS = -1;

        //
        // this will actually allow to send the error
        // to the caller which is cmd.exe on windows
        // 
        [DllImport("kernel32.dll")]
        static extern bool AttachConsole(int dwProcessId);

        // Main for when a commandline is given.  This works and allows developers
        // to route the output to a txt or other file instead of the console screen.
        [STAThread]
        static void Main(string[] args)
        {

            // Registered before any form runs, so unhandled exceptions on the UI thread are shown
            // with the details built by MyException.
            Application.ThreadException += new ThreadExceptionEventHandler(Application_ThreadException);

            string sParametersFile = "";
            string sEnc = "";

            if ((args.Length == 0))
            {
                cglobal.mglobal = new mglobal();
                cglobal.cxmlini = new cxmlini();

                // The task is started but not waited on, so font loading runs alongside theme
                // loading and window creation.
                var loadFontTask = new Task(() => { cglobal.LoadPrivateFonts(); });
                loadFontTask.Start();
                
                string skin = "";
                // A missing visual_theme setting yields the default "0", and then no theme is
                // loaded.
                cglobal.cxmlini.GetSettings(cglobal.mglobal.XMLPath(), "settings", "visual_theme", "0", ref skin);
                if (skin != "0")
                {
                    cglobal.LoadTheme(skin);
                }
                
                // Both branches enable visual styles; only the text-rendering default differs,
                // false selecting GDI TextRenderer drawing and true keeping GDI+ Graphics drawing.
                if (IsWindows())
                {
                    Application.EnableVisualStyles();
                    Application.SetCompatibleTextRenderingDefault(false);
                }
                else
                {
                    Application.EnableVisualStyles();
                    Application.SetCompatibleTextRenderingDefault(true);
                }

                Application.Run(new frmMain());
                
            }
            else
            {
                if (IsWindows())
                {
                    AttachConsole(ATTACH_PARENT_PROCESS);
                }

                frmMain m = new frmMain();
                m.suppress_messages = true;
                for (int i = 0; i < args.Length; i++)
                {
                    // Options that take a value read args[i + 1] and then skip it. If such an
                    // option comes last, with no value, the help text is shown instead. Unknown
                    // arguments are ignored.
                    switch (i + 1 == args.Length && Array.IndexOf(new[] { "-s", "-d", "-p", "-q", "-D", "-E", "-e" }, args[i]) >= 0 ? "-h" : args[i])
                    {
                        case "-h":
                        case "-help":
                        case "?":
                            WriteLine("Delimited Text Translator Help:\n\t-h: Help\n\t-s: Source File\n\t-d: Destination File\n\t-p: Parameters file\n\t-q: Qualifier\n\t-D: Delimiter\n\t-E: Encoding (utf8 or undefined)");
                            return;
                        // For "-s in.csv -d out.csv", i=0 reads args[1] and becomes 1, the loop
                        // step moves it to 2, and args[3] is read next.
                        case "-s":
                            // Double quotes are removed from file paths only; -q and -D values are
                            // kept exactly as given.
                            m.gSource = args[i + 1].Replace("\"", "");
                            i = (i + 1);
                            break;
                        case "-d":
                            m.gDest = args[i + 1].Replace("\"", "");
                            i = (i + 1);
                            break;
                        case "-p":
                            sParametersFile = args[i + 1].Replace("\"", "");
                            i = (i + 1);
                            break;
                        case "-q":
                            m.gQual = args[i + 1];
                            i = (i + 1);
                            break;
                        case "-D":
                            m.gDelimiter = args[i + 1];
                            i = (i + 1);
                            break;
                        case "-E":
                        case "-e":
                            sEnc = args[i + 1];
                            i = (i + 1);
                            break;

                    }

                }

                // The source and settings files must exist; the destination must be given and must
                // not be the source, which writing it would empty.
                if ((!(File.Exists(m.gSource))))
                {
                    WriteLine("Source File not valid...stopping");
                    return;
                }

                // A fresh mglobal is built here because cglobal.mglobal is assigned only on the
                // no-argument path.
                if (!(new mglobal().ValidateInput(m.gSource, m.gDest, false)))
                {
                    WriteLine("Destination File not valid...stopping");
                    return;
                }

                // If -p was never given, sParametersFile is still "" and File.Exists returns
                // false, so the run stops here.
                if ((!(File.Exists(sParametersFile))))
                {
                    WriteLine("Parameters File not valid...stopping");
                    return;
                }

                // Only "utf8" in any letter case selects UTF-8; a missing -E or any other value,
                // including "utf-8", gives code page 1252. The choice is set before the template
                // loads.
                if ((sEnc.ToLower() == "utf8"))
                {
                    mglobal.gEncoding = System.Text.Encoding.UTF8;
                }
                else
                {
                    mglobal.gEncoding = System.Text.Encoding.GetEncoding(1252);
                }

                m.LoadTemplate(sParametersFile);
                m.ProcessFile();

                if (IsWindows())
                {
                    WriteLine("Process has completed.\n");
                    WriteLine("");
                }
                m = null;
            }
        }

        /// <summary>
        /// On runtimes other than the .NET Framework each line becomes a modal message box that
        /// waits for the user.
        /// </summary>
        private static void WriteLine(string s)
        {
            if ((IsWindows()))
            {
                Console.WriteLine(s);
            }
            else
            {
                MessageBox.Show(s);
            }
        }

        /// <summary>
        /// Tests the runtime, not the operating system: typeof(object).GetType() is the runtime's
        /// own Type class, and only the name System.RuntimeType gives true.
        /// </summary>
        private static bool IsWindows()
        {
            string runtimeName;
            Type t = typeof(object).GetType();
            runtimeName = t.FullName;
            switch (runtimeName)
            {
                case "System.RuntimeType":
                    runtimeName = "Microsoft .NET Framework";
                    break;
                case "System.MonoType":
                    runtimeName = "Mono";
                    break;
                case "System.Reflection.ClrType":
                    runtimeName = "DotGNU Portable.NET";
                    break;
                default:
                    runtimeName = "Unknown (" + runtimeName + ")";
                    break;
            }
            if (runtimeName == "Microsoft .NET Framework")
            {
                return true;
            }
            return false;
        }

        private static void Application_ThreadException(object sender, System.Threading.ThreadExceptionEventArgs e)
        {

            string strMessage = MyException.DisplayMessage(e.Exception);
            MessageBox.Show(strMessage);
        }
    }
}

/*
 * Reads command-line switches and the value that follows a switch, sets the working directory to
 * the running program's folder, and launches a child process with redirected output. The
 * parameterless overloads search Environment.GetCommandLineArgs, whose first entry is the program
 * path, so that entry is compared too.
 */
using System;
using System.Linq;
using System.Diagnostics;

namespace ElraRel
{
    public class GetOptions
    {
        public static bool isOption(string option)
        {
            return isOption(Environment.GetCommandLineArgs(), option);
        }
        /// <summary>
        /// Returns true as soon as one entry compares equal to option, and false for an empty
        /// array.
        /// </summary>
        public static bool isOption(string[] options, string option)
        {
            for (int i = 0; i < options.Length; i++)
            {
                if (options[i].CompareTo(option) == 0)
                {
                    return true;
                }
            }
            return false;
        }

        public static String getOptions(string option)
        {
            return getOptions(Environment.GetCommandLineArgs(), option);
        }

        /// <summary>
        /// Returns the entry right after the first match. A match in the last slot is skipped, so
        /// an option that is absent or given last with no value yields "".
        /// </summary>
        public static String getOptions(string[] options, string option)
        {
            for (int i = 0; i < options.Length; i++)
            {
                if (options[i].CompareTo(option) == 0 && i < options.Length - 1)
                {
                    return options[i + 1];
                }
            }
            return "";
        }
        /// <summary>
        /// For "C:\apps\tool.exe" the directory becomes "C:\apps". A program path with no backslash
        /// leaves ".", which keeps the current directory.
        /// </summary>
        public static  void changeCurrentDir() {
            string[] args = Environment.GetCommandLineArgs();
            string programName = args[0];
            String directory = ".";
            if (args[0].Contains('\\')) {
                directory = programName.Substring(0, programName.LastIndexOf('\\'));
            }
            Debug.WriteLine("programName="+ programName);
            Debug.WriteLine("CurrentDirectory=" + directory);
            Environment.CurrentDirectory = directory;
        }
        /// <summary>
        /// UseShellExecute has to be false for output redirection to work. Start failures are only
        /// written to the debug output, so callers get no signal.
        /// </summary>
        public static void startProcess(String program, String arguments)
        {
            try
            {
                ProcessStartInfo startInfo = new ProcessStartInfo(program);
                Debug.WriteLine("s=" + program);
                startInfo.RedirectStandardOutput = true;
                startInfo.Arguments = arguments;
                startInfo.UseShellExecute = false;

                Process Process = Process.Start(startInfo);
                // The redirected output is drained, or a program that writes more than the pipe holds blocks.
                Process.BeginOutputReadLine();

            }
            catch (Exception ex)
            {
                Debug.WriteLine("Error DLL "+ex.Message);
            }
        }
    }
}

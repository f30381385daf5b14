/*
 * Parses the command line into a startup command and manages a Windows console for a GUI process.
 * Console output attaches to the parent's console, or allocates one, on first write. A shared flag
 * records this so FreeConsoleIfNeeded can release it. Parsing always frees the console on exit.
 */
using System;
using System.Runtime.InteropServices;
using HibernatingRhinos.Profiler.Client.Startup.Logic;

namespace HibernatingRhinos.Profiler.Client.Startup
{
    public class StartupParser
    {
        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern bool AttachConsole(int dwProcessId);

        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern bool AllocConsole();

        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern bool FreeConsole();
        
        /// <summary>
        /// Set by the first write and cleared by FreeConsoleIfNeeded, so the next write attaches
        /// again.
        /// </summary>
        private static bool wasAttachedToConsole;
        /// <summary>
        /// Left set after parsing so other code can read the parsed arguments.
        /// </summary>
        public static ProfArguments CurrentArguments;

        public static IStartupCommand ParseCommandLineArguments(string[] args)
        {
            try
            {
                CurrentArguments = new ProfArguments();

                // Parse errors are written through WriteLineToConsole. On failure the usage text
                // follows and the program exits.
                if (Parser.ParseArguments(args, CurrentArguments, WriteLineToConsole) == false)
                {
                    WriteLineToConsole(Parser.ArgumentsUsage(typeof(ProfArguments)));
                    return new ExitCommand();
                }

                // Checked in order: GuiMode wins over CmdLineMode, which wins over Shutdown. With
                // no mode set, the standard GUI starts.
                if (CurrentArguments.GuiMode) return new StandardGuiCommand();
                
                if (CurrentArguments.CmdLineMode)
                    return new CommandLineCommand(
                       CurrentArguments.SpecifiedPortOrDefaultPort, CurrentArguments.File, CurrentArguments.InputFile,
                        CurrentArguments.LicensePath, CurrentArguments.ReportFormat);
                if (CurrentArguments.Shutdown) return new ShutdownCommand(CurrentArguments.SpecifiedPortOrDefaultPort);

                return new StandardGuiCommand();
            }
            finally
            {
                // Runs on every return and on exceptions, so the console is never left attached
                // after parsing.
                FreeConsoleIfNeeded();
            }
        }

        public static void FreeConsoleIfNeeded()
        {
            if (wasAttachedToConsole == false)
                return;
            FreeConsole();
            wasAttachedToConsole = false;
        }

        public static void WriteLineToConsole(string message)
        {
            if (wasAttachedToConsole == false)
            {
                // -1 asks Windows for the parent process's console. If there is none, a new
                // console window is created. The leading blank line separates output from the
                // prompt text already there.
                if (AttachConsole(-1) == false)
                    AllocConsole();
                wasAttachedToConsole = true;
                Console.WriteLine();
            }
            Console.WriteLine(message);
        }

        /// <summary>
        /// Same attach logic as WriteLineToConsole, but writes without a line break.
        /// </summary>
        public static void WriteToConsole(string message)
        {
            if (wasAttachedToConsole == false)
            {
                if (AttachConsole(-1) == false)
                    AllocConsole();
                wasAttachedToConsole = true;
                Console.WriteLine();
            }
            Console.Write(message);
        }
    }
}

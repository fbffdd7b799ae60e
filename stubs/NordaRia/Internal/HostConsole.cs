// Stand-in for the CAD host (not rebuilt): the host's command line (typed input, queued input, messages, commands) and main window.
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Windows.Forms;

[assembly: InternalsVisibleTo("NordaRiaHost")]

namespace NordaRia.Internal
{
    internal static class HostConsole
    {
        private static readonly LinkedList<string> typed = new LinkedList<string>();
        private static readonly LinkedList<string> queued = new LinkedList<string>();
        private static bool eof;
        private static readonly Dictionary<string, Action> commands = new Dictionary<string, Action>(StringComparer.OrdinalIgnoreCase);

        /// <summary>Echo typed answers after their prompt (input from a file or pipe is not shown by a terminal).</summary>
        internal static bool Echo = Console.IsInputRedirected;

        internal static bool EndOfInput { get { lock (typed) return eof && typed.Count == 0 && queued.Count == 0; } }

        private static bool atLineStart = true;
        private static readonly object writing = new object();

        /// <summary>Writes to the command line; a leading newline at the start of a line adds no empty line.</summary>
        internal static void Write(string text)
        {
            lock (writing)
            {
                if (atLineStart && text.StartsWith("\n"))
                    text = text.Substring(1);
                if (text.Length == 0)
                    return;
                Console.Out.Write(text);
                Console.Out.Flush();
                atLineStart = text.EndsWith("\n");
            }
        }

        internal static void StartReading(TextReader reader)
        {
            Thread thread = new Thread(() =>
            {
                string line;
                while ((line = reader.ReadLine()) != null)
                    lock (typed) typed.AddLast(line);
                lock (typed) eof = true;
            });
            thread.IsBackground = true;
            thread.Start();
        }

        /// <summary>Queues text as input ahead of the typed lines; each space or newline is an Enter.</summary>
        internal static void Queue(string text)
        {
            string[] items = text.Replace("\r", "").Split(' ', '\n');
            int count = items.Length > 1 && items[items.Length - 1].Length == 0 ? items.Length - 1 : items.Length;
            for (int i = 0; i < count; i++)
                QueueLine(items[i], false);
        }

        internal static void QueueLine(string line, bool first)
        {
            lock (typed)
            {
                if (first)
                    queued.AddFirst(line);
                else
                    queued.AddLast(line);
            }
        }

        /// <summary>The next input line without taking it; false when none is there yet.</summary>
        internal static bool TryPeek(out string line)
        {
            lock (typed)
            {
                LinkedList<string> list = queued.Count > 0 ? queued : typed;
                line = list.Count > 0 ? list.First.Value : null;
                return line != null;
            }
        }

        /// <summary>Takes the next input line, pumping window messages while waiting; null at the end of the input.</summary>
        internal static string ReadLine()
        {
            Reading++;
            try
            {
                return TakeLine();
            }
            finally
            {
                Reading--;
            }
        }

        internal static DateTime LastRead { get; private set; } = DateTime.Now;

        /// <summary>How many reads wait for input now (prompts and dialogs nest).</summary>
        internal static int Reading { get; private set; }

        private static string TakeLine()
        {
            while (true)
            {
                lock (typed)
                {
                    LinkedList<string> list = queued.Count > 0 ? queued : typed;
                    if (list.Count > 0)
                    {
                        string line = list.First.Value;
                        list.RemoveFirst();
                        LastRead = DateTime.Now;
                        if (Echo || list == queued)
                            Write(line + "\n");
                        atLineStart = true;
                        return line;
                    }
                    if (eof)
                        return null;
                }
                System.Windows.Forms.Application.DoEvents();
                Thread.Sleep(10);
            }
        }

        internal static void AddCommand(string name, Action action)
        {
            commands[name] = action;
        }

        internal static string CommandName(string input)
        {
            return input.Trim().TrimStart('.', '_', '-', '\'');
        }

        internal static bool IsCommand(string input)
        {
            return commands.ContainsKey(CommandName(input));
        }

        /// <summary>Runs a registered command; messages the user when the name is unknown.</summary>
        internal static bool RunCommand(string input)
        {
            Action action;
            if (!commands.TryGetValue(CommandName(input), out action))
            {
                Write("Unknown command \"" + input.Trim() + "\".\n");
                return false;
            }
            try
            {
                action();
            }
            catch (Exception ex)
            {
                Write("\n" + ex + "\n");
            }
            return true;
        }
    }

    internal static class HostWindow
    {
        private static Form form;

        /// <summary>The host's main window, made on first use on the calling (UI) thread.</summary>
        internal static Form Form => form ?? (form = new Form { Name = "MainWindow", Text = "NordaRia" });
    }
}

// Replacement for the maker's build library: sends what is written to System.Console on to the engine log.
using System;
using System.IO;
using System.Text;
using UnityEngine;

namespace LANNOLIX.Build
{
    public static class UnitySystemConsoleRedirector
    {
        private static TextWriter original;

        public static void Redirect()
        {
            if (original != null)
                return;
            original = Console.Out;
            Console.SetOut(new LogWriter());
        }

        private sealed class LogWriter : TextWriter
        {
            [ThreadStatic] private static bool logging;
            private readonly StringBuilder line = new StringBuilder();

            public override Encoding Encoding => Encoding.UTF8;

            public override void Write(char value)
            {
                if (logging)
                {
                    original.Write(value);
                    return;
                }
                if (value == '\n')
                {
                    string text = line.ToString().TrimEnd('\r');
                    line.Clear();
                    logging = true;
                    try
                    {
                        Debug.Log(text);
                    }
                    finally
                    {
                        logging = false;
                    }
                }
                else
                {
                    line.Append(value);
                }
            }
        }
    }
}

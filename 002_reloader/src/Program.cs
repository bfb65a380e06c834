/*
 * Runs each existing file named after a "-u" argument one at a time, waiting for each to finish,
 * then pauses half a second and starts WinPos.exe. The "number;number" first argument, if given,
 * is passed through to WinPos.exe unchanged.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Text.RegularExpressions;
using System.Threading;

namespace reloader
{
    class Program
    {
        static void Main()
        {
            int pid = 0;
            string txt = string.Empty;
            string[] cargs = Environment.GetCommandLineArgs();
            bool sp_args = false;

            if (cargs.Length > 1)
            {
                // The pattern accepts only digits, one semicolon and digits, e.g. "1234;5"; \z
                // also rejects a trailing newline.
                Match pidtest = Regex.Match(cargs[1], @"^\d+;\d+\z");
                sp_args = pidtest.Success;

                if (!sp_args && string.Equals(cargs[1], "-u") && cargs.Length > 2)
                {
                    List<string> file_names = new List<string>();
                    // Paths that don't exist are dropped silently, so the "i/N" progress counts
                    // cover only existing files.
                    for (int i = 2; i < cargs.Length; ++i)
                    {
                        if (File.Exists(cargs[i]))
                        {
                            file_names.Add(cargs[i]);
                        }
                    }

                    for (int i = 0; i < file_names.Count; ++i)
                    {
                        Console.WriteLine($"Установка драйвера {i + 1}/{file_names.Count}...");
                        Process proc = new Process();
                        ProcessStartInfo start_info = new ProcessStartInfo();
                        start_info.FileName = file_names[i];
                        proc.StartInfo = start_info;
                        try
                        {
                            proc.Start();
                            // Waiting here makes the installers run strictly one after another.
                            proc.WaitForExit();
                            Console.WriteLine($"Установка драйвера {i + 1}/{file_names.Count} завершена");
                        }
                        catch (Exception e)
                        {
                            // A file that fails to start is reported, and the loop goes on with
                            // the next one.
                            Console.WriteLine("Ошибка при установке драйвера: " + e.Message);
                        }
                    }
                }
            }

            if (sp_args)
            {
                string[] args = cargs[1].Split(';');
                // A digit run beyond Int32 range makes int.Parse throw OverflowException.
                pid = int.Parse(args[0]);
                txt = args[1];
            }

            Thread.Sleep(500);

            // Without a matching argument, pid and txt keep their defaults, so the argument passed
            // is "0;".
            Process.Start("WinPos.exe", $"{pid};{txt}");
        }
    }
}

/*
 * Runs an update through Updater.Update against this executable's own folder, then starts
 * PurpleNet.exe from that folder whatever the outcome. If the update returns false or throws, a
 * message box first shows the arguments and domain details, plus the exception text when one was
 * thrown.
 */
using System;
using System.Windows;
using TinyUpdater;

namespace PurpleUpdater
{
    class Program
    {

        static void Main(string[] args)
        {
            var currentApp = AppDomain.CurrentDomain;

            string message = string.Empty;

            // Each argument goes on its own line, so every diagnostic box begins with the command
            // line.
            for (int i = 0; i < args.Length; i++)
            {
                message += args[i] + "\n";
            }

            try
            {
                // With no arguments, args[0] throws IndexOutOfRangeException, which the catch
                // block handles. TrimEnd turns "C:\App\" into "C:\App".
                if (Updater.Update(args[0], currentApp.BaseDirectory.TrimEnd('\\'), true))
                {
                    System.Diagnostics.Process.Start(AppDomain.CurrentDomain.BaseDirectory.TrimEnd('\\') + "\\PurpleNet.exe");
                }
                else
                {
                    // The directory and domain name appear both trimmed and raw.
                    message += currentApp.BaseDirectory.TrimEnd('\\') + "\n";
                    message += currentApp.BaseDirectory + "\n";
                    message += currentApp.RelativeSearchPath + "\n";
                    message += currentApp.FriendlyName.TrimEnd('\\') + "\n";
                    message += currentApp.FriendlyName + "\n";
                    MessageBox.Show(message);

                    System.Diagnostics.Process.Start(AppDomain.CurrentDomain.BaseDirectory.TrimEnd('\\') + "\\PurpleNet.exe");
                }
            }
            catch (Exception ex)
            {
                // The exception text precedes the same directory details.
                message += ex.ToString() + "\n";
                message += currentApp.BaseDirectory.TrimEnd('\\') + "\n";
                message += currentApp.BaseDirectory + "\n";
                message += currentApp.RelativeSearchPath + "\n";
                message += currentApp.FriendlyName.TrimEnd('\\') + "\n";
                message += currentApp.FriendlyName + "\n";
                MessageBox.Show(message);

                System.Diagnostics.Process.Start(AppDomain.CurrentDomain.BaseDirectory.TrimEnd('\\') + "\\PurpleNet.exe");
            }

        }
    }
}

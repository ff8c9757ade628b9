/*
 * Allows one launcher at a time: startup tries a named mutex without waiting and exits when
 * another instance holds it.
 */
using System;
using System.Threading;
using System.Windows;

namespace JalleLor
{
    public partial class App : Application
    {
        private static readonly Mutex mutex = new Mutex(false, "Teldadex Launcher");

        protected override void OnStartup(StartupEventArgs e)
        {
            //Запущен другой лаунчер
            if(!mutex.WaitOne(0))
            {
                Environment.Exit(0);
            }
            base.OnStartup(e);
        }

        public static void ReleaseMutex()
        {
            // Only the thread that took the mutex in OnStartup may release it.
            mutex.ReleaseMutex();
        }
    }
}

/*
 * Starts the launcher: creates the WPF application, loads the launcher config from the
 * executable's folder and runs the main window until it closes; any exception while starting or
 * running is shown in an error box.
 */
using System;
using System.Windows;

namespace LanroFen
{
    // Ponto de entrada do launcher.
    public static class Program
    {
        /// <summary>
        /// WPF needs its UI thread to be a single-threaded apartment.
        /// </summary>
        [STAThread]
        public static void Main()
        {
            string baseDir = AppDomain.CurrentDomain.BaseDirectory;

            try
            {
                var app = new Application();
                var config = LauncherConfig.Load(baseDir);
                var win = new MainWindow(baseDir, config);
                app.Run(win);
            }
            catch (Exception ex)
            {
                // Em caso de falha fatal, mostra uma caixa nativa ao invés de
                // deixar o processo silencioso ou abrir um console.
                MessageBox.Show("Erro ao iniciar o launcher:\n" + ex.Message,
                    "LanroFen", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }
    }
}

/*
 * Starts the application on an STA thread, which the COM objects created by MainForm are used
 * from, and runs MainForm until it closes.
 */
namespace DShowPlay
{
    using System;
    using System.Windows.Forms;

    /// <summary>
    /// メインプログラム
    /// </summary>
    static class Program
    {
        /// <summary>
        /// メインメソッド
        /// </summary>
        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(new MainForm());
        }
    }
}

/*
 * Enables visual styles and runs the main form on an STA thread until that form closes.
 */
namespace Evvilix.Installation
{
    using System;
    using System.Windows.Forms;

    public class Program
    {
        [STAThread]
        public static void Main(string[] args)
        {
            Application.EnableVisualStyles();
            Application.DoEvents();

            Application.Run(new FormMain());
        }
    }
}

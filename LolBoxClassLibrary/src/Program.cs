/*
 * Runs a MainForm built from the first four command-line arguments on an STA thread.
 */
using System;
using System.Windows.Forms;

namespace LolBoxClassLibrary
{
    static class Program
    {
        [STAThread]
        static void Main(string[] args)
        {
            Application.Run(new MainForm(args[0], args[1], args[2], args[3]));
        }
    }
}

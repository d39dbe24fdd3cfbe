/*
 * Starts the recog form. When two or more arguments are given, the first two become its source and
 * destination paths; otherwise those fields keep whatever values Form1 gives them.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using SoltaRix.Helpers.CmOCR;

namespace recog
{
    static class Program
    {
        [STAThread]
        static void Main(string[] args)
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Form1 f = new Form1();
            if (args.Count() > 1)
            {
                f.srcPath = args[0];
                f.dstPath = args[1];
            }
            Application.Run(f);
        }
    }
}

using System;
using System.Windows.Forms;

namespace Dranotra
{
    static class Program
    {
        /// <summary>
        /// No argument opens the plugin converter; "images DIR" and "mapinfo DIR" open the banner
        /// image and map info windows on that folder.
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);

            if (args.Length == 2 && args[0] == "images")
                Application.Run(new ImgForm(args[1]));
            else if (args.Length == 2 && args[0] == "mapinfo")
                Application.Run(new MapInfoForm(args[1]));
            else
                Application.Run(new PluginConverter());
        }
    }
}

// Stand-in for the phone's shell: `PhoneHost [script] [--token NAME]` starts SocialServer and the app, then runs commands.
using System;
using System.IO;

namespace PhoneHost
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            string script = null;
            string query = null;
            for (int i = 0; i < args.Length; i++)
            {
                if (args[i] == "--token" && i + 1 < args.Length)
                {
                    // The phone adds this token query itself when it opens the app from a picture;
                    // here it comes from the command line.
                    query = "?token=" + args[++i];
                }
                else
                {
                    script = args[i];
                }
            }

            SocialServer.Server.UseProxy(SocialServer.Server.Start());
            string appFolder = Path.GetDirectoryName(typeof(FaceMASK.App).Assembly.Location);
            var driver = new Driver(Path.Combine(appFolder, "Properties", "WMAppManifest.xml"), typeof(FaceMASK.App).Assembly);
            driver.Start(query);
            TextReader input = script == null ? Console.In : File.OpenText(script);
            string line;
            while ((line = input.ReadLine()) != null)
            {
                try
                {
                    string shown = driver.Run(line);
                    if (shown.Length > 0)
                    {
                        Console.WriteLine(shown.TrimEnd());
                    }
                }
                catch (Exception ex)
                {
                    Console.WriteLine("error: " + ex.Message);
                    if (script != null)
                    {
                        return 1;
                    }
                }
            }

            return 0;
        }
    }
}

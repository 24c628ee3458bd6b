// Part of the PipeConnector replacement (see PipeClient.cs).
using System;
using System.IO;

namespace PipeConnector
{
    public static class Settings
    {
        public static int DisplayRate = 50;
        public static int WindowLenght = 10;

        /// <summary>
        /// Reads "DisplayRate=…" and "WindowLenght=…" lines from PipeConnector.ini beside the
        /// program, when there is one.
        /// </summary>
        public static void Read()
        {
            string file = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "PipeConnector.ini");
            if (!File.Exists(file))
                return;
            foreach (string line in File.ReadAllLines(file))
            {
                string[] pair = line.Split('=');
                if (pair[0].Trim() == "DisplayRate")
                    DisplayRate = int.Parse(pair[1]);
                else if (pair[0].Trim() == "WindowLenght")
                    WindowLenght = int.Parse(pair[1]);
            }
        }
    }
}

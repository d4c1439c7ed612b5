// Stand-in for the phone's screen for what the shell shows outside the app (message boxes, vibration, tasks): one line each.
using System;
using System.Collections.Generic;

namespace WindowsPhone.Host
{
    public static class PhoneOutput
    {
        private static readonly List<string> Written = new List<string>();

        /// <summary>
        /// Every line written since the last Clear, oldest first.
        /// </summary>
        public static IList<string> Lines
        {
            get
            {
                lock (Written)
                {
                    return Written.ToArray();
                }
            }
        }

        /// <summary>
        /// When false, lines are only kept, not printed (tests).
        /// </summary>
        public static bool Echo { get; set; } = true;

        public static void Write(string line)
        {
            lock (Written)
            {
                Written.Add(line);
            }

            if (Echo)
            {
                Console.WriteLine(line);
            }
        }

        public static void Clear()
        {
            lock (Written)
            {
                Written.Clear();
            }
        }
    }
}

// Stand-in for Fabric Crashlytics: keeps each custom exception record and writes it to standard error.
using System;
using System.Collections.Generic;

namespace Fabric.Crashlytics
{
    public static class Crashlytics
    {
        public static List<string> Records = new List<string>();

        public static void RecordCustomException(string name, string reason, string stackTrace)
        {
            string r = name + ": " + reason;
            lock (Records) Records.Add(r);
            Console.Error.WriteLine("Crashlytics " + r);
        }
    }
}

using System;
using System.Collections.Generic;
using System.Reflection;
using NStorage;

namespace ReadNodf
{
    /// <summary>
    /// Reads the NODF file named on the command line as NStorage Reader does, and prints what it holds.
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length != 1)
            {
                Console.WriteLine("Usage: ReadNodf.exe <NODF file>");
                return 2;
            }

            // the reader loads the sample types the same way, so that their names resolve
            Assembly.Load("TestClasses");

            FileSerializer s = new FileSerializer(FormatAttributes.DefaultFormat, args[0]);
            if (!s.PrepareDeserialization())
            {
                Console.WriteLine("Not a NODF file: " + args[0]);
                return 1;
            }
            bool done = s.Deserialize();

            Console.WriteLine("Root: " + (s.Root == null ? "NULL" : s.Root.GetType().FullName));
            Console.WriteLine();
            Console.WriteLine("Items:");
            Console.Write(BaseObjectDataItem.PrintList(s.ReadStructure.Items));
            Console.WriteLine();
            List<BaseObjectDataItem> errors = s.GetErrorInformation();
            if (errors == null || errors.Count == 0)
            {
                Console.WriteLine("Errors: none");
            }
            else
            {
                Console.WriteLine("Errors:");
                Console.Write(BaseObjectDataItem.PrintList(errors));
            }

            return done ? 0 : 1;
        }
    }
}

using System;
using System.IO;
using TELBEZO.SYTAREX.Security;

namespace TELBEZO.Example
{
    /// <summary>
    /// Plays the host's part for each job: one command a job, see README.md.
    /// </summary>
    static class Program
    {
        static int Main(string[] args)
        {
            if (args.Length == 0)
            {
                Console.Error.WriteLine("usage: digest-add|digest-verify FILE KEY XPATH | tikey TEXT");
                return 2;
            }
            IEnhancedDigest digest = new EnhancedDigest();
            switch (args[0])
            {
                case "digest-add":
                    Console.WriteLine(digest.AddDigest(File.ReadAllText(args[1]), args[2], args[3]));
                    return 0;
                case "digest-verify":
                    Console.WriteLine(digest.VerifyDigest(File.ReadAllText(args[1]), args[2], args[3]));
                    return 0;
                case "tikey":
                    Console.WriteLine(digest.CreateTIKey(args[1]));
                    return 0;
            }
            Console.Error.WriteLine("unknown command: " + args[0]);
            return 2;
        }
    }
}

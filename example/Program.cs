using System;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Microsoft.Win32;
using TELBEZO.SYTAREX.OverlapEngine;
using TELBEZO.SYTAREX.Security;

namespace TELBEZO.Example
{
    /// <summary>
    /// Plays the host's part for each job: one command a job, see README.md.
    /// </summary>
    static class Program
    {
        [STAThread]
        static int Main(string[] args)
        {
            if (args.Length == 0)
            {
                Console.Error.WriteLine("usage: digest-add|digest-verify FILE KEY XPATH | tikey TEXT | display FILE | register | unregister");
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
                case "display":
                    Display(File.ReadAllText(args[1]));
                    return 0;
                case "register":
                    Register(typeof(ComRegisterFunctionAttribute));
                    return 0;
                case "unregister":
                    Register(typeof(ComUnregisterFunctionAttribute));
                    return 0;
            }
            Console.Error.WriteLine("unknown command: " + args[0]);
            return 2;
        }

        /// <summary>
        /// Hosts the control in a form and hands it the status, as a hosting program does.
        /// </summary>
        static void Display(string overlapStatusXml)
        {
            Form form = new Form();
            form.Text = "SchedulerDisplay";
            form.ClientSize = new System.Drawing.Size(824, 300);
            SchedulerDisplay display = new SchedulerDisplay();
            display.Dock = DockStyle.Fill;
            form.Controls.Add(display);
            display.OverlapStatusXml = overlapStatusXml;
            Application.Run(form);
        }

        /// <summary>
        /// Does regasm's part: calls the control's static method marked with the given attribute,
        /// then prints the keys found under its CLSID.
        /// </summary>
        static void Register(Type attribute)
        {
            Type type = typeof(SchedulerDisplay);
            foreach (MethodInfo m in type.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic))
            {
                if (m.IsDefined(attribute, false))
                    m.Invoke(null, new object[] { type });
            }
            string clsid = @"CLSID\" + type.GUID.ToString("B");
            using (RegistryKey key = Registry.ClassesRoot.OpenSubKey(clsid))
            {
                Console.WriteLine("HKEY_CLASSES_ROOT\\" + clsid);
                foreach (string name in key == null ? new string[0] : key.GetSubKeyNames())
                {
                    using (RegistryKey sub = key.OpenSubKey(name))
                        Console.WriteLine("  " + name + " = " + sub.GetValue(""));
                }
            }
        }
    }
}

// Stand-in for the zenroTro library COM server: User_Atoms_Names gives the names of the library's
// user atoms, one a line in UserAtoms.txt beside the assembly. It is a COM object to the runtime.
using System;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;

namespace zenroTro
{
    [ComImport, Guid("7D2E9A41-3B6C-4F8E-A5D1-0C9B8E7F6A52")]
    public class clsLibraryClassCom
    {
    }

    public class clsLibraryClass : clsLibraryClassCom
    {
        static clsLibraryClass()
        {
            ExtensibleClassFactory.RegisterObjectCreationCallback(outer => Marshal.GetIUnknownForObject(new object()));
        }

        public object User_Atoms_Names()
        {
            string directory = Path.GetDirectoryName(new Uri(Assembly.GetExecutingAssembly().CodeBase).LocalPath);
            return File.ReadAllLines(Path.Combine(directory, "UserAtoms.txt"));
        }
    }
}

/*
 * Classifies an atom element as Supported, Unsupported or PAL by the name prefix of its value
 * attribute, and returns the enum name as a string; the static constructor fills both name lists
 * once, before the first classification.
 */
using System;
using System.Collections;
using System.Linq;
using System.Xml;
using System.Runtime.InteropServices;
using zenroTro;

namespace TELBEZO.SYTAREX.Overlap
{
    static class CustomAtoms
    {
        public static String GetAtomType(XmlNode atom)
        {
            String atomText = atom.Attributes.GetNamedItem("value").Value;
            String type = "";
            foreach (String atomName in supportedAtoms)
            {
                // Matching on the name plus "(" stops a name from matching a longer one:
                // "SET_BUSY_X(..." does not start with "SET_BUSY(".
                if (atomText.StartsWith(atomName + "("))
                {
                    type = AtomType.Supported.ToString();
                    break;
                }
            }
            // The supported list is checked first, so a name found in both lists counts as
            // Supported; a name in neither list falls back to PAL.
            if (type.Length == 0)
            {
                foreach (String atomName in unsupportedAtoms)
                {
                    if (atomText.StartsWith(atomName + "("))
                    {
                        type = AtomType.Unsupported.ToString();
                        break;
                    }
                }
            }
            if (type.Length == 0) type = AtomType.PAL.ToString();
            return type;
        }

        static ArrayList supportedAtoms;
        static ArrayList unsupportedAtoms;

        static CustomAtoms()
        {
            supportedAtoms = new ArrayList();
            unsupportedAtoms = new ArrayList();

            supportedAtoms.Add("SET_BUSY");
            supportedAtoms.Add("SET_INJECTED");
            supportedAtoms.Add("WAIT_OVL");

            // Populate the unsupported atom array with the names of all the 
            // user atoms that are not supported.
            clsLibraryClass pal = new clsLibraryClass();
            // The user atom names come from the COM library object, which is released right after
            // this call; names already in the supported list are skipped.
            object[] userAtoms = (object[])pal.User_Atoms_Names();
            Marshal.FinalReleaseComObject(pal);
            foreach (object obj in userAtoms)
            {
                string name = (string)obj;
                if (supportedAtoms.Contains(name) == false)
                {
                    unsupportedAtoms.Add(name);
                }
            }
        }
    }
}

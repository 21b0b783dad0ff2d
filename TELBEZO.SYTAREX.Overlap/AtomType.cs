/*
 * Small enumerations shared across the overlap code, from atom kinds to driver owners.
 */
using DRASAREX.Debugging;

namespace TELBEZO.SYTAREX.Overlap
{
    internal enum AtomType
    {
        PAL = 0,
        Supported = 1,
        /// <summary>
        /// MethodResources compares an atom's Type attribute text with this member's name, so
        /// renaming it changes which atoms are skipped.
        /// </summary>
        Unsupported = 2
    }

    internal enum MethodType
    {
        None = 0,
        Normal = 1,
        Timing = 2,
        Overlap = 3
    }

    internal enum LastErrorOffset
    {
        Status = 1000,
        Error = 2000,
        Tim = 3000,
        Rose = 4000
    }

    internal enum DriverType
    {
        None = 0,
        SDD = 1,
        PALplus = 2
    }

    internal enum DriverOwner
    {
        None = 0,
        MainEngine = 1,
        Tim = 2,
        Rose = 3,
        Core = 4
    }
}

using System;
using System.Linq;
using System.Xml;

namespace TELBEZO.SYTAREX.Overlap
{
    /// <summary>
    /// Accessor over one ATOM node. Offset, Duration and InjectDuration can each be set once, and
    /// the Duration slot then moves to the next empty one.
    /// </summary>
    class ActionBlockListAtom
    {
        private const string ActionBlockOffset = "ActionBlock[@Property=\"Offset\"]/@Value";
        private const string ActionBlockResourceOffset = "ActionBlock[@Property=\"Offset\" and @Type=\"Resource\"]/@Value";

        private const string ActionBlockDuration = "ActionBlock[@Property=\"Duration\"]/@Value";
        private const string ActionBlockEmptyDuration = "ActionBlock[@Property=\"Duration\" and @Value=\"\"]/@Value";
        private const string ActionBlockResourceDuration = "ActionBlock[@Property=\"Duration\" and @Type=\"Resource\"]/@Value";
        private const string ActionBlockInjectDuration = "ActionBlock[@Property=\"InjectDuration\"]/@Value";

        private XmlNode localAtom;
        private XmlNode duration;
        private XmlNode offset;
        private XmlNode injectDuration;

        private AtomType type;

        public ActionBlockListAtom(XmlNode atom)
        {
            this.localAtom = atom;
            offset = localAtom.SelectSingleNode(ActionBlockOffset);
            duration = localAtom.SelectSingleNode(ActionBlockDuration);
            injectDuration = localAtom.SelectSingleNode(ActionBlockInjectDuration);

            // An atom with no Type attribute keeps the default enum value; any unknown value
            // throws.
            XmlNode attribute = localAtom.SelectSingleNode("@Type");
            if (attribute != null)
            {
                switch (attribute.Value)
                {
                    case "PAL":
                        this.type = AtomType.PAL;
                        break;
                    case "Supported":
                        this.type = AtomType.Supported;
                        break;
                    case "Unsupported":
                        this.type = AtomType.Unsupported;
                        break;
                    default:
                        throw new ApplicationException("Missing Atom type value in ActionBlockList info.");
                }
            }
        }

        public AtomType Type
        {
            get
            {
                return type;
            }
        }

        public string AtomValue()
        {
            string atomValue = localAtom.Attributes.GetNamedItem("value").Value;
            // The resource-index placeholder is shown as "1", which changes only the returned text
            // and not the stored value.
            return atomValue.Replace("SL.OVL.ResourceIndex", "1");
        }

        public void SetAtomValue(string atomValue)
        {
            localAtom.Attributes.GetNamedItem("value").Value = atomValue;
        }

        /// <summary>
        /// This method sets the offset for the atom.  The offset is the atom bus or action block open time.
        /// </summary>
        /// <param name="value"></param>
        public void SetOffset(string value)
        {
            // After a successful set the slot is cleared, so a second call throws unless the reset
            // overload is used.
            if (offset == null)
            {
                throw new ApplicationException("Offset is not present for this atom or has already been set.");
            }

            offset.Value = value;

            // For transport vial atoms, we need to set the resource actionblock open.
            if (this.IsTransportVial())
            {
                // Reuses the offset field for the Resource block, and then clears it either way.
                offset = localAtom.SelectSingleNode(ActionBlockResourceOffset);
                if (offset != null)
                {
                    offset.Value = value;
                } // if ( offset != null )
            }

            offset = null;
        }

        public void SetOffset(string value, bool reset)
        {
            if (offset == null)
            {
                // Reset finds the first Offset again, so its value can be overwritten.
                if (reset == true)
                {
                    offset = localAtom.SelectSingleNode(ActionBlockOffset);
                }
            }
            this.SetOffset(value);
        }

        private bool IsTransportVial()
        {
            return localAtom.OuterXml.Contains("TRANSP_VIAL");
        }

        /// <summary>
        /// This method sets the duration for the atom.  The duration for an atom is the atom  bus or action block close time
        /// </summary>
        /// <param name="value"></param>
        public void SetDuration(string value)
        {
            if (duration == null)
            {
                throw new ApplicationException("Duration is not present for this atom or has already been set.");
            }

            duration.Value = value;

            // For transport vial atoms, we need to set the resource actionblock close.
            if (this.IsTransportVial())
            {
                // Writes the same close time into the Resource Duration.
                XmlNode resourceDuration = localAtom.SelectSingleNode(ActionBlockResourceDuration);
                if (resourceDuration != null)
                {
                    resourceDuration.Value = value;
                } // if ( resourceDuration != null )
            }

            // We need to ensure that we don't set the duration of any of the parent atoms.
            // Do this by looking for ActionBlocks for this atom that have no duration.  Since we 
            // are looking to set the duration of the child action blocks then we start with the greatest 
            // index attribute and work our way down.  If there are other duration attributes with a non-emtpy
            // string value we ignore them.
            XmlNodeList durations = localAtom.SelectNodes(ActionBlockEmptyDuration);
            if (durations.Count > 0)
            {
                duration = durations.Item(durations.Count - 1);
            }
            else
            {
                duration = null;
            }
        }

        public void SetInjectDuration(string value)
        {
            if (injectDuration == null)
            {
                throw new ApplicationException("InjectDuration is not present for this atom or has already been set.");
            }

            // Set once only; after this call HasOpenActionBlock is not affected but a repeat call
            // throws.
            injectDuration.Value = value;
            injectDuration = null;
        }

        public bool HasOpenActionBlock
        {
            get
            {
                return offset != null;
            }
        }

        public bool HasCloseActionBlock
        {
            get
            {
                return duration != null;
            }
        }

        public string GetParameterValue(int index)
        {
            char[] delims = new char[] { '(', ',', ')' };
            string[] parts = AtomValue().Split(delims);
            // Part 0 is the atom name, so parameters start at index 1.
            if (index < parts.GetLowerBound(0) || index > parts.GetUpperBound(0))
            {
                throw new ArgumentOutOfRangeException("index", String.Format("index must be a number between {0} and {1}", parts.GetLowerBound(0), parts.GetUpperBound(0)));
            }

            return parts[index];
        }
    }
}

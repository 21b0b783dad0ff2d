using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml;
using System.Collections;
using System.Globalization;
using System.Xml.XPath;

namespace TELBEZO.SYTAREX.Overlap
{
    /// <summary>
    /// Wraps an ATOMS XML document and adds typed ActionBlock children to each ATOM, giving open
    /// and close timing slots.
    /// </summary>
    internal class AtomList : IEnumerable<ActionBlockListAtom>
    {
        private XmlDocument actionBlockList;
        private XmlNodeList atoms;

        public AtomList(string atomList)
        {
            actionBlockList = new XmlDocument();
            // With no resolver, external entities and DTDs in the input are not fetched.
            actionBlockList.XmlResolver = null;
            actionBlockList.LoadXml(atomList);

            // Blocks are built at construction time, so every atom has a Type attribute before it
            // is enumerated.
            this.CreateActionBlockList();
        }

        private void SetType(XmlNode atom)
        {
            XmlAttribute attr = actionBlockList.CreateAttribute("Type");
            attr.Value = CustomAtoms.GetAtomType(atom);
            atom.Attributes.Append(attr);

        }

        /// <summary>
        /// Walks the atoms in order and assigns increasing block indexes. Each Offset (open) block
        /// is paired with a Duration (close) block by the same Index.
        /// </summary>
        private void CreateActionBlockList()
        {
            // Get a nodelist of the ATOM elements.
            atoms = actionBlockList.SelectNodes("/ATOMS/ATOM");
            if (atoms != null)
            {
                // Index 0 is kept for the opening PAL block, which is closed on the last atom. New
                // indexes start at 1.
                int actionBlockIndex = -1;
                int currentActionBlockIndex = -1;
                int transportVialToAtomActionBlockIndex = -1;
                // When true, the next atom that is not the last one opens a new PAL block.
                bool first = false;

                for (int i = 0; i < atoms.Count; i++)
                {
                    XmlNode atom = atoms.Item(i);

                    SetType(atom);

                    // If this is the first ATOM then setup the ActionBlockIndex for the PAL.
                    if (i == 0)
                    {
                        actionBlockIndex = 1;
                        currentActionBlockIndex = 0;
                        transportVialToAtomActionBlockIndex = 0;
                        first = true;
                    }

                    // The last atom is handled only here, so a WAIT_OVL there does not reopen a
                    // block, and a TRANSP_VIAL "to" there opens nothing.
                    if (i == atoms.Count - 1)
                    {
                        // If this is the last ATOM then close the ActionBlock for the CurrentActionBlockIndex
                        //                                            and for the InjectDuration on SetBusy atoms
                        //                                            and for the Resource on the TransportVial TO atom
                        //                                            and for the ActionBlockIndex of zero PAL.

                        // Close the ActionBlock for the SetBusy atom and the InjectDuration if there was one on the last atom.
                        if (IsSetBusy(atom))
                        {
                            // SET_BUSY gets its own Instrument block, opened and closed on the
                            // same atom, plus an empty InjectDuration slot.
                            CreateOpenActionBlock(atom, actionBlockIndex, "Instrument");
                            CreateCloseActionBlock(atom, actionBlockIndex, "Instrument");
                            CreateInjectDuration(atom, actionBlockIndex, "Instrument");
                        }

                        // Close the ActionBlock for the Resource on the TransportVial TO atom if there was one on the last atom.
                        if (IsTransportVialFrom(atom))
                        {
                            // Closes the Resource block opened by the last TRANSP_VIAL "to"; if
                            // none was opened it closes index 0.
                            CreateCloseActionBlock(atom, transportVialToAtomActionBlockIndex, "Resource");
                        }

                        // Close the ActionBlock for the CurrentActionBlockIndex.
                        CreateCloseActionBlock(atom, currentActionBlockIndex, "PAL");
                    }
                    else
                    {
                        // If the list has only one atom, no PAL block is ever opened, but index 0
                        // is still closed.
                        if (first)
                        {
                            // Open the ActionBlock for the CurrentActionBlockIndex.
                            CreateOpenActionBlock(atom, actionBlockIndex, "PAL");

                            // Records the open PAL index so a later WAIT_OVL or the final atom
                            // closes this same block.
                            currentActionBlockIndex = actionBlockIndex;
                            actionBlockIndex++;

                            first = false;
                        }

                        // WAIT_OVL ends the current PAL block, and the following atom starts a new
                        // one.
                        if (IsWaitOVL(atom))
                        {
                            // Close the ActionBlock for the CurrentActionBlockIndex.
                            CreateCloseActionBlock(atom, currentActionBlockIndex, "PAL");

                            // Setup first to indicate the next atom will need to open the CurrentACtionBlockIndex.
                            first = true;
                        }
                        else
                        {
                            // Matching is by substring of the whole node XML, so the name
                            // appearing anywhere in the atom counts.
                            if (IsSetBusy(atom))
                            {
                                CreateOpenActionBlock(atom, actionBlockIndex, "Instrument");
                                CreateCloseActionBlock(atom, actionBlockIndex, "Instrument");
                                CreateInjectDuration(atom, actionBlockIndex, "Instrument");

                                actionBlockIndex++;
                            }
                            else      // not a SetBusy and not a WaitOVL atom
                            {
                                if (IsTransportVialTo(atom))
                                {
                                    // The Resource block opens only when the resource index is at
                                    // parameter 4 (vial "to").
                                    CreateOpenActionBlock(atom, actionBlockIndex, "Resource");
                                    transportVialToAtomActionBlockIndex = actionBlockIndex;
                                    actionBlockIndex++;
                                }
                                // if ( IsTransportVialTo( atom ) )

                                if (IsTransportVialFrom(atom))
                                {
                                    // A TRANSP_VIAL can both open and close a Resource block when
                                    // the resource index is at both parameter 2 and parameter 4.
                                    CreateCloseActionBlock(atom, transportVialToAtomActionBlockIndex, "Resource");
                                }
                                // if ( IsTransportVialFrom ( atom ) )
                            }
                            // if ( IsSetBusy ( atom ) ) else
                        }
                        // if ( IsWaitOVL( atom ) ) else
                    } // if ( i == atoms.Count - 1 ) else
                } // for
            } // if ( atoms != null )
        }

        /// <summary>
        /// Turns stored absolute close times into durations: Duration = close minus open for the
        /// same Index. Example: open 12.5 and close 20 store 7.5.
        /// </summary>
        public void CalculateTimeSpans()
        {
            XmlNodeList atomOpenTimes = actionBlockList.SelectNodes("/ATOMS/ATOM/ActionBlock[@Property=\"Offset\"]");
            if (atomOpenTimes != null)
            {
                foreach (XmlNode openNode in atomOpenTimes)
                {
                    // First get the index associated with this atoms open action block.
                    string index = openNode.Attributes.GetNamedItem("Index").Value;
                    // Expects exactly one Duration per Index; if there is none, the next lines
                    // throw on null.
                    XmlNode durationWithSameIndex = actionBlockList.SelectSingleNode("/ATOMS/ATOM/ActionBlock[@Index=\"" + index + "\" and @Property=\"Duration\"]");

                    // Get the value that we need to work with.
                    string atomOpenTime = openNode.Attributes.GetNamedItem("Value").Value;
                    string atomCloseTime = durationWithSameIndex.Attributes.GetNamedItem("Value").Value;
                    // Empty or non-numeric Value strings make Convert throw, so all open and close
                    // times must be filled in first.
                    double timeSpan = Convert.ToDouble(atomCloseTime, CultureInfo.InvariantCulture) -
                                      Convert.ToDouble(atomOpenTime, CultureInfo.InvariantCulture);
                    // For PAL actionblocs the pal open time was changed between the open time we get back from PAL and the calculation
                    // we just executed above. Because of this "adjustment", it is possible for the value to go slightly negative.
                    durationWithSameIndex.Attributes.GetNamedItem("Value").Value = timeSpan.ToString(CultureInfo.InvariantCulture);
                }
            }
        }

        /// <summary>
        /// Adds an Instrument InjectDuration slot whose Value is empty until it is filled in later.
        /// </summary>
        private void CreateInjectDuration(XmlNode atom, int actionBlockIndex, string type)
        {
            // Create an ActionBlock element
            XmlElement actionBlock = actionBlockList.CreateElement("ActionBlock");

            // Create the Index attribute.
            // This is used to indicate that this ActionBlock is for a specific atom.
            XmlAttribute attribute = actionBlockList.CreateAttribute("Index");
            attribute.Value = actionBlockIndex.ToString();
            actionBlock.Attributes.Append(attribute);

            // Create the Type attribute.
            // This is used to indicate which system this ActionBlock pertains to.
            attribute = actionBlockList.CreateAttribute("Type");
            attribute.Value = type;
            actionBlock.Attributes.Append(attribute);

            // Create the InjectDuration property with an empty value.
            attribute = actionBlockList.CreateAttribute("Property");
            attribute.Value = "InjectDuration";
            actionBlock.Attributes.Append(attribute);
            attribute = actionBlockList.CreateAttribute("Value");
            actionBlock.Attributes.Append(attribute);

            // Append the ActionBlock element to the atom element.
            atom.AppendChild(actionBlock);
        }

        /// <summary>
        /// The close block uses Property "Duration"; it holds a close time until CalculateTimeSpans
        /// rewrites it.
        /// </summary>
        private void CreateCloseActionBlock(XmlNode atom, int actionBlockIndex, string type)
        {
            // Create an ActionBlock element
            XmlElement actionBlock = actionBlockList.CreateElement("ActionBlock");

            // Create the Index attribute.
            // This is used to indicate that this ActionBlock is for a specific atom.
            XmlAttribute attribute = actionBlockList.CreateAttribute("Index");
            attribute.Value = actionBlockIndex.ToString();
            actionBlock.Attributes.Append(attribute);

            // Create the Type attribute.
            // This is used to indicate which system this ActionBlock pertains to.
            attribute = actionBlockList.CreateAttribute("Type");
            attribute.Value = type;
            actionBlock.Attributes.Append(attribute);

            // Create the Close attribute.
            // This is used to indicate this is the close action block.
            attribute = actionBlockList.CreateAttribute("Property");
            attribute.Value = "Duration";
            actionBlock.Attributes.Append(attribute);
            attribute = actionBlockList.CreateAttribute("Value");
            actionBlock.Attributes.Append(attribute);

            // Append the ActionBlock element to the atom element.
            atom.AppendChild(actionBlock);
        }

        /// <summary>
        /// The open block uses Property "Offset" and starts with an empty Value.
        /// </summary>
        private void CreateOpenActionBlock(XmlNode atom, int actionBlockIndex, string type)
        {
            // Create an ActionBlock element
            XmlElement actionBlock = actionBlockList.CreateElement("ActionBlock");

            // Create the Index attribute.
            // This is used to indicate that this ActionBlock is for a specific atom.
            XmlAttribute attribute = actionBlockList.CreateAttribute("Index");
            attribute.Value = actionBlockIndex.ToString();
            actionBlock.Attributes.Append(attribute);

            // Create the Type attribute.
            // This is used to indicate which system this ActionBlock pertains to.
            attribute = actionBlockList.CreateAttribute("Type");
            attribute.Value = type;
            actionBlock.Attributes.Append(attribute);

            // Create the Open attribute.
            // This is used to indicate this is the open action block.
            attribute = actionBlockList.CreateAttribute("Property");
            attribute.Value = "Offset";
            actionBlock.Attributes.Append(attribute);
            attribute = actionBlockList.CreateAttribute("Value");
            actionBlock.Attributes.Append(attribute);

            // Appent the ActionBlock element to the atom element.
            atom.AppendChild(actionBlock);
        }

        private bool IsWaitOVL(XmlNode atom)
        {
            return atom.OuterXml.Contains("WAIT_OVL");
        }

        private bool IsSetBusy(XmlNode atom)
        {
            return atom.OuterXml.Contains("SET_BUSY");
        }

        private bool IsTransportVialTo(XmlNode atom)
        {
            // Substring match on the whole node, so any atom whose XML contains TRANSP_VIAL is a
            // candidate.
            bool isTransportVialTo = atom.OuterXml.Contains("TRANSP_VIAL");
            if (isTransportVialTo)
            {
                // Some methods have TRANSP_VIAL atoms that transport a vial from an unoccupied INONE_WASH position to
                // unoccupied INTWO_WASH position.  There is no need to generate an action block for the resources
                // for these TRANSP_VIAL atoms.  We just generate a PAL action block instead.
                isTransportVialTo = IsResourceIndexAtParamIndex(atom.Attributes.GetNamedItem("value").Value, 4);
            }
            return isTransportVialTo;
        }

        private bool IsTransportVialFrom(XmlNode atom)
        {
            bool isTransportVialFrom = atom.OuterXml.Contains("TRANSP_VIAL");

            if (isTransportVialFrom)
            {
                // Some methods have TRANSP_VIAL atoms that transport a vial from an unoccupied INONE_WASH position to
                // unoccupied INTWO_WASH position.  There is no need to generate an action block for the resources
                // for these TRANSP_VIAL atoms.  We just generate a PAL action block instead.
                isTransportVialFrom = IsResourceIndexAtParamIndex(atom.Attributes.GetNamedItem("value").Value, 2);
            }

            return isTransportVialFrom;
        }

        private bool IsResourceIndexAtParamIndex(string atom, int index)
        {
            bool isResourceAtIndex = false;

            char[] delims = new char[] { '(', ',', ')' };
            // Throws IndexOutOfRange if the atom has fewer arguments than the requested index.
            string[] parts = atom.Split(delims);

            // The ResourceIndex must be the name used for the original RESOURCE INDEX argument
            // because the methods editor will already have been normalized the ResourceIndex 
            // qualifier into this name when loading the method.  In other words the atom string
            // arriving here will have SL.OVL.ResourceIndex rather than SL.OVL.<name>:ResourceIndex.
            if (parts[index] == "SL.OVL.ResourceIndex")
            {
                isResourceAtIndex = true;
            }

            return isResourceAtIndex;
        }

        public override string ToString()
        {
            return actionBlockList.OuterXml;
        }

        public XmlElement DocumentElement
        {
            get
            {
                return actionBlockList.DocumentElement;
            }
        }

        /// <summary>
        /// Search the method's atoms for placeholder values.  If placeholder values are found then
        /// use the coordinate information in the MethodArguments to fixup the actionblock information
        /// with the appropriate coordinate.  This ensures the atom string is complete and will be accepted
        /// by PAL in the PALRun.Execute method.  Prior to the call to RestoreMethodArguments the atoms
        /// have literal values of SL.OVL.Rack1:COORD1 where PAL does not understand the SL.OVL.Rack1 qualifier.
        /// It does not matter that the qualifier does not match the original qualifiers because normalized versions
        /// of the qualifiers originally used in the method have been stored in the ActionBlockList in place of the unknown
        /// qualifier:coordinate pair.
        /// The call to RestoreMethodArguments replaces the SL.OVL.<qualifiername>:<coordinatename> with a
        /// PAL coordinate such at SL.Rack1:COORD2.
        /// </summary>
        /// <param name="arguments"></param>
        /// <param name="methodDoc"></param>
        public void RestoreMethodArguments(MethodArguments arguments, XmlDocument methodDoc)
        {
            // Assumes the method document's ATOM elements are in the same order as this list,
            // because XPath positions are 1-based.
            for (int i = 0; i < atoms.Count; i++)
            {
                StringBuilder newActionBlockAtom = new StringBuilder();
                ActionBlockListAtom atom = GetActionBlockListAtom(i);
                string atomValue = atom.AtomValue();

                // We need to get the method coordinates but we need to get them from the method document.
                // The reason for this is, the method document as currently written will always have the
                // method coordinate as written in the method whereas the actionblocklist will have
                // SL.<namespace> : <methodcoordinatename>
                // We need <namespace>:<methodcoordinatename> so we pull it out of the method document.
                string methodAtom = GetMethodAtom(i + 1, methodDoc);
                char[] delims = new char[] { ',' };
                // Splitting on commas alone keeps the name and the first argument together in one
                // part.
                string[] methodParts = methodAtom.Split(delims);
                string[] actionBlockListParts = atomValue.Split(delims);
                // Indexes the action-block parts with the method's part count, so the two atoms
                // must have the same number of commas.
                for (int part = 0; part < methodParts.Length; part++)
                {
                    bool found = false;
                    foreach (MethodArgument argument in arguments)
                    {
                        // If the old atom value has a placeholder in it...
                        if (methodParts[part].EndsWith("SL." + argument.Name))
                        {
                            // ...we stick the method coordinate argument value in.
                            newActionBlockAtom.Append(methodParts[part]);
                            found = true;
                            break;
                        }
                    } // foreach ( MethodArgument argument in info )

                    if (!found)
                    {
                        // AtomValue has already replaced the resource-index placeholder with "1",
                        // so that replacement is stored back here.
                        newActionBlockAtom.Append(actionBlockListParts[part]);
                    }

                    if (part != methodParts.Length - 1)
                    {
                        newActionBlockAtom.Append(",");
                    }
                }

                atom.SetAtomValue(newActionBlockAtom.ToString());
            }
        }

        /// <summary>
        /// Retrieves the ATOM from the Method document based on the relative position of the atom 
        /// in the document and returns the inner text of that ATOM.
        /// </summary>
        /// <param name="index"></param>
        /// <returns></returns>
        string GetMethodAtom(int index, XmlDocument methodDoc)
        {
            // XPath positions start at 1, so the caller passes i + 1.
            string atomPath = @"/Method/ATOMLINE/ATOM[" + index + "]";
            XmlNode currentAtom = methodDoc.SelectSingleNode(atomPath);
            // Throws if the method document has fewer atoms than this list.
            return currentAtom.InnerText;
        }

        private ActionBlockListAtom GetActionBlockListAtom(int index)
        {
            return new ActionBlockListAtom(atoms.Item(index));
        }

        public string GetAtomText(int index)
        {
            return GetActionBlockListAtom(index).AtomValue();
        }

        #region IEnumerable<ActionListAtom> Members

        /// <summary>
        /// Each enumeration wraps the live nodes, so setting values changes the shared document.
        /// </summary>
        public IEnumerator<ActionBlockListAtom> GetEnumerator()
        {
            foreach (XmlNode atom in atoms)
            {
                yield return new ActionBlockListAtom(atom);
            }
        }

        #endregion

        #region IEnumerable Members

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        #endregion
    }
}

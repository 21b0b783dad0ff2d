/*
 * Builds the resources of one method from its timing information. The overlap method is found by
 * the method's timing ID and its ATOMs are walked in order: each ActionBlock either creates a
 * resource for a new Index or sets the Duration of the one already holding it. WAIT_OVL atoms
 * whose wait differs in the method shift later start offsets and stretch open Resource durations,
 * and supported atoms, with arguments filled in, are appended to the current PAL resource. Finally
 * each resource gets the full list as siblings.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Xml;
using System.Globalization;

namespace TELBEZO.SYTAREX.Overlap
{
    class MethodResources : IEnumerable<MethodResource>
    {
        /// <summary>
        /// MethodResource objects in creation order, at most one per ActionBlock Index.
        /// </summary>
        private ArrayList methodResources;
        /// <summary>
        /// XPath to the Value attribute of the atom's ActionBlock child whose Property is
        /// InjectDuration.
        /// </summary>
        private const string ActionBlockPropertyInjectionValue = "ActionBlock[@Property=\"InjectDuration\"]/@Value";

        public MethodResources(Method method)
        {
            CreateMethodResources(method);
        }

        private void CreateMethodResources(Method method)
        {
            TimingInformation timingInformation = TimingInformation.Instance();
            // Empty when TimingInformation is missing.
            methodResources = new ArrayList();
            if (timingInformation != null)
            {
                string methodId = method.TimingInformationID;
                // get the referenced Timing Information/Method
                XmlNode timingMethod = timingInformation.OverlapMethod(methodId);
                // cumulativeOffset sums all WAIT_OVL corrections seen so far and is added to the
                // start offset of resources created afterwards; singleOffset holds the latest
                // atom's correction.
                double cumulativeOffset = 0.0;
                double singleOffset = 0.0;
                bool isWaitOVL = false;
                if (timingMethod != null)
                {
                    XmlNodeList atoms = timingMethod.SelectNodes("ATOMS/ATOM");
                    PalMethodResource currentPALResource = null;
                    for (int atomCount = 0; atomCount < atoms.Count; atomCount++)
                    {
                        XmlNode atom = atoms.Item(atomCount);

                        // Runs before this atom's resources are created, so its own WAIT_OVL
                        // correction already shifts them.
                        CorrectWaitOvlTime(method, ref cumulativeOffset, ref singleOffset, ref isWaitOVL, atomCount, atom);

                        double injectionDuration = 0;
                        // Non-zero only for SET_BUSY atoms.
                        double methodInstrumentDuration = GetInstrumentDuration(method, atomCount, atom, out injectionDuration);

                        XmlNodeList actionBlocks = atom.SelectNodes("ActionBlock");
                        foreach (XmlNode actionBlockNode in actionBlocks)
                        {
                            // Index and Value are parsed with the invariant culture; a missing
                            // attribute throws NullReferenceException and a non-numeric one
                            // FormatException.
                            int index = Convert.ToInt32(actionBlockNode.Attributes.GetNamedItem("Index").Value, System.Globalization.CultureInfo.InvariantCulture);
                            double actionBlockValue = Convert.ToDouble(actionBlockNode.Attributes.GetNamedItem("Value").Value, System.Globalization.CultureInfo.InvariantCulture);
                            MethodResource existingMethodResource = null;
                            // Value gives the start offset when an Index first appears and the
                            // duration afterwards: Index 3 with Value 2.0 on the first atom starts
                            // at 2.0 plus the cumulative offset, and Index 3 with Value 7.5 on a
                            // later atom sets Duration to 7.5 plus its CumulativeDurationOffset.
                            foreach (MethodResource methodResource in methodResources)
                            {
                                if (methodResource.Index == index)
                                {
                                    existingMethodResource = methodResource;
                                    break;
                                }
                            }

                            currentPALResource = CreateOrUpdateMethodResource(method, cumulativeOffset, 
                                currentPALResource, atom, methodInstrumentDuration, injectionDuration, 
                                actionBlockNode, index, actionBlockValue, existingMethodResource);

                        }

                        // A supported atom needs a PAL resource created by this or an earlier
                        // atom, since its text is added to currentPALResource.
                        SetMethodArguments(method, atoms, currentPALResource, atomCount, atom);
                    }
                }
                else
                {
                    DRASAREX.Debugging.Debug.LogError("No TI exists for: " + methodId);
                }
                AddSiblings();
            }
        }

        private PalMethodResource CreateOrUpdateMethodResource(Method method, double cumulativeOffset, 
            PalMethodResource currentPALResource, XmlNode atom, double methodInstrumentDuration, 
            double injectionDuration, XmlNode actionBlockNode, int index, 
            double actionBlockValue, MethodResource methodResource)
        {
            // The offset is the block's Value plus the WAIT_OVL corrections so far: 4.0 plus 1.5
            // gives 5.5.
            if (methodResource == null)
            {
                object resource = CreateMethodResource(atom, actionBlockNode, index, 
                    actionBlockValue + cumulativeOffset, method);
                if (resource is ResourceMethodResource)
                {
                    ((ResourceMethodResource)resource).ResourceIndexChanged += OnResourceIndexChanged;
                }
                if (resource is PalMethodResource)
                {
                    currentPALResource = (PalMethodResource)resource;
                }
                // An unknown Type yields null, which is not added.
                if (resource != null)
                    methodResources.Add(resource);
            }
            else if (methodResource is InstrumentMethodResource)
            {
                // Instrument steps take the SET_BUSY duration plus injection time of the current
                // atom, so a later non-SET_BUSY block with the same Index resets Duration to 0.
                methodResource.Duration = methodInstrumentDuration;
            }
            else
            {
                // CumulativeDurationOffset holds the WAIT_OVL corrections added while this
                // resource's Duration was still 0.
                methodResource.Duration = actionBlockValue + methodResource.CumulativeDurationOffset;
            }
            return currentPALResource;
        }

        private void SetMethodArguments(Method method, XmlNodeList atoms, 
            PalMethodResource currentPALResource, int atomCount, XmlNode atom)
        {
            // The Type attribute text is compared case-sensitively with "Unsupported"; every other
            // atom adds its value text to the PAL resource, and the atom in the last position
            // marks it as the last one, which does not happen when that atom is unsupported.
            if (atom.Attributes.GetNamedItem("Type").Value.Equals(AtomType.Unsupported.ToString()) == false)
            {
                string appliedAtom = ApplyMethodArguments(method, atom.Attributes.GetNamedItem("value").Value);
                currentPALResource.AddAtom(appliedAtom);
                if (atomCount == atoms.Count - 1)
                {
                    currentPALResource.LastPalResource = true;
                }
            }
        }

        private void CorrectWaitOvlTime(Method method, ref double cumulativeOffset, 
            ref double singleOffset, ref bool isWaitOVL, int atomCount, XmlNode atom)
        {
            CalculateOffset(method, ref cumulativeOffset, ref singleOffset, atomCount, atom, ref isWaitOVL);

            // For a WAIT_OVL atom the single correction is added to every Resource resource whose
            // Duration is still 0, that is, one opened but not yet closed by a later ActionBlock;
            // a wait lengthened from 10 to 12 adds 2 to each.
            if (isWaitOVL)
            {
                foreach (MethodResource methodResource in methodResources)
                {
                    if ((methodResource is ResourceMethodResource) && (methodResource.Duration == 0))
                        methodResource.CumulativeDurationOffset += singleOffset;
                }

            }
        }

        private void AddSiblings()
        {
            // Every resource gets the same object array, which includes itself.
            Array methodResourceArray = Array.CreateInstance(typeof(Object), methodResources.Count);
            methodResources.CopyTo(methodResourceArray);
            foreach (MethodResource methodResource in methodResources)
            {
                if (methodResource is PalMethodResource)
                {
                    ((PalMethodResource)methodResource).AddSiblings(methodResourceArray);
                }
                if (methodResource is ResourceMethodResource)
                {
                    ((ResourceMethodResource)methodResource).AddSiblings(methodResourceArray);
                }
                if (methodResource is InstrumentMethodResource)
                {
                    ((InstrumentMethodResource)methodResource).AddSiblings(methodResourceArray);
                }
            }
        }

        /// <summary>
        /// For SET_BUSY atoms, reads parameter 1 from the method's atom at the same position when
        /// its text differs from the timing atom, else from the timing atom, then adds
        /// InjectDuration if present: 45 and an injection of 5 give 50. The same position is used
        /// in both lists, so the method's action-block list must line up with the timing atoms.
        /// </summary>
        private double GetInstrumentDuration(Method method, int atomCount, XmlNode atom, out double injectionDuration)
        {
            double methodInstrumentDuration = 0;
            injectionDuration = 0;
            string originalAtom = atom.Attributes.GetNamedItem("value").Value;

            Atom originalAt = new Atom(originalAtom);
            if (originalAt.Name == "SET_BUSY")
            {
                AtomList atoms = method.GetActionBlockList();
                string applicationAtom = atoms.GetAtomText(atomCount);
                Atom applicationAt;

                if (applicationAtom != originalAtom)
                {
                    applicationAt = new Atom(applicationAtom);
                    methodInstrumentDuration = Convert.ToDouble(applicationAt.GetParameterIndexValue(1), System.Globalization.CultureInfo.InvariantCulture);
                }
                else
                {
                    methodInstrumentDuration = Convert.ToDouble(originalAt.GetParameterIndexValue(1), System.Globalization.CultureInfo.InvariantCulture);
                }

                XmlNode injectDuration = atom.SelectSingleNode(ActionBlockPropertyInjectionValue);
                if (injectDuration != null)
                {
                    injectionDuration = Convert.ToDouble(injectDuration.Value, System.Globalization.CultureInfo.InvariantCulture);
                }
                methodInstrumentDuration += injectionDuration;
            }
            return methodInstrumentDuration;
        }

        /// <summary>
        /// Resets isWaitOVL for every atom. For WAIT_OVL the correction is the method's parameter 0
        /// minus the timing atom's parameter 0: timing 10 and method 12 give singleOffset 2 and
        /// raise cumulativeOffset from 1 to 3, while a shorter wait gives a negative correction.
        /// </summary>
        private static void CalculateOffset(Method method, ref double cumulativeOffset, ref double singleOffset, int atomCount, XmlNode atom, ref bool isWaitOVL)
        {
            string originalAtom = atom.Attributes.GetNamedItem("value").Value;

            Atom originalAt = new Atom(originalAtom);
            isWaitOVL = originalAt.Name == "WAIT_OVL";

            if (isWaitOVL)
            {
                AtomList atoms = method.GetActionBlockList();
                string applicationAtom = atoms.GetAtomText(atomCount);
                Atom applicationAt = new Atom(applicationAtom);

                double originalWait = Convert.ToDouble(originalAt.GetParameterIndexValue(0), System.Globalization.CultureInfo.InvariantCulture);
                double applicationWait = Convert.ToDouble(applicationAt.GetParameterIndexValue(0), System.Globalization.CultureInfo.InvariantCulture);
                singleOffset = applicationWait - originalWait;
                cumulativeOffset += singleOffset;
            }
        }

        private object CreateMethodResource(XmlNode atom, XmlNode actionBlockNode, int index, double offset, Method method)
        {
            object resource = null;
            // The ActionBlock Type text selects the kind; Resource resources also receive the
            // atom's value text.
            switch (actionBlockNode.Attributes.GetNamedItem("Type").Value)
            {
                case "PAL":
                    resource = new PalMethodResource(index, offset, method.ID, method.ExternalID);
                    break;
                case "Resource":
                    resource = new ResourceMethodResource(index, offset, method.ID, method.ExternalID, 
                        atom.Attributes.GetNamedItem("value").Value);
                    break;
                case "Instrument":
                    resource = new InstrumentMethodResource(index, offset, method.ID, method.ExternalID);
                    break;
                default:
                    break;
            }
            return resource;
        }

        /// <summary>
        /// Replaces each "SL.&lt;name&gt;," with the argument's converted value and a comma,
        /// argument by argument; with Volume converting to 2.5, "SL.Volume," becomes "2.5,". The
        /// trailing comma keeps SL.Vol from matching inside SL.Volume, and an occurrence not
        /// followed by a comma is left as is.
        /// </summary>
        private string ApplyMethodArguments(Method method, string atom)
        {
            string newAtom = atom;
            foreach (MethodArgument argument in method.Arguments)
            {
                string pattern = "SL." + argument.Name + ",";
                string replaceWith = argument.ApplyConversionFactorToValue() + ",";
                newAtom = newAtom.Replace(pattern, replaceWith);
            }
            return newAtom;
        }

        /// <summary>
        /// The sender is ignored: the new index goes to every PAL resource, whichever Resource
        /// resource raised it.
        /// </summary>
        private void OnResourceIndexChanged(object sender, ResourceIndexChangedArgs args)
        {
            //Update the resource index of all PAL commands.
            foreach (MethodResource methodResource in methodResources)
            {
                if (methodResource is PalMethodResource)
                {
                    ((PalMethodResource)methodResource).SetResourceIndex(args.Index);
                }
            }
        }

        public string ToXml()
        {
            return string.Empty;
        }

        #region IEnumerable<MethodResource> Members

        public IEnumerator<MethodResource> GetEnumerator()
        {
            foreach (MethodResource mr in methodResources)
            {
                yield return mr;
            }
        }

        #endregion

        #region IEnumerable Members

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        #endregion
    }
}

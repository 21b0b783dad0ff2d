/*
 * Parses a semicolon-separated name=value list into MethodArgument objects, giving Volume a factor
 * of 1000 and every other name 0, then appends a fixed OVL.ResourceIndex entry. Enumeration yields
 * the parsed entries in input order, with that entry last.
 */
using System.Collections;
using System.Collections.Generic;

namespace TELBEZO.SYTAREX.Overlap
{
    internal class MethodArguments : IEnumerable<MethodArgument>
    {
        private readonly List<MethodArgument> methodArguments = new List<MethodArgument>();
        private string localArguments;

        public MethodArguments(string arguments)
        {
            char[] delimiters = {';', '='}; //H_ClearTray_1.WashSample=3;T_ClearWasheTray_1.TrayCycleNumber=0;
            // Without this, a trailing ';' would add an empty last token to the split.
            localArguments = arguments.EndsWith(";") ? arguments.Remove(arguments.Length - 1) : arguments;
            string[] argSplit = localArguments.Split(delimiters);

            //Create a MethodArgument for each pair found in argSplit.
            for (int i = 0; i < argSplit.Length; i++)
            {
                // Because both ';' and '=' split, pairs line up only while every entry has exactly
                // one '='. For example, "Clean;A=3" gives the pair (Clean, A) and drops 3, and an
                // odd last token is ignored.
                if (i%2 == 0 && i + 1 < argSplit.Length)
                {
                    string name = argSplit[i];
                    string val = argSplit[i + 1];
                    double convFactor;
                    if (name == "Volume")
                        convFactor = 1000;
                    else
                        convFactor = 0;
                    methodArguments.Add(new MethodArgument(name, val, convFactor));
                }
            }
            // Its factor of 1 is not above 1, so this value is never scaled.
            methodArguments.Add(new MethodArgument("OVL.ResourceIndex", "SL.OVL.ResourceIndex", 1));
        }

        /// <summary>
        /// Gets the localArguments property
        /// </summary>
        public string Arguments
        {
            get { return localArguments; }
        }

        #region IEnumerable<MethodArgument> Members

        public IEnumerator<MethodArgument> GetEnumerator()
        {
            foreach (var methodArgument in methodArguments)
                yield return methodArgument;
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

/*
 * Splits an atom text such as NAME(a,b) into a name and an ordered parameter list once, in the
 * constructor, and afterwards only reads them back.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace TELBEZO.SYTAREX.Overlap
{
    internal class Atom
    {
        private string name;
        private string atomText;
        private readonly List<AtomParameter> paramList = new List<AtomParameter>();

        public Atom(string atom)
        {
            this.atomText = atom;
            this.ParseAtom();
        }

        private void ParseAtom()
        {
            // Splitting on all three delimiters turns "SET(a,b)" into {"SET","a","b",""}, because
            // the closing parenthesis leaves a trailing empty part; that part is kept as a
            // parameter, so ParameterCount is 3 here.
            char[] delims = new char[] { '(', ',', ')' };
            string[] parts = atomText.Split(delims);
            name = parts[0];
            for (int i = parts.GetLowerBound(0) + 1; i <= parts.GetUpperBound(0); i++)
            {
                // Each parameter is built with its position in the split array, so the first
                // parameter carries 1, while GetParameterIndexValue looks it up at list position
                // 0.
                paramList.Add(new AtomParameter(i, parts[i]));
            }
        }

        public string Name
        {
            get
            {
                return name;
            }
        }

        public int ParameterCount
        {
            get
            {
                return paramList.Count;
            }
        }

        public string GetParameterIndexValue(int index)
        {
            // The index starts at 0, as the callers use it; a negative index throws from the list.
            if (paramList.Count == 0 || index >= paramList.Count)
            {
                throw new ArgumentOutOfRangeException("index", string.Format("index must be a number between 0 and {0}", paramList.Count - 1));
            }

            return paramList[index].Value;
        }

        public string AtomText
        {
            get
            {
                return atomText;
            }
        }
    }
}

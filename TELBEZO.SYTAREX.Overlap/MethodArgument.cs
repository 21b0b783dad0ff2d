/*
 * Holds one name/value pair from a method's argument string with a factor that can scale the
 * value. Only factors above 1 change the value, and they turn a decimal value into a whole-number
 * string.
 */
using System;
using System.Globalization;

namespace TELBEZO.SYTAREX.Overlap
{
    internal class MethodArgument
    {
        private readonly double conversionFactor;
        private readonly string name;
        private readonly string value;

        public MethodArgument(string name, string value, double conversionFactor)
        {
            this.name = name;
            this.value = value;
            this.conversionFactor = conversionFactor;
        }

        public double ConversionFactor
        {
            get { return conversionFactor; }
        }

        public string Name
        {
            get { return name; }
        }

        public string Value
        {
            get { return value; }
        }

        /// <summary>
        /// With factor 1000, "2.5" becomes "2500" and "0.0014" becomes "1" after Convert.ToInt32
        /// rounds. Text that is not a number throws FormatException.
        /// </summary>
        public string ApplyConversionFactorToValue()
        {
            return conversionFactor > 1
                       ? Convert.ToInt32(
                           Convert.ToDouble(value, CultureInfo.InvariantCulture)*conversionFactor,
                           CultureInfo.InvariantCulture).ToString(CultureInfo.InvariantCulture)
                       : value;
        }
    }
}

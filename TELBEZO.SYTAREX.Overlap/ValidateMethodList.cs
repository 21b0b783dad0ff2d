/*
 * Builds Method objects from a schema-validated method list and checks syringe sizes through
 * MethodListHelper.
 */
using System.Collections.Generic;

namespace TELBEZO.SYTAREX.Overlap
{
  internal class ValidateMethodList
  {
    private readonly MethodListHelper methodListHelper;

    #region Constructor

    public ValidateMethodList(string xmlML)
    {
      methodListHelper = new MethodListHelper(xmlML);
    }

    #endregion Constructor

    public bool IsSyringeValid(string syringeSize)
    {
      return methodListHelper.IsSyringeValid(syringeSize);
    }

    /// <summary>
    /// Stops at the first method whose parse status is not OK and returns that status, leaving only
    /// the earlier methods in the list. With a null argument or an empty list, the result stays
    /// Unknown and the list is empty.
    /// </summary>
    public palParseMethod ValidateMethods(LatestPal latestPal, TimingInformation timingInfo, out List<Method> methodList)
    {
      palParseMethod result = palParseMethod.Unknown;
      methodList = new List<Method>();
      if ((latestPal != null) && (timingInfo != null))
      {
        for (int i = 1; i <= methodListHelper.Count; i++)
        {
          var method = new Method(methodListHelper.GetMethod(i), methodListHelper.GetMethodArgs(i), latestPal, timingInfo, methodListHelper.GetExternalID(i));
          result = method.Valid;
          if (result != palParseMethod.OK)
          {
            break;
          }
          methodList.Add(method);
        }
      }
      return result;
    }
  }
}

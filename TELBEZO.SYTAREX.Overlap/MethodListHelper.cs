/*
 * Loads a method list XML document and validates it against MethodList.xsd, found beside the
 * executing assembly. It answers 1-based lookups of each MethodContainer's method XML, Arguments
 * and ID. The container count is fixed at construction and bounds every lookup.
 */
using System;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Xml;
using System.Xml.Schema;
using System.Xml.XPath;
using DRASAREX.Debugging;

namespace TELBEZO.SYTAREX.Overlap
{
  internal class MethodListHelper
  {
    private const string CountMethodContainer = "count(/MethodList/MethodContainer)";

    private readonly XmlDocument doc;
    private int count;

    #region Constructor

    public MethodListHelper(string xmlML)
    {
      doc = new XmlDocument();
      doc.XmlResolver = null;

      // CodeBase is a URI, so it is converted to a local file path before its directory is taken.
      var uri = new Uri(Assembly.GetExecutingAssembly().GetName().CodeBase);
      string directory = Path.GetDirectoryName(uri.LocalPath);
      SchemaValidate(xmlML, Path.Combine(directory, "MethodList.xsd"));

      XPathNavigator nav = doc.CreateNavigator();
      object objCount = nav.Evaluate(CountMethodContainer);
      // The XPath count() returns a double, which Convert.ToInt32 turns into the integer count.
      count = Convert.ToInt32(objCount);
    }

    private void SchemaValidate(string xmlMethodList, string pathToXsd)
    {
      var sc = new XmlSchemaSet();
      sc.Add(string.Empty, pathToXsd);
      doc.Schemas = sc;
      doc.LoadXml(xmlMethodList);
      doc.Validate(SchemaValidationHandler);
    }

    #endregion Constructor

    public bool IsSyringeValid(string syringe)
    {
      // True only when the number of matching Syringe elements equals the container count. For
      // example, 3 containers with 3 matches give true and 2 matches give false; an empty list
      // with no matches gives 0 == 0, true.
      string xpathQuery = "count(/MethodList/MethodContainer/Method/Syringe[SyringeSize=\"" + syringe + "\"])";
      XPathNavigator nav = doc.CreateNavigator();
      object objCount = nav.Evaluate(xpathQuery);
      return Convert.ToInt32(objCount).Equals(count);
    }

    public int Count { get { return count; } }

    /// <summary>
    /// Looks up the container by its Index attribute, not by position, so containers must carry
    /// Index values 1 to Count; if one is missing, methodNode is null and the call throws
    /// NullReferenceException.
    /// </summary>
    public string GetMethod(int index)
    {
      if ((index <= 0) || (index > count))
      {
        throw new ArgumentOutOfRangeException("index", string.Format("index must be a number between 1 and {0}", count));
      }
      string xpathQueryMethod = "/MethodList/MethodContainer[@Index=\"" + index + "\"]/Method";
      XmlNode methodNode = doc.SelectSingleNode(xpathQueryMethod);
      return methodNode.OuterXml;
    }

    public string GetMethodArgs(int index)
    {
      if ((index <= 0) || (index > count))
      {
        throw new ArgumentOutOfRangeException("index", string.Format("index must be a number between 1 and {0}", count));
      }
      string xpathQueryMethodArgs = "/MethodList/MethodContainer[@Index=\"" + index + "\"]/@Arguments";
      XmlNode methodNodeArgs = doc.SelectSingleNode(xpathQueryMethodArgs);
      return methodNodeArgs.Value;
    }

    public string GetExternalID(int index)
    {
      if ((index <= 0) || (index > count))
      {
        throw new ArgumentOutOfRangeException("index", string.Format("index must be a number between 1 and {0}", count));
      }
      string xpathQueryIDArgs = "/MethodList/MethodContainer[@Index=\"" + index + "\"]/@ID";
      XmlNode methodNodeIDArgs = doc.SelectSingleNode(xpathQueryIDArgs);
      return methodNodeIDArgs.Value;
    }

    /// <summary>
    /// Throws on every validation event, warning or error alike, so the first problem aborts the
    /// constructor with a COMException.
    /// </summary>
    private static void SchemaValidationHandler(object sender, ValidationEventArgs e)
    {
      Debug.LogError("SchemaValidate " + e.Message);
      throw new COMException(e.Message);
    }
  }
}

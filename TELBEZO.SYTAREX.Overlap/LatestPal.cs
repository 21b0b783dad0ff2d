/*
 * Holds one process-wide parsed XML document that other classes read as raw XML or query for
 * resource counts. Create must run before Instance, which throws when nothing has been created.
 * Create also throws while an instance exists, so it runs once until Dispose clears the static
 * reference, after which Create may run again. Create and Dispose both write the shared reference
 * under SyncLock.
 */
using System;
using System.Globalization;
using System.Xml;
using DRASAREX.Debugging;

namespace TELBEZO.SYTAREX.Overlap
{
  internal class LatestPal : IDisposable
  {
    private static LatestPal instance;
    private XmlDocument doc;

    private static readonly object SyncLock = new object();
    public static LatestPal Instance()
    {
      if (instance == null)
      {
        throw new NullReferenceException("LatestPal: You must first call Create().");
      }
      lock (SyncLock)
      {
        return instance;
      }
    }

    public static LatestPal Create(string xml)
    {
      if (instance != null)
      {
        Debug.LogError("You can create only one instance of LatestPal.");
        throw new ApplicationException("You can create only one instance of LatestPal.");
      }
      lock (SyncLock)
      {
        instance = new LatestPal(xml);
        return instance;
      }
    }

    public static bool IsNull()
    {
      return (instance == null);
    }

    protected LatestPal(string xml)
    {
      doc = new XmlDocument();
      // Leaving the resolver null keeps LoadXml from fetching any external DTD or entity that the
      // XML refers to.
      doc.XmlResolver = null;
      doc.LoadXml(xml);
    }

    public string OuterXml
    {
      get { return doc.OuterXml; }
    }

    public string InnerXml
    {
      get { return doc.InnerXml; }
    }

    public int MaxResourceIndex(string objectName)
    {
      // The query is nested: the inner path reads the third property value of the named object.
      // That value is the ObjectName of a second object, whose fifth and sixth properties are
      // multiplied; for example 4 per block and 3 blocks give 12.
      string nextResource = "/LATESTPAL/OBJECTS/OBJECT[ObjectName=\"" + objectName + "\"]/Property[3]/PropertyValue";
      string resourcesPerBlock = "/LATESTPAL/OBJECTS/OBJECT[ObjectName=" + nextResource + "]/Property[5]/PropertyValue";
      string noOfBlocks = "/LATESTPAL/OBJECTS/OBJECT[ObjectName=" + nextResource + "]/Property[6]/PropertyValue";
      XmlNode numberOfResources = doc.SelectSingleNode(resourcesPerBlock);
      XmlNode numberOfBlocks = doc.SelectSingleNode(noOfBlocks);
      var resources = Convert.ToInt32(numberOfResources.FirstChild.Value, CultureInfo.InvariantCulture);
      var blocks = Convert.ToInt32(numberOfBlocks.FirstChild.Value, CultureInfo.InvariantCulture);
      return resources * blocks;
    }

    #region IDisposable Members

    public void Dispose()
    {
      lock (SyncLock) 
      {
        instance = null;
      }
    }

    #endregion
  }
}

/*
 * Wraps one method XML document and its argument string, and decides how the method should be
 * executed. The constructor reads the digest and timing-information ID attributes and checks for
 * three kinds of overlap atom. It then asks the shared AtomParser to parse the method against the
 * LatestPal XML, which sets the parse status and, on success, the atom list. GetMethodType
 * combines the overlap check with the TimingInformation store to choose Normal, Timing or Overlap.
 */
using System;
using System.Reflection;
using System.Xml;
using System.Xml.XPath;
using TELBEZO.SYTAREX.Overlap;

namespace TELBEZO.SYTAREX.Overlap
{
  internal class Method
  {
    /// <summary>
    /// contains(.,...) matches the text anywhere in an ATOM's string value, so the text inside a
    /// longer atom also counts.
    /// </summary>
    private const string ResourceIndexAtoms = "/Method/ATOMLINE/ATOM[contains(.,\"SL.OVL.ResourceIndex\")]";
    private const string WaitOvlAtoms = "/Method/ATOMLINE/ATOM[contains(.,\"WAIT_OVL\")]";
    private const string SetBusyAtoms = "/Method/ATOMLINE/ATOM[contains(.,\"SET_BUSY\")]";

    private const string DigestValue = "/Method/@DigestValue";
    private const string MethodTimingInformationID = "/Method/@TimingInformationID";

    /// <summary>
    /// Stays palParseMethodUnknown when no AtomParser instance exists, because only ParseMethod
    /// writes it.
    /// </summary>
    private garviVan.palParseMethod methodValid = garviVan.palParseMethod.palParseMethodUnknown;
    private readonly XmlDocument methodDoc;
    private string methodXml;
    private LatestPal localLatestPal;
    private TimingInformation localTimingInfo;
    private Guid internalID;
    /// <summary>
    /// Null until a parse returns palParseMethodOK; callers that need it retry the parse lazily.
    /// </summary>
    private AtomList localAtomList;

    private bool containsOverlapatoms;
    private MethodArguments localMethodArguments;
    private string localArguments;
    private string digest;
    private string tiID;
    private string externalID;

    #region Constructor

    public Method(string method, string arguments, LatestPal latestPal, TimingInformation timingInfo, string externalID)
    {
      this.externalID = externalID;
      localTimingInfo = timingInfo;
      localLatestPal = latestPal;
      methodXml = method;
      methodDoc = new XmlDocument();
      methodDoc.XmlResolver = null;
      methodDoc.LoadXml(method);
      localArguments = arguments;
      localMethodArguments = new MethodArguments(localArguments);
      digest = GetDigest();
      tiID = GetTimingInformationID();
      // All three atom kinds must appear; for example a method with ResourceIndex and WAIT_OVL
      // atoms but no SET_BUSY atom counts as Normal.
      containsOverlapatoms = ContainsResourceIndex() && ContainsSetBusy() && ContainsWaitOvl();
      // A new Guid per instance, so two Method objects built from identical XML share a Digest but
      // never an ID.
      internalID = Guid.NewGuid();
      CreateAtomList();
    }

    public Guid ID
    {
      get { return internalID; }
    }

    #endregion Constructor

    public MethodType GetMethodType()
    {
      MethodType result;
      if (containsOverlapatoms)
      {
        // An overlap method with stored timing runs as Overlap. Without timing, it runs as Timing,
        // which records its timing.
        result = IsTimingInfoAvailable() ? MethodType.Overlap : MethodType.Timing;
      }
      else
      {
        result = MethodType.Normal;
      }
      if ((result == MethodType.Timing) && (localAtomList == null))
      {
        CreateAtomList();
      }
      return result;
    }

    private void CreateAtomList()
    {
      AtomParser atomParser = AtomParser.Instance();
      if (atomParser != null)
      {
        string executionListXml, actionBlockXml;
        atomParser.ParseMethod(localLatestPal.InnerXml, methodXml, localArguments, out methodValid, out executionListXml, out actionBlockXml);
        if (methodValid == garviVan.palParseMethod.palParseMethodOK)
        {
          localAtomList = new AtomList(actionBlockXml);
        }
      }
    }

    /// <summary>
    /// The garviVan enum value is converted to palParseMethod by its numeric value.
    /// </summary>
    public palParseMethod Valid { get { return (palParseMethod)methodValid; } }

    #region HasOverlapAtoms
    private bool ContainsResourceIndex()
    {
      return methodDoc.SelectNodes(ResourceIndexAtoms).Count > 0;
    }

    private bool ContainsWaitOvl()
    {
      return methodDoc.SelectNodes(WaitOvlAtoms).Count > 0;
    }

    private bool ContainsSetBusy()
    {
      return methodDoc.SelectNodes(SetBusyAtoms).Count > 0;
    }

    private bool IsTimingInfoAvailable()
    {
      return localTimingInfo.IsAvailable(tiID);
    }
    #endregion

    #region MethodInfo
    public MethodArguments Arguments { get { return localMethodArguments; } }
    public string Digest { get { return digest; } }
    public string TimingInformationID { get { return tiID; } }

    /// <summary>
    /// SelectSingleNode returns null when the attribute is absent, so both attributes are required
    /// or construction throws NullReferenceException.
    /// </summary>
    private string GetTimingInformationID()
    {
      var id = methodDoc.SelectSingleNode(MethodTimingInformationID);
      return id.Value;
    }

    private string GetDigest()
    {
      var curdigest = methodDoc.SelectSingleNode(DigestValue);
      return curdigest.Value;
    }

    public string ExternalID { get { return externalID; } }
    #endregion

    #region AtomList
    /// <summary>
    /// Retries the parse when no list exists yet, and can still return null if that parse also
    /// fails.
    /// </summary>
    public AtomList GetActionBlockList()
    {
      if (localAtomList == null)
      {
        CreateAtomList();
      }
      return localAtomList;
    }
    #endregion AtomList

    #region ToString
    public override string ToString()
    {
      return methodXml;
    }
    #endregion ToString

    /// <summary>
    /// Requires a successfully parsed atom list; without one localAtomList is null and the call
    /// throws.
    /// </summary>
    public void PrepareForTimingInformation()
    {
      localAtomList.RestoreMethodArguments(Arguments, methodDoc);
    }
  }
}

using System;
using System.IO;
using System.Linq;
using System.Xml;
using DRASAREX.Debugging;
using System.Xml.Schema;
using System.Reflection;
using System.Runtime.InteropServices;

namespace TELBEZO.SYTAREX.Overlap
{
    /// <summary>
    /// Process-wide store of timing data for each method, keyed by TimingInformationID and checked
    /// against a schema file.
    /// </summary>
    internal class TimingInformation : IDisposable
    {
        /// <summary>
        /// This is object instance is used for thread synchronization.
        /// </summary>
        private static readonly object SyncLock = new object();

        /// <summary>
        /// This is a reference to the singleton instance of this object.
        /// </summary>
        private static TimingInformation instance;

        /// <summary>
        /// The timing information document that contains all the timing
        /// information for all methods that have ever been run with overlap.
        /// </summary>
        private XmlDocument timingInfoDoc;

        protected TimingInformation(string timingInfo)
        {
            // An empty string leaves the document null until the first AddActionBlockList creates
            // it.
            if (timingInfo.Length > 0)
            {
                timingInfoDoc = new XmlDocument();
                timingInfoDoc.XmlResolver = null;
                timingInfoDoc.LoadXml(timingInfo);

                // The schema is looked up next to this assembly's file, not in the working
                // directory.
                Uri overlapUri = new Uri(Assembly.GetExecutingAssembly().GetName().CodeBase);
                string overlapDir = System.IO.Path.GetDirectoryName(overlapUri.LocalPath);
                this.SchemaValidate(Path.Combine(overlapDir, "TimingInformation.xsd"));
            } // end if (timingInfo.Length > 0)
        }

        private void SchemaValidate(string pathToXsd)
        {
            // Create a validating reader, tell the validating reader to validate against the TimingInformation.xsd schema,
            // then call the Read method to valid the XML document.
            XmlSchemaSet sc = new XmlSchemaSet();
            sc.Add(string.Empty, pathToXsd);
            timingInfoDoc.Schemas = sc;

            // Set the validation event handler
            ValidationEventHandler eventHandler = new ValidationEventHandler(delegate(object sender, ValidationEventArgs e)
            {
                // The first schema warning or error stops validation by throwing out of Validate.
                throw new COMException(e.Message);
            });
            timingInfoDoc.Validate(eventHandler);
        }

        /// <summary>
        /// This method creates the singleton instance of the TimingInformation object.  This method should only be called once during the 
        /// lifetime of the hosting process and should be called before any calls to Instance in order to initialize
        /// the object.
        /// </summary>
        public static TimingInformation Create(string xml)
        {
            // Checked outside the lock, so two threads calling at the same time can both get
            // through.
            if (instance != null)
            {
                Debug.LogError("You can create only one instance of TimingInformation.");
                throw new ApplicationException("You can create only one instance of TimingInformation.");
            } // end if (instance != null)

            lock (SyncLock)
            {
                instance = new TimingInformation(xml);
                return instance;
            } // end lock
        }

        /// <summary>
        /// This method returns the singleton instance of the TimingInformation object.  This method should only be called after the intance has been created 
        /// by a call to Create.
        /// </summary>
        public static TimingInformation Instance()
        {
            if (instance == null)
            {
                // Throws instead of creating the instance itself, so Create must run first.
                throw new NullReferenceException("TimingInformation: You must first call Create().");
            } // end if ( instance == null )

            lock (SyncLock)
            {
                return instance;
            } // end lock ( SyncLock )
        }

        public static bool IsNull()
        {
            return instance == null;
        }

        public bool IsAvailable(string ID)
        {
            // We can't supply timing information if the document is null.
            if (timingInfoDoc == null)
            {
                return false;
            }
            // Requires the document to exist; OverlapMethod alone would throw on a null document.
            return this.OverlapMethod(ID) != null;
        }

        public void AddActionBlockList(string methodDigest, XmlElement actionBlockList)
        {
            if (timingInfoDoc == null)
            {
                timingInfoDoc = new XmlDocument();
                timingInfoDoc.AppendChild(timingInfoDoc.CreateXmlDeclaration("1.0", "UTF-16", String.Empty));
                timingInfoDoc.AppendChild(timingInfoDoc.CreateElement("TimingInformation"));
            }
            // The node is imported deeply, so later changes to the source list are not seen here.
            XmlNode newNode = timingInfoDoc.ImportNode(actionBlockList, true);

            XmlElement element = timingInfoDoc.CreateElement("OverlapMethod");
            element.AppendChild(newNode);

            XmlAttribute attr = timingInfoDoc.CreateAttribute("TimingInformationID");
            attr.Value = methodDigest;
            element.Attributes.Append(attr);

            // Adds a new entry every time, so the same digest can appear more than once; the
            // lookup returns the first.
            if (timingInfoDoc.DocumentElement != null)
            {
                timingInfoDoc.DocumentElement.AppendChild(element);
            }

            // Handlers run on the caller's thread, outside the lock.
            this.RaiseTimingInfoChanged(new TimingInfoArgs());
        }

        public override string ToString()
        {
            // Empty when nothing has been loaded or added yet.
            return timingInfoDoc == null ? string.Empty : timingInfoDoc.OuterXml;
        }

        /// <summary>
        /// Returns the entire OverlapMethod element that contain the ActionBlockList based 
        /// on the ID attribute of the XML supplied to the call.  Return null if the 
        /// ID attribute is not found.
        /// </summary>
        /// <param name="element"/>
        /// <returns></returns>
        public XmlNode OverlapMethod(string ID)
        {
            // The ID is put into the XPath as text, so a double quote in it breaks the query.
            return timingInfoDoc.SelectSingleNode("/TimingInformation/OverlapMethod[@TimingInformationID=\"" + ID + "\"]");
        }

        #region TimingInfoChanged Event

        /// <summary>
        /// This field defines a local event handler.
        /// </summary>
        private EventHandler<TimingInfoArgs> localTimingInfoChanged;

        /// <summary>
        /// This eventhandler is used by classes to add and remove event handlers
        /// for the TimingInfoChanged event of this class.
        /// </summary>
        public event EventHandler<TimingInfoArgs> TimingInfoChanged
        {
            add
            {
                lock (SyncLock)
                {
                    localTimingInfoChanged += value;
                } // end lock
            }
            remove
            {
                lock (SyncLock)
                {
                    localTimingInfoChanged -= value;
                } // end lock
            }
        }

        /// <summary>
        /// This method exists to ensure that all handlers are checked for nulls prior to being called.
        /// </summary>
        /// <param name="args"></param>
        private void RaiseTimingInfoChanged(TimingInfoArgs args)
        {
            // Copying to a local variable keeps a handler removed on another thread from leaving a
            // null delegate to call.
            EventHandler<TimingInfoArgs> handler = localTimingInfoChanged;
            if (handler != null)
            {
                handler(this, args);
            }
        }
        #endregion

        #region IDisposable Members

        public void Dispose()
        {
            lock (SyncLock)
            {
                // Only clears the singleton, which lets Create run again; the document is left as
                // it is.
                instance = null;
            }
        }

        #endregion
    }
}

using System;
using System.Xml;
using System.Security.Cryptography;
using System.Runtime.InteropServices;

namespace TELBEZO.SYTAREX.Security
{
	/// <summary>
	/// Summary description for EnhancedDigest.
	/// </summary>
	[ComVisible(true)]
	[ClassInterface(ClassInterfaceType.None)]
	[Guid("D7E6621F-DE66-4ddd-B114-F04E0313035C")]
	public class EnhancedDigest: IEnhancedDigest
	{
		/// <summary>
		/// This guy's COM visible and this is it's constructor.
		/// </summary>
		public EnhancedDigest()
		{
		}
		
		/// <summary>
		/// Creates an SYTAREX Enhanced digest for the specified piece of xml.  The digest is added to the
		/// resulting xml.
		/// The algorithm used is SHA256 of byte[](XmlData+SecretKey)
		/// </summary>
		/// <param name="xmlData">The xml data to create a digest for</param>
		/// <param name="SecretKey">Secret key used to determine the digest</param>
		/// <param name="XPath">The xpath for the piece of data we are interested in</param>
		/// <returns>The original xml with the digest attributes added as specified</returns>
		public string AddDigest(string xmlData, string SecretKey, string XPath)
		{
			try
			{
				XmlDocument docResult = new XmlDocument();
				docResult.PreserveWhitespace = true;
				docResult.LoadXml(xmlData);

				//this node gets the new digest values
				XmlNode ResultSelection;
				ResultSelection = GetSelection(docResult, XPath);


				
				XmlDocument docForDigest = new XmlDocument();
				docForDigest.PreserveWhitespace = false;
				docForDigest.LoadXml(xmlData);

				//This node we use to create the digest, this is the node we pass to create digest. 
				XmlNode DigestSelection;
				DigestSelection = GetSelection(docForDigest, XPath);
				

				//need to manipulate the digest doc
				ReplaceDeclaration(docForDigest);
				RemoveDigestAttributes(ref DigestSelection);

				XmlAttribute newDigestValue         = docForDigest.CreateAttribute("DigestValue");
				XmlAttribute newDigestAlgorithmType = docForDigest.CreateAttribute("DigestAlgorithm");

				string algorithm = "";
				//compute the digest
				newDigestValue.Value = CalculateDigest(DigestSelection.OuterXml, SecretKey, ref algorithm);
				//save algorithm
				newDigestAlgorithmType.Value = algorithm;
				
				DigestSelection.Attributes.Append(newDigestValue);
				DigestSelection.Attributes.Append(newDigestAlgorithmType);
				
				//Need to add this to the resulting xml.
				XmlAttribute newResultDigestValue = docResult.CreateAttribute(newDigestValue.Name);
				XmlAttribute newResultAlgorithmType = docResult.CreateAttribute(newDigestAlgorithmType.Name);

				newResultDigestValue.Value = newDigestValue.Value;
				newResultAlgorithmType.Value = newDigestAlgorithmType.Value;

				//replace the digest values on the resulting node (remove them first to prevent doubling)
				RemoveDigestAttributes(ref ResultSelection);
				ResultSelection.Attributes.Append(newResultDigestValue);
				ResultSelection.Attributes.Append(newResultAlgorithmType);

				return docResult.OuterXml;
			}
			catch
			{
				//let them handle it
				throw;
			}			
		}

		/// <summary>
		/// Verifies the digest on the specified xml
		/// is valid.
		/// </summary>
		/// <param name="xmlData">The xml to verify the digest on</param>
		/// <param name="SecretKey">The secret key.</param>
		/// <param name="XPath">The xpath.</param>
		/// <returns>True if the digest is valid.</returns>
		public bool VerifyDigest( string xmlData, string SecretKey, string XPath) 
		{
			try
			{
				XmlDocument docForDigest = new XmlDocument();
				docForDigest.PreserveWhitespace = false;
				docForDigest.LoadXml(xmlData);
				
				XmlNode DigestSelection;
				DigestSelection = GetSelection(docForDigest, XPath);

				//replace the xml prolog, then remove and test the digest
				ReplaceDeclaration(docForDigest);

				XmlAttribute origDigestAttr = (XmlAttribute)DigestSelection.Attributes.GetNamedItem("DigestValue");
		
				//return false if there was not DigestValue atrribute
				if (origDigestAttr != null)
				{
					RemoveDigestAttributes(ref DigestSelection);
					string algorithm = "";
					string newDigest = CalculateDigest(DigestSelection.OuterXml,SecretKey, ref algorithm);
		
					return (newDigest == origDigestAttr.Value );
				}
				else
				{
					return false;
				}
			}
			catch
			{
				//let them handle it
				throw;
			}
		}

		/// <summary>
		/// Creates an SYTAREX Enhanced Digest Transport Instruction Key for the specified piece of data.
		/// The algorithm used is SHA256 of byte[](MethodInformation)
		/// </summary>
		/// <param name="MethodInformation">The method information to create a transport key on</param>
		/// <returns>A base-64 string representing the transport key.</returns>
		public string CreateTIKey(string MethodInformation)
		{
			//no secret key needed, hence the ""
			return CalculateDigest(MethodInformation,"");
			
		}

		#region Helper Functions

		/// <summary>
		/// Removes the XML declaration off the front of the Document
		/// and replaces with a fixed one that defines the encoding as UTF-16
		/// </summary>
		/// <param name="xmlDoc"></param>
		private void ReplaceDeclaration(XmlDocument xmlDoc) 
		{
			XmlNode firstNode = xmlDoc.FirstChild;
		
			//if there is a declaration remove it
			if (firstNode.NodeType == XmlNodeType.XmlDeclaration)
				xmlDoc.RemoveChild(firstNode);

			//insert a new valid declaration
			xmlDoc.InsertBefore(xmlDoc.CreateXmlDeclaration("1.0", "UTF-16", string.Empty), xmlDoc.DocumentElement);
		}

		/// <summary>
		/// Removes the digest attributes from the specified fence node.
		/// </summary>
		/// <param name="xmlNode">The node to remove the attributes from.</param>
		private void RemoveDigestAttributes(ref XmlNode xmlNode)
		{
			XmlAttribute attrTemp = (XmlAttribute)xmlNode.Attributes.GetNamedItem("DigestValue");
			if (attrTemp != null)
				xmlNode.Attributes.Remove(attrTemp);
			
			XmlAttribute attrTemp2 = (XmlAttribute)xmlNode.Attributes.GetNamedItem("DigestAlgorithm");
			if (attrTemp2 != null)
				xmlNode.Attributes.Remove(attrTemp2);
		}

		/// <summary>
		/// Get the xml node based on the XPath.  We start with the xmlDocument's DocumentElement node
		/// and then search relative to that.
		/// </summary>
		/// <param name="xmlDocument">The document we want to search.</param>
		/// <param name="XPath">The xpath</param>
		/// <returns>The xml node fence</returns>
		private XmlNode GetSelection(XmlDocument xmlDocument, string XPath)
		{
			XmlNode selection;

			//sanity check, empty string is root node
			if (XPath != String.Empty)
			{
				selection = xmlDocument.DocumentElement.SelectSingleNode(XPath);	
			}
			else
			{
				selection = xmlDocument.DocumentElement;
			}

			if ( selection == null)
				throw new System.FormatException(string.Format("XPath '{0}' does not return data.", XPath));
			
			return selection;
		}

		private string CalculateDigest(string textToDigest, string secretKey, ref string algorithm)
		{
			algorithm = "SHA256M";
			return CalculateDigest(textToDigest, secretKey);
		}

		/// <summary>
		/// Calculates the digest.
		/// </summary>
		/// <param name="textToDigest">The text to digest.</param>
		/// <param name="secretKey">The secret key.</param>
		/// <returns>base-64 encoded string representing the digest.</returns>
		private string CalculateDigest(string textToDigest, string secretKey)
		{
			SHA256Managed hash = new SHA256Managed();
			//use UTF-8 so every character is hashed; ASCII text gives the same bytes as before.
			byte[] enc = hash.ComputeHash(System.Text.Encoding.UTF8.GetBytes((textToDigest+secretKey)));
			return Convert.ToBase64String(enc, 0, enc.Length);
		}
	
		#endregion
	}


}

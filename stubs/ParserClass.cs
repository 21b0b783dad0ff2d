// Stand-in for the garviVan atom parser COM server: turns a Method's ATOMLINE/ATOM texts into
// <ATOMS><ATOM value="..."/></ATOMS>, with the method arguments in place of their SL.Name
// placeholders. It is a COM object to the runtime (see ParserClassCom), so the engine can release it.
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using System.Xml;

namespace garviVan
{
    [ComImport, Guid("5B0C7E1A-8F2D-4C6B-9E3A-1D4F7A2B6C90")]
    public class ParserClassCom
    {
    }

    public class ParserClass : ParserClassCom
    {
        static ParserClass()
        {
            ExtensibleClassFactory.RegisterObjectCreationCallback(outer => Marshal.GetIUnknownForObject(new object()));
        }

        public void ParseMethod(string latestPalXml, string methodXml, string arguments,
            out palParseMethod methodValid, out string description, out string atomListXml)
        {
            description = string.Empty;
            atomListXml = string.Empty;
            XmlDocument method = new XmlDocument();
            method.XmlResolver = null;
            try
            {
                method.LoadXml(methodXml);
            }
            catch (XmlException e)
            {
                methodValid = palParseMethod.palParseMethodNotValidMethod;
                description = e.Message;
                return;
            }
            if (method.DocumentElement.Name != "Method")
            {
                methodValid = palParseMethod.palParseMethodNotValidMethod;
                description = "The document is not a Method.";
                return;
            }

            // "Name=value;Name2=value2;"
            Dictionary<string, string> values = new Dictionary<string, string>();
            foreach (string pair in (arguments ?? string.Empty).Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
            {
                string[] nameValue = pair.Split(new[] { '=' }, 2);
                if (nameValue.Length == 2)
                    values[nameValue[0]] = nameValue[1];
            }

            XmlDocument atoms = new XmlDocument();
            XmlElement root = atoms.CreateElement("ATOMS");
            atoms.AppendChild(root);
            foreach (XmlNode atom in method.SelectNodes("/Method/ATOMLINE/ATOM"))
            {
                string text = atom.InnerText.Trim();
                if (!Regex.IsMatch(text, @"^\w+\(.*\)$"))
                {
                    methodValid = palParseMethod.palParseMethodBadAtom;
                    description = text;
                    return;
                }
                text = Regex.Replace(text, @"SL\.([\w.:]+)", m =>
                {
                    string value;
                    return values.TryGetValue(m.Groups[1].Value, out value) ? value : m.Value;
                });
                XmlElement element = atoms.CreateElement("ATOM");
                element.SetAttribute("value", text);
                root.AppendChild(element);
            }
            methodValid = palParseMethod.palParseMethodOK;
            atomListXml = atoms.OuterXml;
        }
    }
}

/*
 * Reads optional XML attributes into caller variables passed by ref. A missing or unparsable
 * attribute leaves the caller's earlier value in place, so that value acts as the default.
 */
using System.Xml;

namespace CXML_XMLHelper
{
    public static class XMLHelper
    {
        /// <summary>
        /// Overwrites value only when the text parses as a float. An absent attribute reads as
        /// empty text, fails to parse, and so changes nothing.
        /// </summary>
        public static void New_GetXmlAttract(XmlElement e, string name, ref float value)
        {
            float v;
            if (float.TryParse(e.GetAttribute(name), out v))
            {
                value = v;
            }
        }

        /// <summary>
        /// Same rule for int, so "12.5" or "" keeps the old value.
        /// </summary>
        public static void New_GetXmlAttract(XmlElement e, string name, ref int value)
        {
            int v;
            if (int.TryParse(e.GetAttribute(name), out v))
            {
                value = v;
            }
        }

        /// <summary>
        /// Checks whether the attribute is present, not what it holds, so an attribute written as
        /// empty still replaces value with "".
        /// </summary>
        public static void New_GetXmlAttract(XmlElement e, string name, ref string value)
        {
            if (e.HasAttribute(name))
            {
                value = e.GetAttribute(name);
            }
        }
    }
}

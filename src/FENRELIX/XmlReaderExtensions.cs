/*
 * Reads the current node's content as text and strips surrounding whitespace.
 */
using System.Xml;

namespace FENRELIX
{
    public static class XmlReaderExtensions
    {
        public static string ReadContentAsCleanString(this XmlReader reader)
        {
            return reader.ReadContentAsString().Trim();
        }
    }
}

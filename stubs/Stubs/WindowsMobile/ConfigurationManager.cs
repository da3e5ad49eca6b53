// Stand-in for the device's provisioning (Microsoft.WindowsMobile.Configuration): prints what it would process.
using System;
using System.Xml;

namespace Microsoft.WindowsMobile.Configuration
{
    public static class ConfigurationManager
    {
        public static XmlDocument ProcessConfiguration(XmlDocument configDoc, bool metadata)
        {
            Console.WriteLine("provisioning: " + configDoc.DocumentElement.InnerXml);
            return configDoc;
        }
    }
}

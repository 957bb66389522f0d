using System;
using System.Collections.Generic;
using System.Xml;

namespace DentalConfig.Utils
{
    /// <summary>
    /// As .net core does not implement IXmlNamespaceResolver on XmlSerializerNamespaces,
    /// this is a stub resolver whose members are not implemented
    /// </summary>
    public class XmlNamespaceResolverThatDoesNotImplementAnything : IXmlNamespaceResolver
    {
        /// <summary>
        /// Every member throws NotImplementedException, so this may only be passed where the
        /// resolver is never queried.
        /// </summary>
        public IDictionary<string, string> GetNamespacesInScope(XmlNamespaceScope scope)
        {
            throw new NotImplementedException();
        }

        public string LookupNamespace(string prefix)
        {
            throw new NotImplementedException();
        }

        public string LookupPrefix(string namespaceName)
        {
            throw new NotImplementedException();
        }
    }
}

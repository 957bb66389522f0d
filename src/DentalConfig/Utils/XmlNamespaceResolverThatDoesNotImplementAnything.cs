/*
 * Implements IXmlNamespaceResolver with all three members throwing NotImplementedException, so it
 * fills the interface but any lookup through it fails.
 */
using System;
using System.Collections.Generic;
using System.Xml;

namespace DentalConfig.Utils
{
	public class XmlNamespaceResolverThatDoesNotImplementAnything : IXmlNamespaceResolver
	{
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

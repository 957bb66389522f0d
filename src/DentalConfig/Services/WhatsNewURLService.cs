/*
 * Builds the What's New link from the configured base URL, appending a query string made only of
 * the parameters whose flags are enabled. An invalid base URL yields null rather than an
 * exception.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace DentalConfig.Services
{
	internal class WhatsNewURLService : IWhatsNewURLService
	{
		private IWhatsNewURLConfigService _config;

		public WhatsNewURLService(IWhatsNewURLConfigService Config)
		{
			_config = Config;
		}

		public bool IsWhatsNewURLValid()
		{
			// The URL must parse as an absolute URI; a relative path counts as invalid.
			return !String.IsNullOrEmpty(_config.ViewMenuWhatsNewUrl) && Uri.IsWellFormedUriString(_config.ViewMenuWhatsNewUrl, UriKind.Absolute);
		}

		public string GetWhatsNewURL()
		{
			if (!IsWhatsNewURLValid())
			{
				return null;
			}

			string url = _config.ViewMenuWhatsNewUrl;

			// Every parameter is built and escaped before filtering, so each config value is read
			// even when its flag is off; the order here is the order in the query.
			string queryString = ToQueryString(new List<Tuple<bool, string>>
			{
				new Tuple<bool, string>(_config.ViewMenuWhatsNewUrlAppendCurrentLanguage, "preferredlanguage=" + Uri.EscapeDataString(_config.LanguageId)),
				new Tuple<bool, string>(_config.ViewMenuWhatsNewUrlAppendProductName, "product=" + Uri.EscapeDataString(_config.VendorProductName)),
				new Tuple<bool, string>(_config.ViewMenuWhatsNewUrlAppendVersion, "version=" + Uri.EscapeDataString(_config.VersionString)),
				new Tuple<bool, string>(_config.ViewMenuWhatsNewUrlAppendBuildNumber, "build=" + Uri.EscapeDataString(_config.EngineBuild.ToString()))
			});
			// With no flag enabled, no question mark is added and the base URL is returned
			// unchanged.
			if (!String.IsNullOrEmpty(url) && !String.IsNullOrEmpty(queryString))
			{
				url = url + "?" + queryString;
			}

			return url;
		}

		private string ToQueryString(List<Tuple<bool, string>> parameters)
		{
			// Example: only language de and build 1234 enabled give
			// preferredlanguage=de&build=1234.
			return String.Join('&', from tuple in parameters where tuple.Item1 select tuple.Item2);
		}
	}

}

/*
 * Named List types for Language and Country values, each with an explicit public parameterless
 * constructor.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace DentalConfig
{
	public class LanguageList : List<Language>
	{
		public LanguageList()
		{

		}
	}

	public class CountryList : List<Country>
	{
		public CountryList()
		{

		}
	}
}

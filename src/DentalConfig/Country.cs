/*
 * Represents a country by its short name alone. Equality and hashing compare only ShortName, and
 * FullName looks up a translated display name through ConfigBase.Translation. FullName carries
 * XmlIgnore, so XML serialization sees only ShortName.
 */
using System;
using System.Xml.Serialization;

namespace DentalConfig
{
	public class Country
	{
		private Country() { }

		public Country(string country)
		{
			_shortName = country;
		}

		/// <summary>
		/// Equality is decided by ShortName alone, using ordinal string comparison. A null argument
		/// or a non-Country object gives false, and so does a name that is null on only one side.
		/// </summary>
		public override bool Equals(object obj)
		{
			Country other = obj as Country;

			if (other == null)
			{
				return false;
			}

			else if (object.ReferenceEquals(this, other) == true)
			{
				return true;
			}
			else
			{
				string _shortNameFirst = this._shortName;
				string _shortNameSecond = other.ShortName;

				if ((_shortNameFirst == null && _shortNameSecond != null)
					|| (_shortNameFirst != null && _shortNameSecond == null))
				{
					return false;
				}
				else
				{
					return _shortNameFirst.Equals(_shortNameSecond);
				}
			}
		}

		/// <summary>
		/// Matches Equals, since equal short names give equal hashes; a null name hashes to 0.
		/// </summary>
		public override int GetHashCode()
		{
			if (ShortName != null)
			{
				return ShortName.GetHashCode();
			}
			else
			{
				return 0;
			}
		}

		private string _shortName;

		public virtual string ShortName
		{
			get
			{
				return _shortName;
			}

			set
			{
				_shortName = value;
			}
		}

		/// <summary>
		/// TRANSLATION
		/// </summary>
		[XmlIgnore]
		public virtual string FullName
		{
			get
			{
				// ShortName is returned if there is no translation. The lookup key is the short
				// name followed by ".Country".
				string countryString;

				if (!ConfigBase.Translation.TryTranslate(ShortName + ".Country", out countryString)) {
					countryString = this.ShortName;
				}

				return countryString;
			}
		}
	}
}

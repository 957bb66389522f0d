/*
 * Holds the country and language lists read from an XML culture file. Load deserializes a second
 * instance with the serializer ConfigBase supplies for this type and copies its two lists onto
 * this instance, so existing references to the provider stay valid.
 */
using System.IO;
using System.Xml.Serialization;

namespace DentalConfig
{
  [XmlType("CultureInfo")]
  public class CultureProvider
  {
    CountryList _CountryList = new CountryList();
    LanguageList _LanguageList = new LanguageList();
    
    public CultureProvider()
    {
    }

    public CountryList CountryList
    {
      get { return _CountryList; }
      set { _CountryList = value; }
    }
    public LanguageList LanguageList
    {
      get { return _LanguageList; }
      set { _LanguageList = value; }
    }

    public void Load(string cultureFile)
    {
      CultureProvider cultureProvider;
      // The stream is closed before the lists are copied. A missing or malformed file throws here
      // or in Deserialize and leaves both lists unchanged.
      using (Stream stream = File.OpenRead(cultureFile))
        cultureProvider = (CultureProvider)ConfigBase.GetXmlSerializer(typeof(CultureProvider)).Deserialize(stream);
      this.CountryList = cultureProvider.CountryList;
      this.LanguageList = cultureProvider.LanguageList;
    }
  }
}

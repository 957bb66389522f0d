/*
 * Holds a keyword and its translated text for serialization, and declares an exception type for
 * untranslated strings.
 */
using System;
using System.Xml.Serialization;

namespace DentalConfig
{
  [Serializable]
  public class Translation
  {
    public string Keyword;
    public string Text;
    public string SourceKeyword;

    /// <summary>
    /// Starts both strings empty. SourceKeyword stays null under both constructors.
    /// </summary>
    public Translation() 
    {
      this.Keyword = "";
      this.Text = "";
    }

    public Translation(string key, string trans)
    {
      this.Keyword = key;
      this.Text = trans;
    }
  }

  public class UntranslatedStringException : System.Exception
  {
    public UntranslatedStringException(string s)
    {   
    }
  }
}//End namespace DentalConfig

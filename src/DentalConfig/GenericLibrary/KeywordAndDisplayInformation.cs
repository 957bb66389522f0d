/*
 * Pairs a lookup keyword with the text shown to users, and the keyword falls back to the display
 * text when none was given. Equals, GetHashCode and the == and != operators all compare only this
 * effective keyword, so two entries with the same keyword but different display text count as
 * equal.
 */
namespace DentalConfig.GenericLibrary
{
    public struct KeywordAndDisplayInformation
    {
        private string _Keyword;
        public string Keyword
        {
            // Example: new KeywordAndDisplayInformation(null, "Molar").Keyword yields "Molar".
            get { return (_Keyword == null) ? DisplayInformation : _Keyword; }
        }

        public string DisplayInformation;

        public KeywordAndDisplayInformation(string keyword, string displayinformation)
        {
            this._Keyword = keyword;
            this.DisplayInformation = displayinformation;
        }

        public override string ToString()
        {
            return DisplayInformation;
        }

        public override bool Equals(object obj)
        {
            if (obj is KeywordAndDisplayInformation)
            {
                var x = (KeywordAndDisplayInformation)obj;
                return this.Keyword == x.Keyword;
            }
            else
            {
                return false;
            }
        }

        public override int GetHashCode()
        {
            // Keyword is null only when both fields are null, as in
            // default(KeywordAndDisplayInformation), which hashes to 0.
            return (Keyword == null) ? 0 : Keyword.GetHashCode();
        }

        public static bool operator ==(KeywordAndDisplayInformation k1, KeywordAndDisplayInformation k2)
        {
            return k1.Equals(k2);
        }
        public static bool operator !=(KeywordAndDisplayInformation k1, KeywordAndDisplayInformation k2)
        {
            return !k1.Equals(k2);
        }
    }
}

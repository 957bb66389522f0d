using System.Runtime.CompilerServices;
using System.Windows.Media;

namespace DentalConfig
{
  public class HistoryFilter
  {
    public string Text
    {
      get;
      set;
    }

    public ImageSource Icon
    {
      get;
      set;
    }

    public bool HasIcon
    {
      get;
      set;
    }

    /// <summary>
    /// A null icon marks the All option: Icon stays null and HasIcon stays false.
    /// </summary>
    public HistoryFilter(string text, ImageSource icon = null)
    {
      Text = text;
      if (icon == null) return;//Means -> All Items filter.Just leave out Icon
      Icon = icon;
      HasIcon = true;
    }
  }
}//end namespace DentalConfig

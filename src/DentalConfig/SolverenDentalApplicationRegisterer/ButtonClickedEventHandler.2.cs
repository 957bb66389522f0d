/*
 * Callback that receives the registerer event arguments when a button is clicked.
 */
namespace DentalConfig.SolverenDentalApplicationRegisterer
{
  public delegate void ButtonClickedEventHandler(AppRegistererEventArgs e);
}

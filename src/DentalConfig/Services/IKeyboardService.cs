/*
 * Reports whether Shift or Ctrl is held down right now.
 */
namespace DentalConfig.Services
{
    public interface IKeyboardService
    {
        bool IsShiftPressed { get; }

        bool IsCtrlPressed { get; }
    }
}

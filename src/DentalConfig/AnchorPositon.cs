/*
 * Serializable 16-bit flags for anchor sides; Left | Top combines to 5, and None is 0.
 */
using System;

namespace DentalConfig
{
    [Serializable]
    [Flags]
    public enum AnchorPositon 
        : Int16
    {
        None = 0,
        Left = 1,
        Right = 2,
        Top = 4,
        Bottom = 8,
        Inside = 16,
        Outside = 32,
        CenterHorizontal = 64
    }
}

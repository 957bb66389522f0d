/*
 * Int32 identifiers of control operations, of which only one is declared.
 */
using System;

namespace DentalConfig
{
    public enum ControlOperation 
        : Int32
    {
        SpaceRuler_AllowFreeformingInScene
    }
}

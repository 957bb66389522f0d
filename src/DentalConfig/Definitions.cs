/*
 * Shared UI definitions: a control-operation enum, a serializable window position token with
 * optional DPI and relative-screen values, bit flags for hosted browser UI options, browser
 * compatibility mode numbers, and anchor side flags. The token and the anchor enum are
 * serializable, so renaming fields or renumbering members changes what stored data means.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Xml.Serialization;

namespace DentalConfig {   
    /// <summary>
    /// Describes the behavior of the conbtrol to implement "free-forming in scene"
    /// </summary>
    public enum ControlOperation {
        /// <summary>
        /// This is the only member, so it has value 0, which is also the default of an unset
        /// ControlOperation.
        /// </summary>
        SpaceRuler_AllowFreeformingInScene

    }    

    [Serializable]
    [welnodor.GenerateXmlSerializerInclude]
    public struct WindowPositionToken {
        /// <summary>
        /// The size and position are plain ints, while the DPI fields are nullable, so a token
        /// saved without DPI data reads back as null, not zero.
        /// </summary>
        public int Left;
        public int Top;
        public int Width;
        public int Height;
        public double? DpiScaleX;
        public double? DpiScaleY;
        public double? DpiX;
        public double? DpiY;
        public double? RelativePositionOnScreenX;
        public double? RelativePositionOnScreenY;
        /// <summary>
        /// This is a flags value, so sides are combined with |; for example, Left | Top is 5.
        /// </summary>
        public AnchorPositon AnchorPosition;
        /// <summary>
        /// In a default token, maximized is false and every nullable field is null.
        /// </summary>
        public bool maximized;
    }    

    /// <summary>
    /// Each member is a single bit, combined with |. No member uses 0x00008000, and none is 0, so
    /// an empty set has no name.
    /// </summary>
    [Flags]
    public enum HostUIFlags : int {
        DIALOG = 0x00000001,
        DISABLE_HELP_MENU = 0x00000002,
        NO3DBORDER = 0x00000004,
        SCROLL_NO = 0x00000008,
        DISABLE_SCRIPT_INACTIVE = 0x00000010,
        OPENNEWWIN = 0x00000020,
        DISABLE_OFFSCREEN = 0x00000040,
        FLAT_SCROLLBAR = 0x00000080,
        DIV_BLOCKDEFAULT = 0x00000100,
        ACTIVATE_CLIENTHIT_ONLY = 0x00000200,
        OVERRIDEBEHAVIORFACTORY = 0x00000400,
        CODEPAGELINKEDFONTS = 0x00000800,
        URL_ENCODING_DISABLE_UTF8 = 0x00001000,
        URL_ENCODING_ENABLE_UTF8 = 0x00002000,
        ENABLE_FORMS_AUTOCOMPLETE = 0x00004000,
        ENABLE_INPLACE_NAVIGATION = 0x00010000,
        IME_ENABLE_RECONVERSION = 0x00020000,
        THEME = 0x00040000,
        NOTHEME = 0x00080000,
        NOPICS = 0x00100000,
        NO3DOUTERBORDER = 0x00200000,
        DISABLE_EDIT_NS_FIXUP = 0x00400000,
        LOCAL_MACHINE_ACCESS_CHECK = 0x00800000,
        DISABLE_UNTRUSTEDPROTOCOL = 0x01000000,
        HOST_NAVIGATES = 0x02000000,
        ENABLE_REDIRECT_NOTIFICATION = 0x04000000,
        USE_WINDOWLESS_SELECTCONTROL = 0x08000000,
        USE_WINDOWED_SELECTCONTROL = 0x10000000,
        ENABLE_ACTIVEX_INACTIVATE_MODE = 0x20000000,
        DPI_AWARE = 0x40000000
    }

    /// <summary>
    /// Values are explicit and not in declaration order, so compare and store the numbers, not
    /// positions; IE7 has no Force_ variant.
    /// </summary>
    public enum IECompatMode {
        Force_IE11 = 11001,
        IE11 = 11000,
        Force_IE10 = 10001,
        IE10 = 10000,
        Force_IE9 = 9999,
        IE9 = 9000,
        Force_IE8 = 8888,
        IE8 = 8000,
        IE7 = 7000,
    }

    /// <summary>
    /// These are short-backed flags; the largest member is 64, so every combination fits in 7 bits.
    /// </summary>
    [Serializable]
    [Flags]
    public enum AnchorPositon : short {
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

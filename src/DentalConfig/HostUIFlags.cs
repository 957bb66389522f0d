using System;

namespace DentalConfig
{
  /// <summary>Defines, which flags to use to show the AXWebBrowser according to http://msdn.microsoft.com/en-us/library/aa753276.aspx. </summary>
  [Flags]
  public enum HostUIFlags
    : int
  {
    /// <summary>
    /// Every member is a distinct power of two matching the browser host UI flag bits, so combine
    /// them with bitwise OR and never renumber. The highest value, DPI_AWARE at 1073741824, is bit
    /// 30, so the int sign bit stays unused.
    /// </summary>
    DIALOG = 1,
    /// <summary>
    /// DIALOG and DISABLE_HELP_MENU are bits 0 and 1. Zero, meaning no flags, has no named member.
    /// </summary>
    DISABLE_HELP_MENU = 2,
    /// <summary>Sets the border of the Web document to be thin. The thin style is a 3D border without the outer flat edge. </summary>
    NO3DBORDER = 4,
    /// <summary>If set to 0, causes scrollbars not to appear. Note that when set to off, the behavior of the WebBrowser Control is such that scrolling is disabled, but dynamic positioning and scroll APIs still work. In this case, if you want to clip a site outside its natural width, use something like &lt;body style="overflow: hidden"&gt;. This flag is not supported in Windows CE. </summary>
    SCROLL_NO = 8,
    /// <summary>Prevents scripts from running when the WebBrowser Control is UI-inactive. In this case, you cannot call scripts inside the browser. You should disable this flag if scripts are being used to change page content. This flag is not supported in Windows CE. </summary>
    DISABLE_SCRIPT_INACTIVE = 16,
    /// <summary>All links that can be opened in a new window are opened in a new window in Internet Explorer. This flag is not supported in Windows CE. </summary>
    OPENNEWWIN = 32,
    /// <summary>Disables off-screen optimization on painting.Notes: Earlier versions of Wininet.dll do not support this value. We recommend that you check the version of Wininet.dll before using.Windows Embedded CE 6.0: This flag is not supported. </summary>
    DISABLE_OFFSCREEN = 64,
    /// <summary>Applies a flat border to scroll bars instead of a 3-D border. This flag is not supported in Windows CE. </summary>
    FLAT_SCROLLBAR = 128,
    DIV_BLOCKDEFAULT = 256,
    ACTIVATE_CLIENTHIT_ONLY = 512,
    OVERRIDEBEHAVIORFACTORY = 1024,
    CODEPAGELINKEDFONTS = 2048,
    /// <summary>Disables the UTF-8 encoding of URLs for the document. This flag is not supported in Windows CE. </summary>
    URL_ENCODING_DISABLE_UTF8 = 4096,
    /// <summary>Encodes characters in the path part of a URL as UTF-8. The behavior is similar to that when using UrlEncode, except that a UTF-8 encoding is used instead of the code-page encoding. This flag is allowed for both HTTP and File URLs. This flag is not supported in Windows CE. </summary>
    URL_ENCODING_ENABLE_UTF8 = 8192,
    /// <summary>Enables forms autocompletion. This flag is not supported in Windows CE. </summary>
    ENABLE_FORMS_AUTOCOMPLETE = 16384,
    /// <summary>
    /// No member uses 32768. The sequence jumps from ENABLE_FORMS_AUTOCOMPLETE at 16384 straight to
    /// 65536.
    /// </summary>
    ENABLE_INPLACE_NAVIGATION = 65536,
    IME_ENABLE_RECONVERSION = 131072,
    /// <summary>Applies theme on hyperlinks in pages as well as scroll bars. This flag is not supported in Windows CE. </summary>
    THEME = 262144,
    /// <summary>Disables theme on hyperlinks in pages as well as scroll bars. This flag is not supported in Windows CE. </summary>
    NOTHEME = 524288,
    NOPICS = 1048576,
    NO3DOUTERBORDER = 2097152,
    DISABLE_EDIT_NS_FIXUP = 4194304,
    /// <summary>Checking Zone to access a local path remotely. This flag is not supported in Windows CE. </summary>
    LOCAL_MACHINE_ACCESS_CHECK = 8388608,
    /// <summary>Disables the request of ActiveX(res:) protocol. This flag is not supported in Windows CE. </summary>
    DISABLE_UNTRUSTEDPROTOCOL = 16777216,
    HOST_NAVIGATES = 33554432,
    ENABLE_REDIRECT_NOTIFICATION = 67108864,
    /// <summary>Use windowless select controls instead of ActiveX-based ComboBox and ListBox controls. This flag is not supported in Windows CE. </summary>
    USE_WINDOWLESS_SELECTCONTROL = 134217728,
    /// <summary>
    /// Counterpart of USE_WINDOWLESS_SELECTCONTROL. The two choices are held in separate bits, not
    /// as on and off of one bit, and THEME and NOTHEME are split the same way.
    /// </summary>
    USE_WINDOWED_SELECTCONTROL = 268435456,
    /// <summary>Requests that ActiveX controls that return OLEMISC_ACTIVATEWHENVISIBLE as their MiscStatus bits be made inactive. If they can be windowless-inactivated (OLEMISC_INACTIVATEWHENVISIBLE), they are made inactive. This flag is not supported in Windows CE. </summary>
    ENABLE_ACTIVEX_INACTIVATE_MODE = 536870912,
    /// <summary>Force the WebBrowser Control to scale pixel graphics according to the display DPI of the screen.</summary>
    DPI_AWARE = 1073741824
  }
}

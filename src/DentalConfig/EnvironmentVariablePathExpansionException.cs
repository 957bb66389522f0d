/*
 * An exception for a path whose environment-variable expansion failed; it keeps the path before
 * and after expansion and builds a three-line message from them and the caller's text.
 */
using System.Text;

namespace DentalConfig;

public class EnvironmentVariablePathExpansionException : Exception
{
    #region ------------------- Properties -------------------

    public string PathBeforeExpansion { get; private set; }

    public string PathAfterExpansion { get; private set; }

    #endregion
    #region ------------------- Constructors -------------------

    /// <summary>
    /// Chains to the full constructor with no inner exception.
    /// </summary>
    public EnvironmentVariablePathExpansionException(string message, string pathBeforeExpansion,
        string pathAfterExpansion) : this(message, pathBeforeExpansion, pathAfterExpansion, null)
    {
    }

    public EnvironmentVariablePathExpansionException(string message, string pathBeforeExpansion,
        string pathAfterExpansion, Exception ex) : base(GetExpandedMessage(message, pathBeforeExpansion, pathAfterExpansion), ex)
    {
        PathBeforeExpansion = pathBeforeExpansion;
        PathAfterExpansion = pathAfterExpansion;
    }

    #endregion

    #region ------------------- Overides -------------------

    private static string GetExpandedMessage(string message, string pathBeforeExpansion, string pathAfterExpansion)
    {
        var sb = new StringBuilder();
        // With message "bad path", before "%X%\a" and after "%X%\a", the result is "Message: bad
        // path", then "Path before expansion: %X%\a", then "Path after expansion: %X%\a", each
        // line ending in \r\n.
        sb.AppendFormat("Message: {0}\r\n", message);
        sb.AppendFormat("Path before expansion: {0}\r\n", pathBeforeExpansion);
        sb.AppendFormat("Path after expansion: {0}\r\n", pathAfterExpansion);

        return sb.ToString();
    }

    #endregion
}

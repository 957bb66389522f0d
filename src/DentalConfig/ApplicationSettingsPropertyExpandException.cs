/*
 * Wraps a path-expansion failure with the settings type and the member whose value could not be
 * expanded, and builds a fixed three-line message from them.
 */
using System.Text;

namespace DentalConfig;
public class ApplicationSettingsPropertyExpandException : Exception
{
    #region ------------------- Properties -------------------

    public Type ApplicationSettingsType { get; private set; }

    public string PropertyOrMemberName { get; private set; }

    #endregion
    #region ------------------- Constructors -------------------

    /// <summary>
    /// The message must come from a static helper because base-constructor arguments are evaluated
    /// before this constructor body runs.
    /// </summary>
    public ApplicationSettingsPropertyExpandException(Type type, string propertyOrMemberName,
        EnvironmentVariablePathExpansionException ex) :
        base(GetExpandedMessage(type, propertyOrMemberName), ex)
    {
        ApplicationSettingsType = type;
        PropertyOrMemberName = propertyOrMemberName;
    }

    #endregion

    #region ------------------- Overrides -------------------

    private static string GetExpandedMessage(Type type, string propertyName)
    {
        var sb = new StringBuilder();
        sb.AppendLine("Error expanding property in application settings");
        // A null type prints "unknown", so the message can still be built; AppendLine uses
        // Environment.NewLine while the other lines use an explicit \r\n.
        sb.AppendFormat("Application setting type: {0}\r\n", type == null ? "unknown" : type.Name);
        sb.AppendFormat("Property or member: {0}\r\n", propertyName);

        return sb.ToString();
    }

    #endregion
}

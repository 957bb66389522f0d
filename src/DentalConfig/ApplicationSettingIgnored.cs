/*
 * Marker attributes for fields and properties of settings classes: four empty markers that exclude
 * a member from all settings handling, from XML, from user-settings XML or from the command line,
 * and one attribute that carries a value to force in released non-prototype builds. Two subclasses
 * of that attribute fix the value to false or to true.
 */
namespace DentalConfig;
[AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
public class ApplicationSettingIgnored : Attribute
{
}

[AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
public class ApplicationSettingIgnoredInXml : Attribute
{
}

[AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
public class ApplicationSettingIgnoredInUserSettingsXml : Attribute
{
}

[AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
public class ApplicationSettingIgnoredInCommandLine : Attribute
{
}

[AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
public class ApplicationSettingForceValueInReleasedNonPrototypeBuilds : Attribute
{
    /// <summary>
    /// Typed as object so any setting type fits; the two subclasses below store a boxed bool.
    /// </summary>
    public object Value;

    public ApplicationSettingForceValueInReleasedNonPrototypeBuilds(object value)
    {
        Value = value;
    }
}

[AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
public class ApplicationSettingForceToFalseInReleasedNonPrototypeBuilds : ApplicationSettingForceValueInReleasedNonPrototypeBuilds
{
    /// <summary>
    /// Passes false to the base, so readers of the base attribute see Value == false without
    /// handling this subclass separately.
    /// </summary>
    public ApplicationSettingForceToFalseInReleasedNonPrototypeBuilds() : base(false)
    {
    }
}

[AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
public class ApplicationSettingForceToTrueInReleasedNonPrototypeBuilds : ApplicationSettingForceValueInReleasedNonPrototypeBuilds
{
    public ApplicationSettingForceToTrueInReleasedNonPrototypeBuilds() : base(true)
    {
    }
}

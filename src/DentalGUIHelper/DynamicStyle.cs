using System.ComponentModel;
using System.Windows;

namespace DentalGUIHelper;

/// <summary>
/// Implements a <see cref="Style"/> that dynamically updates the base style from the key that is provided.
/// </summary>
/// <remarks>This style exposes a <see cref="DynamicBasedOnKey"/> property that updates the <see cref="Style.BasedOn"/>
/// item to the value in the resource collection with the matching key. If the requested key cannot be
/// found and the default fallback is used, the style will automatically switch to the default.</remarks>
[global::System.Diagnostics.CodeAnalysis.SuppressMessage("Globalization", "CA1303:Do not pass literals as localized parameters", Justification = "by design")]
public class DynamicStyle : Style
{
	private string _dynamicBasedOnKey;

	/// <summary>
	/// Gets or sets the resource lookup key used to retrieve the base style for this instance.
	/// </summary>
	/// <remarks>Setting this property updates the base style dynamically based on the key, allowing the style
	/// to reflect changes in the application resource dictionary. If the specified key is not found, the base style
	/// defaults to the style registered for the target type. This property must be set on the same thread that owns this
	/// instance.</remarks>
	[DefaultValue(null)]
	public string DynamicBasedOnKey
	{
		get
		{
			// VerifyAccess throws InvalidOperationException when called from a thread other than
			// the one that created this style.
			VerifyAccess();
			return _dynamicBasedOnKey;
		}
		set
		{
			VerifyAccess();

			_dynamicBasedOnKey = value;

			// A sealed style rejects changes to BasedOn, so once the style is in use the key is
			// stored but has no effect. The same applies while no Application object exists.
			if (IsSealed || Application.Current is null)
			{
				return;
			}

			// if failed to find the style from the key, fallback to default style automatically
			var basedOn = Application.Current.TryFindResource(_dynamicBasedOnKey) as Style ?? Application.Current.TryFindResource(TargetType) as Style;
			// The lookup runs only here. When neither the key nor TargetType resolves to a Style,
			// BasedOn becomes null.
			BasedOn = basedOn;
		}
	}
}

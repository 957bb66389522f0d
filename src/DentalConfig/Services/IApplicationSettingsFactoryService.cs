namespace DentalConfig.Services
{
	/// <summary>
	/// Factory that creates a settings provider and initializes it
	/// </summary>
	public interface IApplicationSettingsFactoryService
	{
		/// <summary>
		/// Gets the settings class name of the associated settings provider. 
		/// This is handy if dependencies to a specific settings provider need to be resolved.
		/// </summary>
		string SettingClassName { get; }

		/// <summary>
		/// Creates an instance.
		/// </summary>
		/// <returns>The instance.</returns>
		ApplicationSettingsProviderBase CreateInstance();
	}
}

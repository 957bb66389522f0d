namespace DentalConfig.Services.Interface
{
	/// <summary>
	///  Service contract for user manuel configuration services.
	/// </summary>
	public interface IUserManualConfigService
	{
		/// <summary>
		/// Gets the path of user manual.
		/// </summary>
		string UserManualPath { get; }

		/// <summary>
		/// Gets the path of English user manual.
		/// </summary>
		string PathOfEnglishManual { get; }
	}
}

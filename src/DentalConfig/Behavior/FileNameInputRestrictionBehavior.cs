/*
 * Limits text box input to strings the file-system service reports as containing only valid
 * file-name characters. The service is taken from DependencyLocator on first use, unless one was
 * assigned through the internal setter beforehand.
 */
namespace DentalConfig.Behavior
{
  #region Using Declarations


  using DentalConfig.Ioc;
  using DentalConfig.Services.FileSystem;

  #endregion

  public class FileNameInputRestrictionBehavior : TextBoxInputRestrictionBehavior
  {
    #region Private Fields

    private IFileSystemService _fileSystemService;

    #endregion

    #region Internal Properties

    internal IFileSystemService FileSystemService
    {
      get => this._fileSystemService ?? (this._fileSystemService = DependencyLocator.GetDependency<IFileSystemService>());
      set => this._fileSystemService = value;
    }

    #endregion

    #region Public Methods and Operators

    public override bool IsInputAllowed(string text)
    {
      return this.FileSystemService.GetFileNameOnlyContainsValidChars(text);
    }

    #endregion
  }
}

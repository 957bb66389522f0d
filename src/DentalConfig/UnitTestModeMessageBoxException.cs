using System;

namespace DentalConfig
{
    /// <summary>
    /// Thrown instead of showing a message box while ApplicationSettings.UnitTestMode is on, so a
    /// test that reaches a dialog fails and tells which one.
    /// </summary>
    public class UnitTestModeMessageBoxException : Exception
    {
        public UnitTestModeMessageBoxException(string title, string description)
            : base("MessageBox shown in unit test mode: Title=\"" + title + "\", Description=\"" + description + "\"")
        {
            Title = title;
            Description = description;
        }

        public string Title { get; }
        public string Description { get; }
    }
}

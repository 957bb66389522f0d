/*
 * Collects validation issues and turns them into text for dialogs. ValidateResult holds a list of
 * Issue objects and splits it by severity and by whether an issue is tied to a file. It formats
 * warning and error blocks, merges results with +, and converts to bool, where true means no
 * errors. Issue stores entry, file name, message, severity and verbosity with change notification.
 * It renders itself through ToStringExtended, and its equality and hash code are both based on
 * that rendered text.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Xml.Serialization;
using System.IO;
using System.Security.AccessControl;
using System.Windows.Xps;
using System.Xml.Schema;
using System.Reflection;
using System.Windows.Media.Media3D;
using System.Windows.Media.Animation;
using System.Collections;
using System.Runtime.CompilerServices;
using DentalConfig.TypeExtensions;

namespace DentalConfig.GenericLibrary
{
    public static class ExtensionMethods
    {
        /// <summary>
        /// Each issue is rendered and the pieces are joined with postfix + delimiter + prefix, so
        /// every item is wrapped. For example, "A" and "B" with delimiter "\n", prefix "- " and
        /// postfix ";" give "- A;\n- B;". An empty source returns "" with no prefix or postfix.
        /// </summary>
        public static string ToStringFormated(this IEnumerable<ValidateResult.Issue> source,
                                              string issueDelimiter = "\n", string issuePrefix="", string issuePostfix="",
                                              Func<ValidateResult.Issue, string> customIssueToStringConverter = null)
        {
            var returnString = string.Join(issuePostfix + issueDelimiter + issuePrefix, customIssueToStringConverter == null ? source.Select(issue => issue.ToString())
                                                                                        : source.Select(issue => customIssueToStringConverter(issue)));

            // if there was anything - apply this as prefix and postfix to the whole message
            if (!string.IsNullOrEmpty(returnString))
                returnString = issuePrefix + returnString + issuePostfix;

            return returnString;
        }
    }

    public class ValidateResult
    {
        public enum VerbosityLevel
        {
            LibraryUser,
            LibraryCreator,
            LibraryValidator,
            SoftwareDeveloper
        }

        /// <summary>
        /// A plain public field rather than a readonly one, so it can be replaced; the bool
        /// conversion below does this.
        /// </summary>
        public List<Issue> Issues = new List<Issue>();

        [XmlIgnore] public string FileWarningsPreample        = "\n\n\nThe following files are containing warnings and may not be suitable for use: \n\n";
        [XmlIgnore] public string FileWarningsPostMessage     = "\n\nTip: You can get a detailed warning description when selecting the file(s) again, or enable verbose error in settings menu. \n\n";
        /// <summary>
        /// Format slots: {0} severity, {1} entry text, {2} file text, {3} message, {4} verbosity as
        /// int. This dialog form therefore shows only the entry and the message.
        /// </summary>
        [XmlIgnore] public Func<Issue, string> IssueToStringForDialog     = issue => issue.ToStringExtended("{1} {3}", "'{0}'", " file '{0}'");
        [XmlIgnore] public Func<Issue, string> FileIssueToStringForDialog = issue => issue.ToStringExtended("- {1}{2} {3}", "'{0}'", " file '{0}'");

        [XmlIgnore] public string FileErrorsPreample          = "\n\n\nThe following files are containing errors and is not suitable for use: \n\n";
        [XmlIgnore] public string FileErrorsPostMessage       = "\n\nTip: You can get a detailed error description when selecting the file(s) again, or enable verbose error in settings menu. \n\n";

        


        public ValidateResult()
        {
        }
        /// <summary>
        /// Both copying constructors add the same Issue references rather than clones, so changing
        /// an Issue affects every result that holds it.
        /// </summary>
        public ValidateResult(IEnumerable<Issue> issues)
        {
            this.Issues.AddRange(issues);
        }
        public ValidateResult(ValidateResult other)
        {
            this.Issues.AddRange(other.Issues);
        }

        [XmlIgnore] public bool VerboseDialogMessages { get; set; }

        /// <summary>
        /// The Where queries are re-evaluated on each access. Errors and FileErrors split
        /// ErrorsAndFileErrors by IsFileSpecific, and the warning properties split the same way.
        /// </summary>
        public IEnumerable<Issue> Errors         => Issues.Where(r =>   r.Severity == Severity.Error && !r.IsFileSpecific);
        public IEnumerable<Issue> ErrorsAndFileErrors => Issues.Where(r =>   r.Severity == Severity.Error);

        public IEnumerable<Issue> Warnings       => Issues.Where(r => r.Severity == Severity.Warning && !r.IsFileSpecific);
        public IEnumerable<Issue> WarningsAndFileWarnings    => Issues.Where(r => r.Severity == Severity.Warning);
            
        public IEnumerable<Issue> FileWarnings   => Issues.Where(r => r.Severity == Severity.Warning && r.IsFileSpecific);
        public IEnumerable<Issue> FileErrors     => Issues.Where(r =>   r.Severity == Severity.Error && r.IsFileSpecific);

        public class Issue : System.ComponentModel.INotifyPropertyChanged
        {
            /// <summary>
            /// Set only by the two full constructors; the parameterless constructor leaves it
            /// false.
            /// </summary>
            private readonly bool _showOnlyRootEntry;
            private string _Message = "";
            private object? _Entry;
            private string? _Filename;
            private Severity _Severity;
            private VerbosityLevel _Verbosity = VerbosityLevel.LibraryCreator;

            [XmlIgnore]
            public object? Entry { get => _Entry; set { _Entry= value; RaisePropertyChanged();} }
            /// <summary>
            /// IsFileSpecific is derived from Filename, so the setter raises a change notification
            /// for it as well.
            /// </summary>
            public string? Filename { get => _Filename; set { _Filename = value; RaisePropertyChanged(); RaisePropertyChanged(nameof(IsFileSpecific));} }
            public string Message { get => _Message; set { _Message = value; RaisePropertyChanged();} }
            public Severity Severity { get => _Severity; set { _Severity = value; RaisePropertyChanged(); } }
            /// <summary>
            /// Any non-null Filename, including an empty string, makes the issue file-specific.
            /// </summary>
            public bool IsFileSpecific => Filename != null;
            // When a specific verbose level is associated with the error, set it here 
            public VerbosityLevel Verbosity { get => _Verbosity; set { _Verbosity = value; RaisePropertyChanged(); } }


            /// <summary>
            /// Leaves Severity at Error, the enum's zero value, and Verbosity at LibraryCreator
            /// from the field initializer.
            /// </summary>
            public Issue()
            {
            }
            // When an error comes from serialization exe, specify filename and message
            public Issue(object? entry, string? filename, string message, Severity severity = Severity.Error, VerbosityLevel verbosity = VerbosityLevel.LibraryCreator, bool showOnlyRootEntry = false)
            {
                this.Entry = entry;
                this.Filename = filename;
                this.Message = message;
                this.Severity = severity;
                this.Verbosity = verbosity;
                _showOnlyRootEntry = showOnlyRootEntry;
            }

            // When an error is serialized and a filename is not to be used, specify entry and message
            public Issue(object? entry, string message, Severity severity = Severity.Error, VerbosityLevel verbosity = VerbosityLevel.LibraryCreator, bool showOnlyRootEntry = false)
            {
                // Filename stays null, so an issue built this way never counts as file-specific.
                this.Entry = entry;
                this.Message = message;
                this.Severity = severity;
                this.Verbosity = verbosity;
                _showOnlyRootEntry = showOnlyRootEntry;
            }

            public override string ToString()
            {
                return ToStringExtended();
            }

            /// <summary>
            /// Entry text comes from the entry's
            /// DisplayInformationDescriptorForSelectedWithoutKeywords property when it exists,
            /// otherwise from ToString. With _showOnlyRootEntry set, only the text before the first
            /// ':' is kept, and Entry itself is replaced by that string, which raises
            /// PropertyChanged. Because ToString, Equals and GetHashCode all call this method, any
            /// of them can cause that replacement.
            /// </summary>
            public string ToStringExtended(string outputFormat = "[{0}][{4}]{1}{2}: {3}", string entryFormat = " entry '{0}'", string fileFormat = " file '{0}'")
            {
                var entryTxt = "";
                var fileTxt = "";

                if (Entry != null)
                {
                    var property = Entry.GetType().GetProperty("DisplayInformationDescriptorForSelectedWithoutKeywords");
                    if (property != null)
                    {
                        entryTxt = property.GetValue(Entry) as string;
                        if (_showOnlyRootEntry)
                        {
                            // For example, "Lib A : Implant 3" becomes "Lib A". Later calls then
                            // see a string Entry without that property and reach the same text
                            // through ToString.
                            entryTxt = entryTxt.Split(':').First().Trim();
                            Entry = entryTxt;
                        }
                    }
                    else
                    {
                        entryTxt = Entry.ToString();
                    }

                    if (entryTxt != "")
                        entryTxt = string.Format(entryFormat, entryTxt);
                }

                if (IsFileSpecific)
                {
                    if (fileTxt == "?")
                        fileTxt = "";

                    // Only the file name is shown, without its folder. If GetFileName throws,
                    // fileTxt stays empty and no file part is printed.
                    try
                    {
                        fileTxt = Path.GetFileName(Filename);
                    }
                    catch (Exception) { }

                    if (fileTxt != "")
                        fileTxt = string.Format(fileFormat, fileTxt);
                }

                // With the default formats, a Warning on entry "Lib A", file "C:\x\a.stl", message
                // "bad" and verbosity LibraryCreator gives "[Warning][1] entry 'Lib A' file
                // 'a.stl': bad".
                return string.Format(outputFormat, Severity.ToString(), entryTxt, fileTxt, Message, (int)Verbosity);
            }


            public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;


            /// <summary>
            /// Returns false and raises no notification when the new value equals the old one. The
            /// public setters above do not go through it and notify on every assignment.
            /// </summary>
            protected bool SetProperty<T>(ref T field, T value, [CallerMemberName] string? propertyName = null)
            {
                // Set property and notify only if value is different
                if (object.Equals(field, value))
                    return false;

                field = value;
                RaisePropertyChanged(propertyName);
                return true;
            }

            protected void RaisePropertyChanged([CallerMemberName] string? propertyName = null)
            {
                this.OnPropertyChanged(new System.ComponentModel.PropertyChangedEventArgs(propertyName));
            }

            protected virtual void OnPropertyChanged(System.ComponentModel.PropertyChangedEventArgs e)
            {
                PropertyChanged?.Invoke(this, e);
            }

            /// <summary>
            /// Two issues are equal when their default renderings match. Issues that differ only in
            /// something that rendering hides, such as the folder of the file path, therefore
            /// compare equal.
            /// </summary>
            public override bool Equals(object? obj)
            {
                var issue = obj as Issue;
                if (issue == null)
                    return false;
                return (this.ToString().Equals(issue.ToString()));
            }
            public override int GetHashCode()
            {
                return this.ToString().GetHashCode();
            }
        }
        /// <summary>
        /// Error is the zero value, so a default Severity is Error.
        /// </summary>
        public enum Severity
        {
            Error,
            Warning
        }

        /// <summary>
        /// Builds a fresh result with the default dialog strings and VerboseDialogMessages false;
        /// none of these settings are carried over from a or b. A null operand throws
        /// NullReferenceException.
        /// </summary>
        public static ValidateResult operator +(ValidateResult a, ValidateResult b)
        {
            var result = new ValidateResult();

            if (a.Issues.Any())
                result.Issues.AddRange(a.Issues);
            if (b.Issues.Any())
                result.Issues.AddRange(b.Issues);

            return result;
        }

        
        public bool ContainsErrorsOrFileErrors => ErrorsAndFileErrors.Any();

        public bool ContainsWarningsOrFileWarnings => WarningsAndFileWarnings.Any();

        /// <summary>
        /// Non-file warnings are separated by blank lines. If there are file warnings, the preamble
        /// and a dash-prefixed list follow, plus the tip unless VerboseDialogMessages is set. With
        /// no warnings the result is "".
        /// </summary>
        public string WarningsAndFileWarningsForDialog
        {
            get
            {
                var warningString = Warnings.ToStringFormated("\n\n", customIssueToStringConverter: IssueToStringForDialog);
                if (FileWarnings.Any())
                {
                    warningString += FileWarningsPreample
                                     + FileWarnings.ToStringFormated(customIssueToStringConverter: FileIssueToStringForDialog);
                    if(VerboseDialogMessages == false)
                        warningString += FileWarningsPostMessage;
                }
                return warningString;
            }
        }

        public string ErrorsAndFileErrorsForDialog
        {
            get
            {
                // Built exactly like the warnings text, but from the error lists and the error
                // preamble and tip.
                var errorString = Errors.ToStringFormated("\n\n", customIssueToStringConverter: IssueToStringForDialog);
                if (FileErrors.Any())
                {
                    errorString += FileErrorsPreample
                                   + FileErrors.ToStringFormated(customIssueToStringConverter: FileIssueToStringForDialog);
                    if (VerboseDialogMessages == false)
                        errorString += FileErrorsPostMessage;
                }
                return errorString;
            }
        }

        /// <summary>
        /// True means no errors of any kind; warnings alone never make the result false. A null
        /// result throws NullReferenceException.
        /// </summary>
        public static implicit operator bool(ValidateResult vr)
        {
            return !vr.ContainsErrorsOrFileErrors;
        }

        /// <summary>
        /// true becomes an empty result. false becomes one generic Error issue with no entry and no
        /// file, at LibraryCreator verbosity, so it is not file-specific.
        /// </summary>
        public static implicit operator ValidateResult(bool b)
        {
            return b ? new ValidateResult()
                     : new ValidateResult() { Issues = new List<Issue>() { new Issue(null, "Something is wrong with the mesh.", ValidateResult.Severity.Error, ValidateResult.VerbosityLevel.LibraryCreator)}};
        }
    }
}

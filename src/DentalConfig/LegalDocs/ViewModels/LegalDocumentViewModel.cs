using System.Collections.Generic;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Input;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using DentalConfig.LegalDocs.Models;
using System.Diagnostics;
using System.Linq;
using System.Text.RegularExpressions;
using DentalConfig.LegalDocuments.Services;

namespace DentalConfig.LegalDocs.ViewModels
{
    [DebuggerDisplay("Title={Title}, DocType={DocType}, IsChecked={IsChecked}")]
    public class LegalDocumentViewModel : ObservableObject
    {
        public string Title { get; private set; }
        public string Content { get; private set; }
        public LegalDocument Document { get; }
        public LegalDocumentType DocType { get; private set; }
        public delegate void AcceptDocumentNavigationButtonClickEventHandler(LegalDocumentViewModel sender);
        /// <summary>
        /// Assigned from the constructor argument rather than subscribed to externally, so the
        /// creator of the view model decides who handles navigation.
        /// </summary>
        public event AcceptDocumentNavigationButtonClickEventHandler AcceptDocumentNavigationButtonClick;

        private ILegalDocumentPreprocessor _preprocessor;
        
        private bool _isChecked;
        private ICommand _toggleIsCheckedCommand;
        private bool _canToggleIsChecked;
        
        /// <summary>
        /// The preprocessor runs once here, and Content is not recomputed later. The title key is
        /// built from the type, e.g. Eula gives "Legal.DocType.Eula".
        /// </summary>
        public LegalDocumentViewModel(LegalDocument document, AcceptDocumentNavigationButtonClickEventHandler navigationButtonClick, ILegalDocumentPreprocessor preprocessor = null)
        {
            Document = document;
            _preprocessor = preprocessor;
            Content = _preprocessor != null ? _preprocessor.Process(document.Content) : document.Content;
            DocType = document.Type;
            Title = ConfigBase.Translation["Legal.DocType."+document.Type.ToString()];
            AcceptDocumentNavigationButtonClick = navigationButtonClick;
        }

        /// <summary>
        /// Used for plain messages such as load errors: DocType is Unknown, Document stays null,
        /// and the accept sentence falls back to DefaultAcceptInlines.
        /// </summary>
        public LegalDocumentViewModel(string title, string content, ILegalDocumentPreprocessor preprocessor = null)
        {
            Title = title;
            _preprocessor = preprocessor;
            Content = _preprocessor != null ? _preprocessor.Process(content) : content;
            DocType = LegalDocumentType.Unknown;
            AcceptDocumentNavigationButtonClick = null; //caller cannot add any eventhandler
        }
        
        public bool IsChecked
        {
            get => _isChecked;
            set => SetProperty(ref _isChecked, value);
        }
        
        public ICommand ToggleIsCheckedCommand
        {
            get
            {
                // The command is created on first read and cached. When CanToggleIsChecked is
                // false, executing it silently does nothing rather than reporting itself disabled.
                _toggleIsCheckedCommand ??= new RelayCommand(() =>
                {
                    if (!CanToggleIsChecked)
                    {
                        return;
                    }
                    IsChecked = !IsChecked;
                });
                return _toggleIsCheckedCommand;
            }
        }
        
        /// <summary>
        /// Determines if IsChecked is allowed to be toggled.
        /// E.g. After the end of the document is reached, the user can toggle.
        /// </summary>
        public bool CanToggleIsChecked
        {
            get => _canToggleIsChecked;
            set => SetProperty(ref _canToggleIsChecked, value);
        }
        
        /// <summary>
        /// Each read creates a new list and Run, so no inline element instance is shared between
        /// two places in the view.
        /// </summary>
        public static List<Inline> DefaultAcceptInlines =>
            [
                new Run(ConfigBase.Translation["Legal.AgreeToLegalDocument"])
            ];

        private List<Inline> _acceptDocumentWithNavigationButtonInlines = null;
        
        /// <summary>
        /// Built on first read and cached, so later reads return the same Hyperlink with its single
        /// Click subscription.
        /// </summary>
        public List<Inline> AcceptDocumentWithNavigationButtonInlines
        {
            get
            {
                if(_acceptDocumentWithNavigationButtonInlines is not null)
                {
                    return _acceptDocumentWithNavigationButtonInlines;
                }
                
                _acceptDocumentWithNavigationButtonInlines = BuildAcceptInlines();
                return _acceptDocumentWithNavigationButtonInlines;
            }
        }

        private List<Inline> BuildAcceptInlines()
        {
            // Split "{0}" from things like  "By clicking on  "Accept" you agree to the {0} and {1}"
            // Result: ["By clicking on  "Accept" you agree to the ", " and ", ""]

            string[] parts = null;
            string hyperlinkText = null;
            switch (DocType)
            {
                // Unknown and unrecognised types get the generic sentence with no hyperlink and no
                // click subscription.
                case LegalDocumentType.Unknown: return DefaultAcceptInlines; //no need to split
                case LegalDocumentType.Cookies:
                    parts = Regex.Split(ConfigBase.Translation["Legal.AgreeToCookiePolicy"], @"{\d+}");
                    hyperlinkText = ConfigBase.Translation["Legal.DocType.Cookies"];
                    break;
                case LegalDocumentType.Eula:
                    parts = Regex.Split(ConfigBase.Translation["Legal.AgreeToEULA"], @"{\d+}");
                    hyperlinkText = ConfigBase.Translation["Legal.DocType.Eula"];
                    break;
                case LegalDocumentType.Privacy:
                    parts = Regex.Split(ConfigBase.Translation["Legal.AgreeToPrivacyNotice"], @"{\d+}");
                    hyperlinkText = ConfigBase.Translation["Legal.DocType.Privacy"];
                    break;
                case LegalDocumentType.Terms:
                    parts = Regex.Split(ConfigBase.Translation["Legal.AgreeToTermsConditions"], @"{\d+}");
                    hyperlinkText = ConfigBase.Translation["Legal.DocType.Terms"];
                    break;
                default:
                    return DefaultAcceptInlines; //unknown or new
            }

            Hyperlink hyperlink = new(new Run(hyperlinkText));
            hyperlink.Click += Hyperlink_Click;
              
            List<Inline> inlines = new();
            if (parts.Length == 0)
            {
                return DefaultAcceptInlines;
            }

            if(parts.Length == 1)
            {
                inlines.Add(new Run(parts[0].Trim()));
                inlines.Add(new Run(" (")); 
                inlines.Add(hyperlink);
                inlines.Add(new Run(")"));
            }
            else
            {
                inlines.Add(new Run(parts[0]));
                inlines.Add(hyperlink);
                for (int i = 1; i < parts.Length; i++)
                {
                    inlines.Add(new Run(parts[i]));
                }
            }
            return inlines;
        }

        private void Hyperlink_Click(object sender, RoutedEventArgs e)
        {
            // View models built with the title-and-content constructor have no handler, so a click
            // on them does nothing.
            AcceptDocumentNavigationButtonClick?.Invoke(this); //trigger
        }
    }
}

/*
 * Drives the legal documents dialog. LoadCommand and RetryCommand fetch documents from the service
 * or take a given list, wrap each in a LegalDocumentViewModel, and group them by Title for
 * display. Acceptance is enabled only when three flags hold together: text loaded, user scrolled
 * to the end, and every document checked. Scrolling to the end also unlocks the per-document
 * checkboxes. Accept and Decline raise Completed with RememberChoice, and the subscriber closes
 * the dialog. The constructors only set up state, so nothing is shown until LoadCommand runs.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Controls;
using System.Windows.Data;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using DentalConfig.LegalDocs.Models;
using DentalConfig.LegalDocs.Services;
using DentalConfig.LegalDocuments.Services;
using DentalConfig.Utils;
using EnumerableExtensions;

namespace DentalConfig.LegalDocs.ViewModels
{
    public class LegalDocumentsViewModel : ObservableObject
    {
        /// <summary>
        /// Raised when the user continues or declines. Subscriber sets DialogResult.
        /// </summary>
        public event Action<LegalDocumentsDialogResult, bool> Completed;

        private readonly ILegalDocumentService _service;

        private bool _rememberChoice;
        private string _readPrompt;
        private bool _panelScrolledToEnd;
        private bool _panelEULAAcceptanceTextAvailable;
        private bool _panelEULAAllLegalDocsAgreedOn;
        private bool _isLoadingLegalDocument;
        private IEnumerable<LegalDocumentsRequest> _documentRequests;
        private IEnumerable<LegalDocument> _documentsDTO; //used if documents are provided by calling program instead of loaded from server

        public ObservableCollection<LegalDocumentViewModel> Documents { get; } = new();
        
        /// <summary>
        /// One preprocessor instance is shared by every document view model that LoadAsync creates.
        /// </summary>
        private ILegalDocumentPreprocessor _preprocessor = new DialogButtonCaptionLegalDocumentPreprocessor();

        // ── UI bindings ──────────────────────────────────────────
        public bool RememberChoice
        {
            get => _rememberChoice;
            set => SetProperty(ref _rememberChoice, value);
        }

        public ICollectionView DocumentsView { get; }

        public string ReadPrompt
        {
            get => _readPrompt;
            set => SetProperty(ref _readPrompt, value);
        }

        /// <summary>
        /// Ensures user has scrolled document to end (for UX reasons)
        /// </summary>
        public bool PanelEULAScrolledToEnd
        {
            get => _panelScrolledToEnd;
            set
            {
                // Notifications and per-document updates run only on a real change, so repeated
                // scroll events with the same result do nothing. Setting the flag to false locks
                // every checkbox again, but already-checked documents stay checked.
                bool hasChanged = _panelScrolledToEnd != value;
                _panelScrolledToEnd = value;
                if (hasChanged)
                {
                    OnPropertyChanged(nameof(PanelEULAScrolledToEnd));
                    OnPropertyChanged(nameof(PanelEULAAcceptanceEnabled));

                    // updates let user toggle legal document acceptance
                    foreach (LegalDocumentViewModel d in Documents)
                    {
                        // Documents created later receive this value in LoadAsync, so new and
                        // existing entries agree.
                        d.CanToggleIsChecked = _panelScrolledToEnd;
                    }
                }
            }
        }

        /// <summary>
        /// Indicates whether the legal document text has been loaded successfully
        /// </summary>
        public bool PanelEULAAcceptanceTextAvailable
        {
            get => _panelEULAAcceptanceTextAvailable;
            set
            {
                // Unlike the scroll flag, this setter notifies even when the value is unchanged,
                // and it always refreshes the combined PanelEULAAcceptanceEnabled.
                _panelEULAAcceptanceTextAvailable = value;
                OnPropertyChanged(nameof(PanelEULAAcceptanceTextAvailable));
                OnPropertyChanged(nameof(PanelEULAAcceptanceEnabled));
            }
        }

        public bool PanelEULAAllLegalDocsAgreedOn
        {
            get => _panelEULAAllLegalDocsAgreedOn;
            set
            {
                // Recomputed by OnCheckAgreementsChanged whenever any document raises a property
                // change.
                _panelEULAAllLegalDocsAgreedOn = value;
                OnPropertyChanged(nameof(PanelEULAAllLegalDocsAgreedOn));
                OnPropertyChanged(nameof(PanelEULAAcceptanceEnabled));
            }
        }

        /// <summary>
        /// Determine if legal document acceptance is allowed at all
        /// </summary>
        public bool PanelEULAAcceptanceEnabled => PanelEULAAcceptanceTextAvailable && PanelEULAScrolledToEnd && PanelEULAAllLegalDocsAgreedOn;

        public bool IsLoadingLegalDocument
        {
            get => _isLoadingLegalDocument;
            set => SetProperty(ref _isLoadingLegalDocument, value);
        }

        // ── Commands ─────────────────────────────────────────────
        public IAsyncRelayCommand LoadCommand { get; }
        public IAsyncRelayCommand DeclineCommand { get; }
        public IAsyncRelayCommand AcceptCommand { get; }
        public IAsyncRelayCommand RetryCommand { get; }
        
        public IRelayCommand<ScrollChangedEventArgs> ScrollChangedCommand { get; }

        // ── Constructors ─────────────────────────────────────────

        /// <param name="service">Downloads legal documents from server</param>
        public LegalDocumentsViewModel(ILegalDocumentService service, IEnumerable<LegalDocumentsRequest> documentRequests) : this() //this calls private constructor
        {
            // In the download path _documentsDTO stays null, which selects the service branch in
            // LoadAsync.
            _service = service;
            _documentRequests = documentRequests;
        }

        /// <param name="documentsDTO">Provide already loaded legal documents</param>
        public LegalDocumentsViewModel(IEnumerable<LegalDocument> documentsDTO) : this() //this calls private constructor
        {
            // _service stays null here, so LoadAsync never calls it and the error text names the
            // source "local".
            _documentsDTO = documentsDTO;
        }

        private LegalDocumentsViewModel()
        {
            // Shared setup for both public constructors, so the commands and the grouped view
            // exist before any binding reads them.
            LoadCommand = new AsyncRelayCommand(LoadAsync);
            DeclineCommand = new AsyncRelayCommand(DeclineAsync);
            AcceptCommand = new AsyncRelayCommand(AcceptAsync);
            // Retry runs the same LoadAsync as Load, re-fetching and replacing the whole document
            // list.
            RetryCommand = new AsyncRelayCommand(LoadAsync);
            ScrollChangedCommand = new RelayCommand<ScrollChangedEventArgs>(OnScrollChanged);

            ReadPrompt = ConfigBase.Translation["Legal.ReadPrompt"];
            
            // Grouping key uses Title
            CollectionViewSource source = new CollectionViewSource { Source = Documents };
            // Documents whose translated titles are equal share one group. DocumentsView also
            // serves as the current-item cursor for hyperlink navigation.
            source.GroupDescriptions.Add(new PropertyGroupDescription("Title"));
            DocumentsView = source.View;
        }

        // ── Scroll detection ─────────────────────────────────────
        
        /// <summary>
        /// Determines if user has scrolled document view to end
        /// </summary>
        private void OnScrollChanged(ScrollChangedEventArgs e)
        {
            // Use a small tolerance — user may land a few px short of the bottom
            bool reachedEnd = e.ViewportHeight + e.VerticalOffset >= e.ExtentHeight - 4.0;

            //when resizing
            if (Math.Abs(e.ExtentHeightChange) > 0 || Math.Abs(e.ViewportHeightChange) > 0)
            {
                // A size change, such as a window resize or new content, sets the flag straight
                // from the current position, ignoring the sticky latch. If content grows past the
                // viewport, the flag turns off.
                PanelEULAScrolledToEnd = reachedEnd;
                return;
            }

            //when scrolling
            if (Math.Abs(e.VerticalChange) > 0)
            {
                // The end counts as reached within 4 px. For example, viewport 400 plus offset 597
                // is 997, which is at least 1000 minus 4, or 996, so it counts as the end.
                if(reachedEnd)
                {
                    PanelEULAScrolledToEnd = true;
                    // The latch is never reset in this class, so scrolling back up keeps
                    // acceptance enabled; only a size change can clear the flag afterwards.
                    EULAAcceptCanStayActiveWhenScrollingUpwards = true; //Once scrolled to end: Allow to stay enabled, even if user scrolls back up
                }
                else
                {
                    if (!EULAAcceptCanStayActiveWhenScrollingUpwards)
                    {
                        // Before the end has ever been reached, scrolling away from it clears the
                        // flag again.
                        PanelEULAScrolledToEnd = false;
                    }
                }
            }
        }

        /// <summary>
        /// Sticky latch, set the first time a scroll reaches the end.
        /// </summary>
        private bool EULAAcceptCanStayActiveWhenScrollingUpwards { get; set; }

        // ── Internals ────────────────────────────────────────────

        private Task AcceptAsync()
        {
            // Raised synchronously with the current RememberChoice; none of the acceptance flags
            // is checked here.
            Completed?.Invoke(LegalDocumentsDialogResult.Accepted, RememberChoice);
            return Task.CompletedTask;
        }

        private Task DeclineAsync()
        {
            Completed?.Invoke(LegalDocumentsDialogResult.Declined, RememberChoice);
            return Task.CompletedTask;
        }

        private async Task LoadAsync()
        {
            // Set before any await and cleared in finally, so it ends false after both success and
            // failure.
            IsLoadingLegalDocument = true;

            try
            {
                // ── Download documents ───────────────────────────
                IEnumerable<LegalDocument> documents;
                if (_documentsDTO == null)
                {
                    // The service path always passes an empty cancellation token, so a running
                    // load cannot be cancelled from here.
                    IReadOnlyList<LegalDocumentsResponseObject> responseObjects = await _service.FetchAsync(_documentRequests, default);

                    // ── Any errors? ──────────────────────────────────
                    if (responseObjects.All(r => r.Status == DocumentsResponseStatus.NotFound))
                    {
                        throw new InvalidOperationException("Documents not found");
                    }

                    if (responseObjects.Any(r => r.Status == DocumentsResponseStatus.RequestDenied))
                    {
                        throw new InvalidOperationException("Request denied");
                    }

                    if (responseObjects.Any(r => r.Status == DocumentsResponseStatus.PartiallyNotFound))
                    {
                        throw new InvalidOperationException("Documents not found");
                    }

                    // Only Ok responses contribute documents; for example, [Ok, NotFound] shows
                    // the first response's documents only. The query is lazy and is enumerated by
                    // the loop below.
                    documents = responseObjects.Where(r => r.Status == DocumentsResponseStatus.Ok).SelectMany(r => r.LegalDocuments);
                }
                else //_documentsDTO explicitly set, not received from download
                {
                    documents = _documentsDTO;
                }

                // ── Update UI (must be on Dispatcher thread) ─────
                Documents.ForEach(d => d.PropertyChanged -= OnCheckAgreementsChanged);
                // Unsubscribing before Clear stops discarded view models from updating the agreed
                // flag.
                Documents.Clear();
                foreach (LegalDocument doc in documents)
                {
                    var docVM = new LegalDocumentViewModel(doc, button_LegalDocNavigation, _preprocessor);
                    // After a retry the user may already have scrolled to the end, so new
                    // documents start unlocked.
                    docVM.CanToggleIsChecked = PanelEULAScrolledToEnd;
                    // Any property change on a document, not only IsChecked, triggers a
                    // recomputation of the all-agreed flag.
                    docVM.PropertyChanged += OnCheckAgreementsChanged;
                    Documents.Add(docVM);
                }

                // Enabling acceptance still also requires the scroll and agreement flags.
                PanelEULAAcceptanceTextAvailable = true;
            }
            catch (Exception ex)
            {
                // Errors from fetching, validation or the status checks are reported as handled
                // and shown in place of the documents; they do not reach the command.
                ErrorReporting.HandleException(ex, treatAsHandled: true);
                PanelEULAAcceptanceTextAvailable = false;

                // ── Show error as content in the scrollable area ──
                Documents.Clear();
                // "local" is used when the documents were passed in; otherwise the service URL is
                // inserted into Legal.FailedLoading along with the full chain of exception
                // messages.
                string sourceDescription = _documentsDTO != null ? "local" : _service.BaseUrl;
                // The error entry uses the title-and-content constructor, so it has DocType
                // Unknown, no navigation handler and no agreement subscription.
                Documents.Add(new(
                    ConfigBase.Translation["Legal.ErrorTitle"],
                    ConfigBase.Translation.StringFormat("Legal.FailedLoading", sourceDescription, ExceptionHelper.GetExceptionMessageIncludingInnerExceptions(ex))
                ));
            }
            finally
            {
                IsLoadingLegalDocument = false;
            }
        }

        private void OnCheckAgreementsChanged(object sender, PropertyChangedEventArgs e)
        {
            // True when no document is unchecked. With an empty list this is true; with three
            // documents and one unchecked it is false.
            PanelEULAAllLegalDocsAgreedOn = !Documents.Any(doc => !doc.IsChecked);
        }

        private void button_LegalDocNavigation(LegalDocumentViewModel sender)
        {
            // The Contains check ignores senders that are not in the current collection.
            if (sender is not null && DocumentsView.Contains(sender))
            {
                // Resetting to null first makes MoveCurrentTo(sender) raise a current-item change
                // even if sender was already current, so repeated clicks on the same link still
                // navigate.
                DocumentsView.MoveCurrentTo(null);
                DocumentsView.MoveCurrentTo(sender);
            }
        }
    }
}

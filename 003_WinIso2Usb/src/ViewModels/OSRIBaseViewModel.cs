/*
 * Defines the base for the tool's view models and a paging view model that holds the text,
 * visibility and page-position values shown around each wizard step. The base gives each view
 * model an optional Parent link and looks up the shared view-model locator in application
 * resources on every access. PagingViewModel reads the running mode from its host's navigation
 * service and raises a change for it whenever a RunningMode property-changed message is broadcast.
 * Its text setters keep a matching visibility property in step, collapsing the element when the
 * text is blank. Setting CurrentPage hides the navigation controls on page 0.
 */
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Messaging;
using GalaSoft.MvvmLight.Threading;
using System.Security.Policy;
using System.Windows;
using WinIso2Usb.Constants;
using WinIso2Usb.Models;
using WinIso2Usb.Resx;
using WinIso2Usb.ViewModels;

namespace WinIso2Usb.ViewModels
{
    public abstract class OSRIBaseViewModel : ViewModelBase
    {
        /// <summary>
        /// Set by the owner after construction; HasParent and the Host casts in derived classes
        /// depend on it.
        /// </summary>
        public OSRIBaseViewModel Parent { get; set; }

        public bool HasParent => Parent != null;

        /// <summary>
        /// Looked up in application resources on every get rather than cached; returns null when
        /// the resource is missing or is not a ViewModelLocator.
        /// </summary>
        public ViewModelLocator MainViewModelLocator
        {
            get
            {
                ViewModelLocator vmlocator = null;

                object vmLocatorObj = Application.Current.TryFindResource("mainViewModelLocator");
                if (vmLocatorObj != null)
                {
                    vmlocator = vmLocatorObj as ViewModelLocator;
                }

                return vmlocator;
            }
        }

        protected OSRIBaseViewModel()
        {
        }
    }
    public class PagingViewModel : OSRIBaseViewModel
    {
        public PagingViewModel()
        {
            // The message's value is ignored; the message only makes bindings read RunningMode
            // again from the navigation service.
            Messenger.Default.Register<PropertyChangedMessage<RunningMode>>(this, e =>
            {
                RaisePropertyChanged("RunningMode");
            });
        }

        public string StepText
        {
            get { return _stepText; }
            set { Set(() => StepText, ref _stepText, value); }
        }

        public RunningMode RunningMode
        {
            // Has no backing field, so it needs Parent to be a MainFrameViewModel with a
            // navigation service before it is read.
            get { return Host.NavigationService.CurrentRunningMode; }
        }

        public string WelcomeText
        {
            get { return _welcomeText; }
            set
            {
                Set(() => WelcomeText, ref _welcomeText, value);
                // Null, empty or whitespace-only text collapses the welcome line; for example, a
                // single space hides it.
                WelcomeTextVisibility = string.IsNullOrWhiteSpace(WelcomeText) ? Visibility.Collapsed : Visibility.Visible;
            }
        }

        public Visibility WelcomeTextVisibility
        {
            get { return _welcomeTextVisibility; }
            set { Set(() => WelcomeTextVisibility, ref _welcomeTextVisibility, value); }
        }

        public string DescribeText1
        {
            get { return _describeText1; }
            set
            {
                Set(() => DescribeText1, ref _describeText1, value);
                // Uses the same rule as the welcome text: blank text collapses the first
                // description line.
                DescribeText1Visibility = string.IsNullOrWhiteSpace(DescribeText1) ? Visibility.Collapsed : Visibility.Visible;
            }
        }

        public Visibility DescribeText1Visibility
        {
            get { return _describeText1Visibility; }
            set { Set(() => DescribeText1Visibility, ref _describeText1Visibility, value); }
        }

        public string DescribeText2
        {
            get { return _describeText2; }
            set
            {
                Set(() => DescribeText2, ref _describeText2, value);
                // Uses the same rule for the second description line.
                DescribeText2Visibility = string.IsNullOrWhiteSpace(DescribeText2) ? Visibility.Collapsed : Visibility.Visible;
            }
        }

        public Visibility DescribeText2Visibility
        {
            get { return _describeText2Visibility; }
            set { Set(() => DescribeText2Visibility, ref _describeText2Visibility, value); }
        }

        public Visibility NoteFrame
        {
            get { return _noteFrame; }
            set { Set(() => NoteFrame, ref _noteFrame, value); }
        }

        public Visibility ComputerFrame
        {
            get { return _computerFrame; }
            set { Set(() => ComputerFrame, ref _computerFrame, value); }
        }


        public string ImageUrl
        {
            get { return _imageUrl; }
            set { Set(() => ImageUrl, ref _imageUrl, value); }
        }

        public string PlatformName
        {
            get { return _platformName; }
            set { Set(() => PlatformName, ref _platformName, value); }
        }
       
        public string ServiceTag
        {
            get { return _serviceTag; }
            set { Set(() => ServiceTag, ref _serviceTag, value); }
        }

        public string ModelId
        {
            get { return _modelId; }
            set { Set(() => ModelId, ref _modelId, value); }
        }

        public int NavigationControlHeight
        {
            get { return _navigationControlHeight; }
            set { Set(() => NavigationControlHeight, ref _navigationControlHeight, value); }
        }

        // Show the navigation controls only when needed
        public Visibility NavigationControlVisibility
        {
            get { return _navigationControlVisibility; }
            set { Set(() => NavigationControlVisibility, ref _navigationControlVisibility, value); }
        }

        public uint PageCount
        {
            get { return _pageCount; }
            set
            {
                if (_pageCount != value)
                {
                    Set(() => PageCount, ref _pageCount, value);
                }
            }
        }

        public uint CurrentPage
        {
            get { return _currentPage; }
            set
            {
                // Page 0 collapses the navigation controls and every other value shows them; the
                // header sets 0 when switching to Advanced and 1 for Auto.
                Set(() => CurrentPage, ref _currentPage, value);
                if (_currentPage == 0)
                {
                    NavigationControlVisibility = Visibility.Collapsed;
                }
                else
                {
                    NavigationControlVisibility = Visibility.Visible;
                }
            }
        }
        public int StartPage { get; internal set; }


        private string _stepText = string.Empty;
        private string _welcomeText = string.Empty;
        private Visibility _welcomeTextVisibility;
        private Visibility _describeText1Visibility;
        private string _describeText1 = string.Empty;
        private Visibility _describeText2Visibility;
        private string _describeText2 = string.Empty;
        private Visibility _noteFrame;
        private Visibility _computerFrame;
        private string _imageUrl;
        private string _platformName = string.Empty;
        private string _serviceTag = string.Empty;
        private string _modelId = string.Empty;
        private int _navigationControlHeight = 40;
        private Visibility _navigationControlVisibility;
        /// <summary>
        /// Both page values start at 1. The navigation visibility is recomputed only in the
        /// CurrentPage setter, so until CurrentPage is first assigned it keeps the enum default,
        /// Visible.
        /// </summary>
        private uint _pageCount = 1;
        private uint _currentPage = 1;
        private MainFrameViewModel Host => Parent as MainFrameViewModel;

    }
}

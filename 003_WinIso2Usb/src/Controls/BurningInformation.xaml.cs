/*
 * Exposes a user control whose displayed details (target device text, OS disc text and icon, ISO
 * path and several show switches) are WPF dependency properties, so a parent view can bind them
 * and any change triggers a re-render. Each property pairs a static registration with a CLR
 * wrapper that only calls GetValue or SetValue, so bindings that write through the property system
 * skip the wrapper. Outside a designer, the constructor also creates a help command that opens the
 * help document through the shared utility.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using WinIso2Usb.Utils;

namespace WinIso2Usb.Controls
{
    /// <summary>
    /// Interaction logic for BurningInformation.xaml
    /// </summary>
    public partial class BurningInformation : UserControl
    {
        #region Private Fields

        #endregion

        #region Public Fields
        /// <summary>
        /// The final null argument means no validation callback, the same as in every registration
        /// here, so any string, including null or empty, is accepted.
        /// </summary>
        public static readonly DependencyProperty DestinationProperty =
            DependencyProperty.Register("Destination", typeof(string),
            typeof(BurningInformation), new FrameworkPropertyMetadata(null,
              FrameworkPropertyMetadataOptions.AffectsRender), null);
        public static readonly DependencyProperty OSDescriptionProperty =
            DependencyProperty.Register("OSDescription", typeof(string),
            typeof(BurningInformation), new FrameworkPropertyMetadata(null,
              FrameworkPropertyMetadataOptions.AffectsRender), null);
        public static readonly DependencyProperty OSIconProperty =
            DependencyProperty.Register("OSIcon", typeof(ImageSource),
            typeof(BurningInformation), new FrameworkPropertyMetadata(null,
              FrameworkPropertyMetadataOptions.AffectsRender), null);
        /// <summary>
        /// Defaults to true, so any XAML reading IsExcalibur sees true until a binding or setter
        /// changes it.
        /// </summary>
        public static readonly DependencyProperty IsExcaliburProperty =
            DependencyProperty.Register("IsExcalibur", typeof(bool),
            typeof(BurningInformation), new FrameworkPropertyMetadata(true,
              FrameworkPropertyMetadataOptions.AffectsRender), null);
        /// <summary>
        /// Visibility-typed switches like this one default to Collapsed, so the section stays
        /// hidden until a caller sets Visible, and bindings can target them without a converter.
        /// </summary>
        public static readonly DependencyProperty ShowOSInfoProperty =
            DependencyProperty.Register("ShowOSInfo", typeof(Visibility),
            typeof(BurningInformation), new FrameworkPropertyMetadata(Visibility.Collapsed,
              FrameworkPropertyMetadataOptions.AffectsRender), null);
        /// <summary>
        /// Unlike the neighbouring switches, this one is a bool defaulting to true, so callers must
        /// pass a bool here, not a Visibility value.
        /// </summary>
        public static readonly DependencyProperty ShowDestInfoProperty =
            DependencyProperty.Register("ShowDestInfo", typeof(bool),
            typeof(BurningInformation), new FrameworkPropertyMetadata(true,
              FrameworkPropertyMetadataOptions.AffectsRender), null);
        public static readonly DependencyProperty ShowISOInfoProperty =
            DependencyProperty.Register("ShowISOInfo", typeof(Visibility),
            typeof(BurningInformation), new FrameworkPropertyMetadata(Visibility.Collapsed,
              FrameworkPropertyMetadataOptions.AffectsRender), null);
        public static readonly DependencyProperty IsoFullPathProperty =
            DependencyProperty.Register("IsoFullPath", typeof(string),
            typeof(BurningInformation), new FrameworkPropertyMetadata(null,
              FrameworkPropertyMetadataOptions.AffectsRender), null);
        /// <summary>
        /// The registered name is ShowTipsInfo, matching the wrapper property below rather than
        /// this field; bindings resolve by that string, so it and the wrapper must stay in step.
        /// </summary>
        public static readonly DependencyProperty ShowTipsProperty =
            DependencyProperty.Register("ShowTipsInfo", typeof(Visibility),
            typeof(BurningInformation), new FrameworkPropertyMetadata(Visibility.Collapsed,
              FrameworkPropertyMetadataOptions.AffectsRender), null);

        #endregion

        #region Constructors

        public BurningInformation()
        {
            // Inside a designer, HelpCommand is left null, so no help command exists at design
            // time.
            if (!ViewModelBase.IsInDesignModeStatic)
            {
                HelpCommand = new RelayCommand(OpenExcalHelpDoc);
            }

            // HelpCommand has no change notification, so it is assigned before InitializeComponent
            // builds the XAML tree; a binding that reads it then sees the command rather than
            // null.
            InitializeComponent();
        }
        #endregion
        /// <summary>
        /// 写入刻录目标设备描述
        /// </summary>
        public string Destination
        {
            get
            {
                // Returns null until set, because the metadata default is null; the other string
                // and ImageSource getters behave the same way.
                return ((string)GetValue(DestinationProperty));
            }
            set
            {
                SetValue(DestinationProperty, value);
            }
        }

        /// <summary>
        /// 写入刻录的 OS 光盘简介
        /// </summary>
        public string OSDescription
        {
            get
            {
                return ((string)GetValue(OSDescriptionProperty));
            }
            set
            {
                SetValue(OSDescriptionProperty, value);
            }
        }

        /// <summary>
        /// 写入刻录的 OS 光盘图标
        /// </summary>
        public ImageSource OSIcon
        {
            get
            {
                return ((ImageSource)GetValue(OSIconProperty));
            }
            set
            {
                SetValue(OSIconProperty, value);
            }
        }

        public bool IsExcalibur
        {
            get
            {
                // The unboxing cannot meet null, since the registered type is bool and the default
                // is true.
                return ((bool)GetValue(IsExcaliburProperty));
            }
            set
            {
                SetValue(IsExcaliburProperty, value);
            }
        }

        /// <summary>
        /// OS 光盘简介是否显示
        /// </summary>
        public Visibility ShowOSInfo
        {
            get
            {
                return ((Visibility)GetValue(ShowOSInfoProperty));
            }
            set
            {
                SetValue(ShowOSInfoProperty, value);
            }
        }

        /// <summary>
        /// 刻录目标是否显示
        /// </summary>
        public bool ShowDestInfo
        {
            get
            {
                return ((bool)GetValue(ShowDestInfoProperty));
            }
            set
            {
                SetValue(ShowDestInfoProperty, value);
            }
        }

        /// <summary>
        /// ISO 文件名是否显示
        /// </summary>
        public Visibility ShowISOInfo
        {
            get
            {
                return ((Visibility)GetValue(ShowISOInfoProperty));
            }
            set
            {
                SetValue(ShowISOInfoProperty, value);
            }
        }

        /// <summary>
        /// ISO 文件名
        /// </summary>
        public string IsoFullPath
        {
            get
            {
                return ((string)GetValue(IsoFullPathProperty));
            }
            set
            {
                SetValue(IsoFullPathProperty, value);
            }
        }

        /// <summary>
        /// Only the constructor assigns it; a RelayCommand built with just an execute delegate
        /// reports CanExecute as true.
        /// </summary>
        public RelayCommand HelpCommand { get; private set; }

        private void OpenExcalHelpDoc()
        {
            // Which document opens is decided by the shared helper, not by this control.
            Utility.OpenHelpDoc();
        }

        public Visibility ShowTipsInfo
        {
            get
            {
                return ((Visibility)GetValue(ShowTipsProperty));
            }
            set
            {
                SetValue(ShowTipsProperty, value);
            }
        }
    }
}

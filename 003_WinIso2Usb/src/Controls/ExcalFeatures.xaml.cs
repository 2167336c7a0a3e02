/*
 * Fills a feature table when the control loads: the Loaded handler builds one row per localized
 * feature string and sets that collection as the DataContext of the FeatureSources element. Each
 * row turns two bool flags into pack URIs of a checked or unchecked image, so the XAML can show
 * them directly as images.
 */
using System.Collections.ObjectModel;
using System.Windows.Controls;
using System.Windows;

namespace WinIso2Usb.Controls
{
    /// <summary>
    /// ExcalFeatures.xaml 的交互逻辑
    /// </summary>
    public partial class ExcalFeatures : UserControl
    {
        public ExcalFeatures()
        {
            InitializeComponent();
            // Loaded can fire again when the control re-enters the visual tree, and each time it
            // does, a new collection replaces the old one.
            Loaded += ExcalFeatures_Loaded;
        }

        private void ExcalFeatures_Loaded(object sender, RoutedEventArgs e)
        {
            ObservableCollection<ExcalValueProp> features = new ObservableCollection<ExcalValueProp>();
            // Only this first row has support false and download true; rows 2 to 8 are the
            // reverse.
            features.Add(new ExcalValueProp(Resx.Resources.STR_EXCAL_VALUE_PROP_ITEM_1, false, true));
            features.Add(new ExcalValueProp(Resx.Resources.STR_EXCAL_VALUE_PROP_ITEM_2, true, false));
            features.Add(new ExcalValueProp(Resx.Resources.STR_EXCAL_VALUE_PROP_ITEM_3, true, false));
            features.Add(new ExcalValueProp(Resx.Resources.STR_EXCAL_VALUE_PROP_ITEM_4, true, false));
            features.Add(new ExcalValueProp(Resx.Resources.STR_EXCAL_VALUE_PROP_ITEM_5, true, false));
            features.Add(new ExcalValueProp(Resx.Resources.STR_EXCAL_VALUE_PROP_ITEM_6, true, false));
            features.Add(new ExcalValueProp(Resx.Resources.STR_EXCAL_VALUE_PROP_ITEM_7, true, false));
            features.Add(new ExcalValueProp(Resx.Resources.STR_EXCAL_VALUE_PROP_ITEM_8, true, false));
            FeatureSources.DataContext = features;
        }
    }

    public class ExcalValueProp
    {
        public ExcalValueProp(string feature, bool support, bool download)
        {
            const string CHECKED = "pack://application:,,,/JalreLor;component/Resources/Excal/checked.png";
            const string UNCHECKED = "pack://application:,,,/JalreLor;component/Resources/Excal/unckecked.png";
            Feature = feature;
            // For example, support true with download false gives Support the checked URI and
            // Download the unchecked URI.
            Support = support ? CHECKED : UNCHECKED;
            Download = download ? CHECKED : UNCHECKED;
        }

        public string Feature { get; set; }
        public string Support { get; set; }
        public string Download { get; set; }
    }
}

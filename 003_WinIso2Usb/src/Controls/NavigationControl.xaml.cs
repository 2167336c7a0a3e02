/*
 * Draws a wizard step bar from two bindable numbers, the page count and the current page. Whenever
 * either changes, InitData rebuilds a flat list of NavigationInfo items that alternates step
 * markers with connector lines, and the list is bound to ListNavigation. MyDataTemplateSelector
 * then renders each item by looking up the resource whose key is the item's TemplateName, so each
 * of those keys must resolve to a DataTemplate in scope.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;

namespace WinIso2Usb.Controls
{
    /// <summary>
    /// NavigationControl.xaml 的交互逻辑
    /// </summary>
    public partial class NavigationControl : UserControl
    {
        public NavigationControl()
        {
            this.InitializeComponent();
            // The application brushes are read once, here, and stored as their string form in
            // place of the default hex colors; later changes to those resources are not picked up,
            // and with no running Application the ?. chain stores null.
            string layerColor = (System.Windows.Application.Current?.Resources["PagingCompletedBrush"] as Brush)?.ToString();
            _completedColor = layerColor;
            layerColor = (System.Windows.Application.Current?.Resources["PagingUnderWayBrush"] as Brush)?.ToString();
            _underWayColor = layerColor;
        }

        public static readonly DependencyProperty PageCountProperty =
DependencyProperty.Register("PageCount", typeof(int),
typeof(NavigationControl));
        public int PageCount
        {
            get { return (int)GetValue(PageCountProperty); }
            set { SetValue(PageCountProperty, value); }
        }

        public static readonly DependencyProperty CurrentPageProperty =
DependencyProperty.Register("CurrentPage", typeof(int),
typeof(NavigationControl));
        public int CurrentPage
        {
            get { return (int)GetValue(CurrentPageProperty); }
            set { SetValue(CurrentPageProperty, value); }
        }

        /// <summary>
        /// Rebuilt from scratch by InitData on every change; a plain List raises no change events,
        /// so the refresh depends on assigning the new instance to ItemsSource.
        /// </summary>
        List<NavigationInfo> ListNavigationInfo { get; set; }

        /// <summary>
        /// Sizes copied into every step and connector item the templates render.
        /// </summary>
        int _lineX1 = 0;
        int _lineX2 = 20;
        int _gridHeight = 30;
        string _underWayColor = "#007db8";
        /// <summary>
        /// Unlike the completed and current-step colors, this one is never replaced from
        /// application resources.
        /// </summary>
        string _unCompletedColor = "#cccccc";
        string _completedColor = "#6ea204";

        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            // Properties are matched by name, so a change to either one rebuilds the list; while
            // PageCount is still 0 the loop never runs and the list comes out empty.
            if (e.Property.Name == "CurrentPage" || e.Property.Name == "PageCount")
            {
                InitData();
                ListNavigation.ItemsSource = ListNavigationInfo;
            }
            base.OnPropertyChanged(e);
        }

        public void InitData()
        {
            ListNavigationInfo = new List<NavigationInfo>();
            // Produces 2*PageCount-1 items: one per page plus a connector after every page but the
            // last. With PageCount 3 and CurrentPage 2 this gives Completed(1), a line in the
            // current-step color, UnderWay(2), a line in the uncompleted color, UnCompleted(3).
            for (int i = 1; i <= PageCount; i++)
            {
                // A CurrentPage outside 1..PageCount matches no page, so every step is drawn as
                // completed when it is above the range, or as uncompleted when it is 0 or below.
                if (i == CurrentPage)
                {
                    ListNavigationInfo.Add(new NavigationInfo()
                    {
                        TemplateName = "UnderWayTemplate",
                        GridHeight = _gridHeight,
                        NumberText = i.ToString(),
                        StepNumberText = string.Format(Resx.Resources.STR_PAGE_TITLE_FORMAT, i),
                        UnderWayColor = _underWayColor
                    });

                    if (i != PageCount)
                    {
                        ListNavigationInfo.Add(new NavigationInfo()
                        {
                            TemplateName = "ConnectLineTemplate",
                            LineColor = _unCompletedColor,
                            GridHeight = _gridHeight,
                            LineX1 = _lineX1,
                            LineX2 = _lineX2,
                        });
                    }
                }
                else if (i < CurrentPage)
                {
                    // Completed steps carry no number or title text.
                    ListNavigationInfo.Add(new NavigationInfo()
                    {
                        GridHeight = _gridHeight,
                        TemplateName = "CompletedTemplate",
                        CompletedColor = _completedColor
                    });

                    if (i != PageCount)
                    {
                        ListNavigationInfo.Add(new NavigationInfo()
                        {
                            TemplateName = "ConnectLineTemplate",
                            LineColor = (i + 1 < CurrentPage) ? _completedColor : _underWayColor,
                            GridHeight = _gridHeight,
                            LineX1 = _lineX1,
                            LineX2 = _lineX2
                        });
                    }
                }
                else
                {
                    ListNavigationInfo.Add(new NavigationInfo()
                    {
                        GridHeight = _gridHeight,
                        NumberText = i.ToString(),
                        StepNumberText = string.Format(Resx.Resources.STR_PAGE_TITLE_FORMAT, i),
                        TemplateName = "UnCompletedTemplate",
                        UnCompletedColor = _unCompletedColor
                    });
                    if (i != PageCount)
                    {
                        ListNavigationInfo.Add(new NavigationInfo()
                        {
                            TemplateName = "ConnectLineTemplate",
                            LineColor = _unCompletedColor,
                            GridHeight = _gridHeight,
                            LineX1 = _lineX1,
                            LineX2 = _lineX2
                        });
                    }
                }
            }
        }
    }

    public class MyDataTemplateSelector : DataTemplateSelector
    {
        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            try
            {
                FrameworkElement element = container as FrameworkElement;

                NavigationInfo info = item as NavigationInfo;
                if ((element != null) && (info != null))
                {
                    // FindResource searches from the container up through the element tree to
                    // application resources, and it throws when the key is missing; that exception
                    // is logged below and turned into a null template.
                    DataTemplate template = element.FindResource(info.TemplateName) as DataTemplate;
                    return template;
                }
                // Null is returned for items that are not NavigationInfo and for containers that
                // are not FrameworkElement.
                return null;
            }
            catch (Exception ex)
            {
                LogWrapper.Logger.Error("Exception occurred in SelectTemplate : " + ex.ToString());
                return null;
            }
        }
    }

    /// <summary>
    /// Data bag for one bar item; which fields are filled depends on TemplateName, and the rest
    /// stay null or 0.
    /// </summary>
    public class NavigationInfo
    {
        public string NumberText { get; set; }
        public int GridHeight { get; set; }
        public string TemplateName { get; set; }
        public int LineX1 { get; set; }
        public int LineX2 { get; set; }
        public string LineColor { get; set; }

        public string UnCompletedColor { get; set; }
        public string UnderWayColor { get; set; }
        public string CompletedColor { get; set; }

        public string StepNumberText { get; set; }
    }
}

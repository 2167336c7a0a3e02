/*
 * Keeps one ordered list of navigation nodes per running mode and moves the UI between them. Nodes
 * are registered with AppendNode. CurrentNodeName, which this class never sets itself, selects the
 * current node within the current mode's list. MoveBySteps, ReturnToStart or a mode change then
 * pick a target node. NavigateToNode marshals to the UI thread and, by the node's NavigationType,
 * navigates the whole window, the main frame or a separate privacy frame, toggling which controls
 * are visible. Mode changes are also broadcast through the MvvmLight messenger so that other view
 * models can follow them.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using GalaSoft.MvvmLight.Messaging;
using WinIso2Usb.Constants;
using GalaSoft.MvvmLight.Threading;
using System.Collections.Generic;
using System.Linq;

namespace WinIso2Usb.Helpers
{
    /// <summary>
    /// One page in a mode's navigation sequence; its back and forward flags apply only to moves
    /// that start from this node.
    /// </summary>
    public class NavigationNode
    {
        //CanBack: in current selection, whether node can back
        //CanForward: in current selection, whether node can forward

        public NavigationNode(string navName, string uriString, NavigationType navType = NavigationType.Step, bool needsPop = true, bool hasIndex = true, uint pageIndcatorNumber = 0)
        {
            // needsPop becomes CanGoBack and hasIndex becomes CanGoForward. The URI string may be
            // relative or absolute, and an invalid string makes the Uri constructor throw.
            Name = navName;
            LinkUri = new Uri(uriString, UriKind.RelativeOrAbsolute);
            NavType = navType;
            CanGoBack = needsPop;
            CanGoForward = hasIndex;
            PageIndicatorNumber = pageIndcatorNumber;
        }

        /// <summary> property Name </summary>
        public string Name { get; set; }

        /// <summary> property LinkUri </summary>
        public Uri LinkUri { get; set; }

        public bool CanGoBack { get; set; }
        public bool CanGoForward { get; set; }
        public NavigationType NavType { get; set; }

        /// <summary>
        /// Page indicator position; CalculateCurrentModeSteps takes the largest of these within a
        /// mode.
        /// </summary>
        public uint PageIndicatorNumber { get; set; }
    }

    public class NavigationService : INavigationService
    {
        /// <summary>
        /// Lists are created on first lookup by GetNavigationListByMode, so reading any mode never
        /// hits a missing key.
        /// </summary>
        private Dictionary<RunningMode, LinkedList<NavigationNode>> _navLinkedLists;
        private RunningMode _currentRunningMode;

        public RunningMode CurrentRunningMode
        {
            get { return _currentRunningMode; }
            set
            {
                var oldValue = _currentRunningMode;
                _currentRunningMode = value;
                // Local mode keeps the current page. Any other mode jumps to the first Step node
                // of its own list, and nothing navigates if that list has no Step node.
                if (_currentRunningMode != RunningMode.Local)
                {
                    var node = CurrentNavigationLinkedList.FirstOrDefault(
                        item => item.NavType == NavigationType.Step);
                    NavigateToNode(node);
                }
                // Sent after the switch with both the old and new values; OSRIModeViewModel
                // listens for this message type.
                Messenger.Default.Send(
                    new PropertyChangedMessage<RunningMode>(oldValue, _currentRunningMode, "CurrentRunningMode"));
            }
        }

        public string CurrentNodeName { get; set; }

        public NavigationService()
        {
            _navLinkedLists = new Dictionary<RunningMode, LinkedList<NavigationNode>>();
            _currentRunningMode = RunningMode.Auto;
        }

        private LinkedList<NavigationNode> CurrentNavigationLinkedList
        {
            get { return GetNavigationListByMode(CurrentRunningMode); }
        }

        public NavigationNode CurrentNavigationNode
        {
            get
            {
                NavigationNode node = null;

                // Returns null when no name is set or when no node in the current mode has that
                // name. With duplicate names, the first node in list order wins.
                if (!string.IsNullOrEmpty(CurrentNodeName) &&
                    CurrentNavigationLinkedList.Any(item => item.Name == CurrentNodeName))
                {
                    node = CurrentNavigationLinkedList.FirstOrDefault(item => item.Name == CurrentNodeName);
                }

                return node;
            }
        }

        /// <summary>
        /// All five controls below must be assigned before NavigateToNode runs, because its UI
        /// actions use them directly.
        /// </summary>
        public NavigationWindow MainWindow { get; set; }
        public Frame MainFrame { get; set; }

        public Frame privacyFrame { get; set; }
        public Control navigator { get; set; }
        public Control modeText { get; set; }
        private LinkedList<NavigationNode> GetNavigationListByMode(RunningMode mode)
        {
            // Adds an empty list for an unseen mode, so every mode has exactly one list once it is
            // asked for.
            if (!_navLinkedLists.ContainsKey(mode))
            {
                _navLinkedLists[mode] = new LinkedList<NavigationNode>();
            }

            return _navLinkedLists[mode];
        }

        public uint CalculateCurrentModeSteps()
        {
            // Max on an empty uint sequence throws InvalidOperationException, so the current mode
            // needs at least one node. With indicators 0, 1, 2 and 3, the result is 3.
            return CurrentNavigationLinkedList.Select(node => node.PageIndicatorNumber).Max();
        }

        public void AppendNode(RunningMode mode, NavigationNode nodeValue)
        {
            // Insertion order defines what next and previous mean for MoveBySteps.
            GetNavigationListByMode(mode).AddLast(new LinkedListNode<NavigationNode>(nodeValue));
        }

        public void MoveBySteps(int steps, Object para = null)
        {
            if (CurrentNavigationNode != null)
            {
                NavigationNode validNode = null;

                // Find uses default equality, which for NavigationNode is reference equality, so
                // it locates the very instance CurrentNavigationNode returned.
                var currentNode = CurrentNavigationLinkedList.Find(CurrentNavigationNode);
                // Only the starting node's flag is checked, not the flags of nodes passed over.
                // With nodes A, B, C, D and B current, steps 2 ends at D and steps -1 ends at A.
                // Steps 0, or a direction the node does not allow, leaves validNode null and
                // nothing navigates.
                if (steps > 0 && CurrentNavigationNode.CanGoForward)
                {
                    for (var i = 0; i < steps; i++)
                    {
                        var nextNode = currentNode.Next;
                        validNode = nextNode?.Value;
                        currentNode = nextNode;
                    }
                }
                else if (steps < 0 && CurrentNavigationNode.CanGoBack)
                {
                    for (var i = 0; i > steps; i--)
                    {
                        var prevNode = currentNode.Previous;
                        validNode = prevNode?.Value;
                        currentNode = prevNode;
                    }
                }

                NavigateToNode(validNode, para);
            }
        }

        public void ReturnToStart(NavigationType startPageNavigationType, Object para = null)
        {
            // Picks the first node of that navigation type in the current mode; if there is none,
            // no navigation happens.
            var node = CurrentNavigationLinkedList.FirstOrDefault(item => item.NavType == startPageNavigationType);

            NavigateToNode(node, para);
        }

        private void NavigateToNode(NavigationNode node, object navParameter = null)
        {
            if (node != null && node.LinkUri != null)
            {
                switch (node.NavType)
                {
                    // Page nodes navigate the whole window rather than the inner frame.
                    case NavigationType.Page:
                        // Runs directly when already on the UI thread and otherwise queues to the
                        // dispatcher, so worker threads can call navigation methods.
                        DispatcherHelper.CheckBeginInvokeOnUI(() =>
                        {
                            MainFrame.Visibility = Visibility.Visible;
                            navigator.Visibility = Visibility.Visible;
                            modeText.Visibility = Visibility.Visible;
                            privacyFrame.Visibility=Visibility.Collapsed;
                            if (navParameter == null)
                            {
                                MainWindow.Navigate(node.LinkUri);
                            }
                            else
                            {
                                MainWindow.Navigate(node.LinkUri, navParameter);
                            }
                        });
                        break;
                    // Step nodes load into the main frame, keeping the navigator and mode text
                    // visible.
                    case NavigationType.Step:
                        DispatcherHelper.CheckBeginInvokeOnUI(() =>
                        {
                            MainFrame.Visibility = Visibility.Visible;
                            navigator.Visibility = Visibility.Visible;
                            modeText.Visibility = Visibility.Visible;
                            privacyFrame.Visibility = Visibility.Collapsed;
                            if (navParameter == null)
                            {
                                MainFrame.Navigate(node.LinkUri);
                            }
                            else
                            {
                                MainFrame.Navigate(node.LinkUri, navParameter);
                            }
                        });
                        break;
                    // Privacy nodes hide the main frame, navigator and mode text and show the
                    // separate privacy frame instead.
                    case NavigationType.privacy:
                        DispatcherHelper.CheckBeginInvokeOnUI(() =>
                        {
                            MainFrame.Visibility = Visibility.Collapsed;
                            navigator.Visibility = Visibility.Collapsed;
                            modeText.Visibility = Visibility.Collapsed;
                            privacyFrame.Visibility = Visibility.Visible;
                            if (navParameter == null)
                            {
                                privacyFrame.Navigate(node.LinkUri);
                            }
                            else
                            {
                                privacyFrame.Navigate(node.LinkUri, navParameter);
                            }
                        });
                        break;
                    // Any other navigation type is ignored.
                    default:
                        return;
                }
            }
        }
    }
}

/*
 * Empty view model for the introduction view; it derives straight from the MVVM base class and has
 * no state, commands or host link.
 */
using EsupportServiceClientLib;
using GalaSoft.MvvmLight;
using System.Windows;
using WinIso2Usb.Models;
using GalaSoft.MvvmLight.CommandWpf;
using GalaSoft.MvvmLight.Messaging;
using WinIso2Usb.Resx;
using WinIso2Usb.Telemetry;
using WinIso2Usb.Utils;
using WinIso2Usb.Utils.ExcaliburUtils;
using WinIso2Usb.Constants;
using static WinIso2Usb.ViewModels.OperatingSystemPageViewModel;
using System.Windows.Controls;

namespace WinIso2Usb.ViewModels
{
    public class IntroductionViewModel : ViewModelBase
    {
        public IntroductionViewModel()
        {
        }
    }
}

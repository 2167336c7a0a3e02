/*
 * Collects the download page's telemetry fields and queues them as one event. Init records the
 * backend server (resolved to an IP where possible), the OS code and the image size.
 * sendTelemetryData fills in timing, speed and chunk count after a download; the remaining fields
 * are set through public properties. Send turns every non-empty field into a key/value pair and
 * appends AppExitManager's session, closed-by-user and app mode pairs. It then hands the list to
 * DelaySendQueue and clears all fields with Reset, so the next attempt starts empty.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TelemetryLib;
using Toqe.Downloader.Business.Contract;
using utilities;

namespace WinIso2Usb.Telemetry
{
    public class DownloadManager : utilities.Singleton<DownloadManager>, IDownloadTelemetryResult, IManager
    {
        /// <summary>
        /// This string is both the event tag used when queuing and the page name compared with
        /// AppExitManager.CurrentPage, so both uses must stay identical.
        /// </summary>
        public const string Download_Selection_page = "Download selection page";
        /// <summary>
        /// Key names as they appear in the sent event; renaming one changes the reported field
        /// name.
        /// </summary>
        private const string OS_Code = "OS Code";
        private const string OS_Image_Size = "OS Image Size";
        private const string Backend_Server = "Backend Server";
        private const string Total_Download_Time = "Total Download Time";
        private const string Download_Speed = "Download Speed";
        private const string Chunking_Information = "Chunking Information";
        private const string Customer_Resume = "Customer Resume";
        private const string Download_Result = "Download Result";
        private const string Error_Code = "Error Code";
        private const string Close_By_User = "Close by user";
        private const string OSSWB = "OSSWB";
        private const string Is_Excalibur = "Is Excalibur";
        /// <summary>
        ///  Excal SOS Number
        /// </summary>
        private const string Excal_SOS_Numeber = "Excal SOS Number";

        /// <summary>
        ///  Excal Driver Number
        /// </summary>
        private const string Excal_Driver_Numeber = "Excal Driver Number";

        /// <summary>
        /// Fields start as empty strings so that GenerateTelemetryData skips any field that was
        /// never set.
        /// </summary>
        private string _totalDownloadTime = string.Empty;
        private string _downloadSpeed = string.Empty;
        private string _chunkingInformation = string.Empty;
        private string _osCode = string.Empty;
        private string _oSImageSize = string.Empty;
        private string _backendServer = string.Empty;
        private string _downloadResult = string.Empty;
        private string _errorCode = string.Empty;
        private string _customerResume = string.Empty;
        /// <summary>
        /// OS Sap WorkBook id
        /// </summary>
        private string _swbid;

        /// <summary>
        ///  Whether it is Excalibur
        /// </summary>
        private string _isExcalibur;
        public string TotalDownloadTime
        {
            get => _totalDownloadTime;
            set => _totalDownloadTime = value;
        }

        public string DownloadSpeed
        {
            get => _downloadSpeed;
            set => _downloadSpeed = value;
        }

        public string ChunkingInformation
        {
            get => _chunkingInformation;
            set => _chunkingInformation = value;
        }

        /// <summary>
        /// The OS code, image size and backend server can only be written inside this class,
        /// through Init or Reset.
        /// </summary>
        public string OSCode
        {
            get => _osCode;
            private set => _osCode = value;
        }

        public string OSImageSize
        {
            get => _oSImageSize;
            private set => _oSImageSize = value;
        }
        public string BackendServer
        {
            get => _backendServer;
            private set => _backendServer = value;
        }

        public string DownloadResult
        {
            get => _downloadResult;
            set => _downloadResult = value;
        }

        public string ErrorCode
        {
            get => _errorCode;
            set => _errorCode = value;
        }

        public string CustomerResume
        {
            get => _customerResume;
            set => _customerResume = value;
        }

        public string SwbId
        {
            get => _swbid;
            set => _swbid = value;
        }

        /// <summary>
        ///  Whether it is Excalibur prop
        /// </summary>
        public string IsExcalibur
        {
            get => _isExcalibur;
            set => _isExcalibur = value;
        }

        /// <summary>
        ///  Excalibur sos number
        /// </summary>
        public string ExcalSOSNumber { get; set; }

        /// <summary>
        ///  Excaliber driver number
        /// </summary>
        public string ExcalDriverNumber { get; set; }

        /// <summary>
        /// Resolves the host part of backendServer with DNS and stores the first address returned.
        /// If resolution throws, the bare host name is stored instead; if the resolver returns no
        /// addresses, the earlier value stays. A string that Uri cannot parse throws before
        /// anything is stored, and the outer catch swallows it, so osCode and the image size are
        /// left unset as well.
        /// </summary>
        public void Init(string backendServer, string osCode, string osImangeSize)
        {
            try
            {
                var uri = new Uri(backendServer);
                try
                {
                    System.Net.IPAddress[] ips = System.Net.Dns.GetHostAddresses(uri.Host);
                    foreach (System.Net.IPAddress ip in ips)
                    {
                        _backendServer = ip.ToString();
                        break;
                    }
                }
                catch (Exception)
                {
                    _backendServer = uri.Host;
                }

                _osCode = osCode;
                _oSImageSize = osImangeSize;
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Extended Init method expected to be called
        /// </summary>
        public void Init(string backendServer, string osCode, string osImangeSize, string isExcal)
        {
            // Runs the base Init first; the Excalibur flag is stored even when that Init left the
            // other fields unset.
            Init(backendServer, osCode, osImangeSize);
            _isExcalibur = isExcal;
        }

        /// <summary>
        /// Turns a finished download's figures into display strings. Example: elapsedSeconds 12.5
        /// and FileSize 2500 give "12.50s" and "200.00Kb/s". Formatting follows the current
        /// culture, so the decimal separator may be a comma.
        /// </summary>
        public void sendTelemetryData(double maxKbSec,
            double elapsedSeconds,
            ProgressTelemetryItems item,
            Dictionary<string, int> chunkAvgKbSec,
            Dictionary<string, int> percSpentOnChunkCount,
            Dictionary<string, double> akamaiPercentages,
            string key)
        {
            TotalDownloadTime = elapsedSeconds.ToString("0.00") + "s";
            // The division is done in double, so an elapsedSeconds of zero yields infinity (or NaN
            // when the size is also zero) instead of throwing.
            DownloadSpeed = (item.FileSize / elapsedSeconds).ToString("0.00") + "Kb/s";
            // Counts chunks whose average rate is non-zero; for example {a:0, b:150, c:90} gives
            // "2". With a null or empty dictionary, ChunkingInformation keeps its earlier value.
            if (chunkAvgKbSec != null && chunkAvgKbSec.Keys.Count > 0  )
            {
                var ck = chunkAvgKbSec.Where(p => p.Value != 0).ToList().Count();    
                ChunkingInformation = ck.ToString();
            }
        }

        /// <summary>
        /// Builds the pairs in a fixed order, adding a field only when it is non-empty. Returns an
        /// empty list, never null, when nothing is set.
        /// </summary>
        public List<KeyValuePair<string, string>> GenerateTelemetryData()
        {
            List<KeyValuePair<string, string>> li = new List<KeyValuePair<string, string>>();
            if (!string.IsNullOrEmpty(OSCode))
            {
                li.Add(new KeyValuePair<string, string>(OS_Code, PlatinumClient.DummyHelper(OSCode)));
            }
            if (!string.IsNullOrEmpty(OSImageSize))
            {
                li.Add(new KeyValuePair<string, string>(OS_Image_Size, PlatinumClient.DummyHelper(OSImageSize)));
            }
            if (!string.IsNullOrEmpty(BackendServer))
            {
                li.Add(new KeyValuePair<string, string>(Backend_Server, PlatinumClient.DummyHelper(BackendServer)));
            }
            if (!string.IsNullOrEmpty(TotalDownloadTime))
            {
                li.Add(new KeyValuePair<string, string>(Total_Download_Time, PlatinumClient.DummyHelper(TotalDownloadTime)));
            }
            if (!string.IsNullOrEmpty(DownloadSpeed))
            {
                li.Add(new KeyValuePair<string, string>(Download_Speed, PlatinumClient.DummyHelper(DownloadSpeed)));
            }
            if (!string.IsNullOrEmpty(ChunkingInformation))
            {
                li.Add(new KeyValuePair<string, string>(Chunking_Information, PlatinumClient.DummyHelper(ChunkingInformation)));
            }
            if (!string.IsNullOrEmpty(DownloadResult))
            {
                li.Add(new KeyValuePair<string, string>("Download Result", PlatinumClient.DummyHelper(DownloadResult)));
            }
            if (!string.IsNullOrEmpty(CustomerResume))
            {
                li.Add(new KeyValuePair<string, string>(Customer_Resume, PlatinumClient.DummyHelper(CustomerResume)));
            }
            if (!string.IsNullOrEmpty(ErrorCode))
            {
                li.Add(new KeyValuePair<string, string>(Error_Code, PlatinumClient.DummyHelper(ErrorCode)));
            }

            if (!string.IsNullOrEmpty(SwbId))
            {
                li.Add(new KeyValuePair<string, string>(OSSWB, PlatinumClient.DummyHelper(SwbId)));
            }

            if (!string.IsNullOrEmpty(IsExcalibur))
            {
                li.Add(new KeyValuePair<string, string>(Is_Excalibur, PlatinumClient.DummyHelper(IsExcalibur)));
            }

            if (!string.IsNullOrEmpty(ExcalSOSNumber))
            {
                li.Add(new KeyValuePair<string, string>(Excal_SOS_Numeber, PlatinumClient.DummyHelper(ExcalSOSNumber)));
            }

            if (!string.IsNullOrEmpty(ExcalDriverNumber))
            {
                li.Add(new KeyValuePair<string, string>(Excal_Driver_Numeber, PlatinumClient.DummyHelper(ExcalDriverNumber)));
            }
            return li;
        }

        /// <summary>
        /// Clears every field, including the ones with private setters, so the next Send reports
        /// only freshly set values.
        /// </summary>
        public void Reset()
        {
            TotalDownloadTime = string.Empty;
            DownloadSpeed = string.Empty;
            ChunkingInformation = string.Empty;
            OSCode = string.Empty;
            OSImageSize = string.Empty;
            BackendServer = string.Empty;
            DownloadResult = string.Empty;
            ErrorCode = string.Empty;
            CustomerResume = string.Empty;
            SwbId = string.Empty;
            IsExcalibur = string.Empty;
            ExcalSOSNumber = string.Empty;
            ExcalDriverNumber = string.Empty;
        }

        /// <summary>
        /// The event is queued when any field is set or when the user is currently on this page. In
        /// that case CurrentPage must be non-null, because GenClosedByUserEvent calls Equals on it.
        /// When nothing is queued, Reset is skipped and the fields carry over to a later Send.
        /// </summary>
        public void Send()
        {
            var li = GenerateTelemetryData();
            LogWrapper.Logger.Info("Prepare send telemetry Download selection page data,count=" + li?.Count());
            if ( (li != null && li.Count > 0) ||  AppExitManager.Instance.CurrentPage.Equals(Download_Selection_page))
            {
                var ap = AppExitManager.Instance.GenAppSessionEvent();
                if (!string.IsNullOrEmpty(ap.Key) && !string.IsNullOrEmpty(ap.Value))
                {
                    li.Add(ap);
                }
                // The closed-by-user pair is always added; it holds Yes only when this page is
                // current and the user closed the app.
                li.Add(AppExitManager.Instance.GenClosedByUserEvent(Download_Selection_page));
                var todel = AppExitManager.Instance.GenAppModeEvent();
                if (!string.IsNullOrEmpty(todel.Key) && !string.IsNullOrEmpty(todel.Value))
                {
                    li.Add(todel);
                }
                
                // Reset runs only after the list is queued, so calling Send again does not report
                // the same values twice.
                DelaySendQueue.Instance.TryEnqueue(Download_Selection_page, li);
                Reset();
            }
        }
    }
}

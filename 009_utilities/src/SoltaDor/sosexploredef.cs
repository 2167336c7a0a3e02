/*
 * Holds the window message ids and the window names and title used for messaging between the
 * MainUI and sosexplore windows. The ids run from 1289 to 1297 but skip 1295.
 */
namespace SoltaDor
{
	public class SOSExploreDef
	{
        public const int WM_BROWSER_LOADED = 1289;
        public const int WM_KEY_CAPTURED_ID = 1290;
        public const int WM_URL_LOADED_ID = 1291;
        public const int WM_URL_LOGIN_ID = 1292;
        public const int WM_URL_SELECTKEY_ID = 1293;
        public const int WM_KEY_CAPTURED_ID_NOTVALID = 1294;
        public const int WM_HIDE_WINDOW_ID = 1296;
        public const int WM_SHOW_WINDOW_ID = 1297;

        public const string SOSWindowName = "MainUI";
        public const string ExploreWindowName = "sosexplore";
        public const string ExploreWindowTitle = "SOSExplorer";
	}
}

/*
 * Selects a native dialog mode: the web view dialog (0) or the fast-app-switch share dialog (1).
 */
namespace NativeDialogModes
{
    public enum eModes {
        WEBVIEW_DIALOG_MODE = 0, 
        FAST_APP_SWITCH_SHARE_DIALOG = 1
    }
}

/*
 * Enumerations for a custom message box: the buttons to show, the icon, and the returned choice.
 * MSGBOX_RET values are explicit and not in declaration order: CANCEL is 0, QUIT is 1 and OK is 2.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms;
using Microsoft.Win32;

namespace Presenter.Windows
{
    public enum MSGBOX_RET
    {
        MSGBOX_RET_OK=2,
        MSGBOX_RET_CANCEL=0,
        MSGBOX_RET_QUIT=1
    }
    public enum MSGBOX_BTN
    {
        MSG_BTN_OK=1,
        MSG_BTN_CANCEL,
        MSG_BTN_OKCANCEL,//确认一件取消
        MSG_BTN_OKCANCELQUIT,//确认、取消、退出
    }
    public enum MSG_ICON_TYPE {

        MSG_ICON_INFO=0,//通知
        MSG_ICON_OK,//正常
        MSG_ICON_ERROR,//严重错误
        MSG_ICON_WARNING,//警告
    }
 
}

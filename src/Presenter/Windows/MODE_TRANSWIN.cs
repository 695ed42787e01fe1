/*
 * Chooses between a string mode (0) and a picture mode (1).
 */
using System.Windows;
using System.Windows.Controls;

namespace Presenter.Windows
{
    public enum MODE_TRANSWIN
    {
        MODE_TRANSWIN_STR = 0,
        MODE_TRANSWIN_PIC
    }
}

namespace Presenter.Model
{
    public enum HotKeyModifiers
    {
        /// <summary>
        /// Specifies no modifiers.
        /// </summary>
        None = 0x00,
        /// <summary>
        /// The left CTRL key is held down.
        /// </summary>
        LControl = 0x0001,
        /// <summary>
        /// The left SHIFT key is held down.
        /// </summary>
        LShift = 0x0002,
        /// <summary>
        /// The left ALT key is held down.
        /// </summary>
        LAlter = 0x0004,
        /// <summary>
        /// The left WINDOWS key was held down. These keys are labeled with the Windows logo.
        /// </summary>
        LGUI = 0x0008,

        RControl = 0x0010,
        RShift = 0x0020,
        RAlter = 0x0040,
        RGUI = 0x0080,

        /// <summary>
        /// Aliases of the left-hand bits: Control equals LControl, and so on. Menu equals RGUI, and
        /// WinCtrl is Windows|Control, 0x08|0x01 = 0x09.
        /// </summary>
        Control = 0x0001,
        Alter = 0x0004,
        Shift = 0x0002,
        Windows = 0x0008,
        Menu = 0x0080,
        WinCtrl = 0x0009,

        /// <summary>
        /// 0xFF is all eight modifier bits together, so it cannot be told apart from a full
        /// modifier mask.
        /// </summary>
        ConsumerPage = 0x00FF,
        Special = 0x0100,
    }
    public enum HotKeyOS
    {
        /// <summary>
        /// 0xFF covers every version bit below, so test membership with a bitwise AND rather than
        /// equality.
        /// </summary>
        Windows = 0x00FF,   //全面支持windows
        WinXP = 0x0001,
        Win7 = 0x0002,
        Win8 = 0x0004,
        Win81 = 0x0008,
        Win10 = 0x0010,
    }
}

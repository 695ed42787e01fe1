/*
 * Shared enums for device brands, HID control messages, presentation scenes and modes, plus a
 * three-byte record for a user-defined key. Most values count up from 0 in declaration order, so
 * inserting a member renumbers those after it.
 */
namespace Presenter
{
    #region 规范各个终端
    public   enum BRAND
    {
        BRAND_NONE = 0,
		BRAND_TALLAREN,
		BRAND_DRARALIA,
		BRAND_ELF,
		BRAND_EVBELIO,
		BRAND_LC,
		BRAND_CALNOREX
    };
    #endregion

    #region HID控制命令协议定义
    public enum HidMessage
    {
        SCENE = 0,
        ALARM,
        CONNECT,
        PLUG,
        LOWPOWER,
        ZOOM,
        BLACKSCREEN,
        IDINFO,
        REGETCUTOMERKEY,
        SELFMARKUP,
        MIC_OPEN,
		REFRESH_SPEAKER,
		REINIT_SPEAKER
    };
    #endregion


    public enum IntersectionSide
    {
        None,
        Top,
        Buttom,
        Left,
        Right
    }
    public enum Scene
    {
        /// <summary>
        /// Being 0, Unknow is the value of a default-initialized Scene.
        /// </summary>
        Unknow = 0,
        Spotlight, //聚光灯
        Magnifier, //放大镜
        Laser      //激光
    }

    #region ELF与笔记本通信hid包自定义协议定义
    internal enum DpiType
    {
        /// <summary>
        /// Values are given explicitly, so they stay fixed if members are reordered.
        /// </summary>
        EFFECTIVE = 0,	//默认DPI类型，计算鼠标移动距离
        ANGULAR = 1,	//目前无用
        RAW		= 2		//原始数据，用于滚轮
    }

    public enum DIGITALLASER_CTRL_MODE
    {
        DIGITALLASER_CTRL_GESTURE = 0,
        DIGITALLASER_CTRL_TOUCH,
    }

    //用户自定义键类型及对应键值
    internal struct CUSTMERKEYINFO
    {
        /// <summary>
        /// Each field is one byte, so the type, control and key value each range from 0 to 255.
        /// </summary>
        public byte type;
        public byte key_control;
        public byte key_val;
    }
    #endregion

    #region 用于自定义控件通信事件定义
    // 上位机工作模式
    public enum Mode
    {
        // 未工作
        Nothing,
        // 提示模式
        Prompt,
        // 设置模式
        Config,
        // 演示模式
        Scene
    }

    public   enum SHOW_MODE
    {
        SHOWMODE_NONE = 0,
        SHOWMODE_UPLOADLOGS,
    }
    public   enum INK_STAT
    {
        INK_STAT_NORMAL = 0,
        INK_STAT_WILLZOOM,
        INK_STAT_ZOOMING,
        INK_STAT_ZOOMED
    }
    #endregion
}

namespace Presenter.Model
{
    // 场景开关位 (LocalConfig.GetScenesEnable) 与场景选择值 (LocalConfig.GetLastScene)
    public static class SceneEnabledBit
    {
        // 开关位, 与 UsbHid.GetNextScene 相同
        public const uint SCENEENABLE_SPOTLIGHT_MASK = 0x1;
        public const uint SCENEENABLE_MAGNIFIER_MASK = 0x2;
        public const uint SCENEENABLE_DIGITALLASER_MASK = 0x4;

        // 场景选择值, 与 Scene 枚举相同
        public const uint SCENESEL_SPOTLIGHT = (uint)Scene.Spotlight;
        public const uint SCENESEL_MAGNIFIER = (uint)Scene.Magnifier;
        public const uint SCENESEL_DIGITALLASER = (uint)Scene.Laser;
    }
}

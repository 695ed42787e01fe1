using System;
using System.Collections.Generic;
using System.Reflection;
using Presenter;
using Presenter.Model;
using Xunit;

// 设置保存在同一注册表项中, 各测试依次执行
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Presenter.Tests
{
    public class SettingsTests
    {
        public SettingsTests()
        {
            LocalConfig.ClearMyRegisters();
            LocalConfig.Init();
        }

        // 通用设置: 新注册表给默认值, 清除设置后回到默认值
        [Fact]
        public void FreshRegistryGivesDefaults()
        {
            Assert.True(LocalConfig.GetFirstLaunch());
            Assert.Equal(SceneEnabledBit.SCENEENABLE_SPOTLIGHT_MASK | SceneEnabledBit.SCENEENABLE_MAGNIFIER_MASK
                | SceneEnabledBit.SCENEENABLE_DIGITALLASER_MASK, LocalConfig.GetScenesEnable());
            Assert.Equal(SceneEnabledBit.SCENESEL_SPOTLIGHT, LocalConfig.GetLastScene());
            Assert.Equal("SelfMarkup", LocalConfig.GetShutcut(0));
            Assert.Equal(600ul, LocalConfig.GetTimerDuration());

            LocalConfig.SetFirstLaunch(false);
            LocalConfig.SetGrayLevel(80);
            LocalConfig.ClearMyRegisters();
            Assert.True(LocalConfig.GetFirstLaunch());
            Assert.Equal(50u, LocalConfig.GetGrayLevel());
        }

        // 每对 SetX/GetX 读写同一个值 (防丢提醒的两个名称不同); 在线密码的单参数设置见下一个测试
        [Fact]
        public void EverySetterIsReadBackByItsGetter()
        {
            int pairs = 0;
            foreach (MethodInfo set in typeof(LocalConfig).GetMethods(BindingFlags.Public | BindingFlags.Static))
            {
                if (!set.Name.StartsWith("Set") || set.Name == "SetQrPassword" || set.GetParameters().Length != 1)
                {
                    continue;
                }
                string name = set.Name.Substring(3) == "LossPrevent" ? "LossPrevention" : set.Name.Substring(3);
                MethodInfo get = typeof(LocalConfig).GetMethod("Get" + name, Type.EmptyTypes);
                if (get == null)
                {
                    continue;
                }

                object before = get.Invoke(null, null);
                object value;
                switch (Type.GetTypeCode(set.GetParameters()[0].ParameterType))
                {
                    case TypeCode.Boolean: value = !(bool)before; break;
                    case TypeCode.Int32: value = (int)before ^ 1; break;
                    case TypeCode.UInt32: value = (uint)before ^ 1; break;
                    case TypeCode.UInt64: value = (ulong)before ^ 1; break;
                    case TypeCode.String: value = before + "x"; break;
                    default: continue;
                }
                set.Invoke(null, new[] { value });
                Assert.True(value.Equals(get.Invoke(null, null)), set.Name + " is not read back by " + get.Name);
                pairs++;
            }
            Assert.True(pairs > 40, pairs + " pairs");
        }

        // 黑屏二维码: 地址和密码取当前分享来源的 (本地文件或在线资料)
        [Fact]
        public void QrSourceFollowsLocalOrOnline()
        {
            LocalConfig.SetQrUrl(true, "https://files.example/d/local");
            LocalConfig.SetQrPassword(true, "1234");
            LocalConfig.SetQrUrl(false, "https://files.example/online");
            LocalConfig.SetQrPassword("pw");

            LocalConfig.SetLocalSourceEnable(true);
            Assert.Equal("https://files.example/d/local", LocalConfig.GetQrUrl());
            Assert.Equal("1234", LocalConfig.GetQrPassword());

            LocalConfig.SetLocalSourceEnable(false);
            Assert.Equal("https://files.example/online", LocalConfig.GetQrUrl());
            LocalConfig.SetOnlinePasswordEnabled(false);
            Assert.Equal("", LocalConfig.GetQrPassword());
            LocalConfig.SetOnlinePasswordEnabled(true);
            Assert.Equal("pw", LocalConfig.GetQrPassword());

            // 单参数的设置写入当前来源
            LocalConfig.SetQrUrl("https://files.example/other");
            Assert.Equal("https://files.example/other", LocalConfig.GetQrUrl(false));
            Assert.Equal("https://files.example/d/local", LocalConfig.GetQrUrl(true));
        }

        private const uint H106 = 0xC0 << 8 | 0x06;

        // 按键自定义: 发给接收器的键值报告随所选功能变化
        [Fact]
        public void KeyReportFollowsTheChosenShortcut()
        {
            LocalConfig.SetShutcut(0, "PPTMarkup");
            LocalConfig.SetShutcut(1, "Customized");
            LocalConfig.SetCustomKey(1, new HotKey("Customized", "Ctrl+Shift+F5"));

            byte[] report = LocalConfig.GetHotkeyConfiguration(2, H106);
            Assert.True(report.Length <= 7);
            Assert.Equal(new byte[] { 1 | 2 << 2, 0, 0, 0x03, 0x3E }, report);

            // 只取单击键时不带长按键
            Assert.Equal(new byte[] { 1, 0, 0, 0, 0 }, LocalConfig.GetHotkeyConfiguration(0, H106));

            LocalConfig.SetShutcut(1, "None");
            Assert.Equal(new byte[] { 1 | 2 << 2, 0, 0, 0, 0 }, LocalConfig.GetHotkeyConfiguration(2, H106));
        }

        // 接收器回报的按键设置 (CMD_IN_KEYVAL) 成为界面上的选择
        [Fact]
        public void KeysReportedByTheReceiverBecomeTheChoice()
        {
            LocalConfig.SetCutomerKeyval(new byte[] { 2, 0x04, 0x1E, 3, 0, 0, 0, 0 });

            Assert.Equal("Customized", LocalConfig.GetShutcut(0));
            Assert.Equal("MegaphoneSwitch", LocalConfig.GetShutcut(1));
            HotKey custom = LocalConfig.GetHotKeys(0, H106).Find(k => k.Name == "Customized");
            Assert.Equal("Alt+D1", custom.Value);
            Assert.Equal(new byte[] { 2 | 3 << 2, 0x04, 0x1E, 0, 0 }, LocalConfig.GetHotkeyConfiguration(2, H106));

            // 消费类按键 (音量+): 修饰键 0xFF 原样显示, 原样送回设备
            LocalConfig.SetCutomerKeyval(new byte[] { 2, 0xFF, 0xE9, 3, 0, 0, 0, 0 });
            Assert.Equal("ConsumerPage+0xE9", LocalConfig.GetHotKeys(0, H106).Find(k => k.Name == "Customized").Value);
            Assert.Equal(new byte[] { 2 | 3 << 2, 0xFF, 0xE9, 0, 0 }, LocalConfig.GetHotkeyConfiguration(2, H106));
        }

        // 功能列表总有选项 (未连接时参数为 0); 不带扩音的产品没有扩音开关, 已选的扩音开关按全时标注发送
        [Fact]
        public void KeyListsDependOnTheProduct()
        {
            List<string> names = LocalConfig.GetHotKeys(0, 0).ConvertAll(k => k.Name);
            Assert.Contains("SelfMarkup", names);
            Assert.Contains("None", names);

            const uint noMegaphone = 0xC0 << 8 | 18;      // H118
            Assert.DoesNotContain(LocalConfig.GetHotKeys(1, noMegaphone), k => k.Name == "MegaphoneSwitch");
            LocalConfig.SetShutcut(1, "MegaphoneSwitch");
            Assert.Equal(0, LocalConfig.GetHotkeyConfiguration(1, noMegaphone)[0]);
        }
    }
}

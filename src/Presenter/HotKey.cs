namespace Presenter
{
    // 向下键单击/长按的一个功能选项
    // Name: SelfMarkup, PPTMarkup, Customized, MegaphoneSwitch, None
    // Value: Customized 时为组合键文本 (如 "Ctrl+Shift+F5", 未设置时 "None"), 其他功能为空
    public class HotKey
    {
        public HotKey(string name, string value)
        {
            Name = name;
            Value = value;
        }

        public string Name { get; private set; }

        public string Value { get; private set; }

        // 界面显示的名称 (资源键 "HotKey" + Name), 自定义键附带组合键文本
        public string ResName
        {
            get
            {
                string text = StaticMethods.GetResource("HotKey" + Name);
                if (Name == "Customized" && !string.IsNullOrEmpty(Value) && Value != "None")
                {
                    text += ": " + Value;
                }
                return text;
            }
        }
    }
}

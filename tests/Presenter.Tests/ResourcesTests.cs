using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Resources;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using Presenter;
using Xunit;

namespace Presenter.Tests
{
    // 界面文字和图片: 程序读取的每个字符串键在中英文字典里都有, 打开的每个图片/图标/声音都在程序资源里
    public class ResourcesTests
    {
        private static readonly string Src = FindSrc();

        private static string FindSrc()
        {
            DirectoryInfo dir = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
            while (!File.Exists(Path.Combine(dir.FullName, "src", "Presenter.csproj")))
            {
                dir = dir.Parent;
            }
            return Path.Combine(dir.FullName, "src");
        }

        private static IEnumerable<string> Literals(string pattern)
        {
            return Directory.GetFiles(Src, "*.cs", SearchOption.AllDirectories)
                .Where(f => !f.Contains(Path.DirectorySeparatorChar + "obj" + Path.DirectorySeparatorChar))
                .SelectMany(f => Regex.Matches(File.ReadAllText(f), pattern).Cast<Match>())
                .Select(m => m.Groups[1].Value).Distinct();
        }

        private static Dictionary<string, string> Strings(string lang)
        {
            XNamespace x = "http://schemas.microsoft.com/winfx/2006/xaml";
            return XDocument.Load(Path.Combine(Src, "Resources", "Lang", lang + ".xaml")).Root.Elements()
                .ToDictionary(e => (string)e.Attribute(x + "Key"), e => e.Value);
        }

        [Fact]
        public void EveryStringTheCodeReadsIsInBothLanguages()
        {
            List<string> keys = Literals("GetResource\\(\"([^\"]+)\"\\)").ToList();
            Assert.Contains("ApplicationName", keys);
            foreach (string lang in new[] { "zh-CN", "en-US" })
            {
                Dictionary<string, string> strings = Strings(lang);
                foreach (string key in keys)
                {
                    Assert.True(strings.ContainsKey(key) && strings[key].Length > 0, lang + " lacks " + key);
                }
                Assert.Contains("{0}", strings["UpdaterDownloading"]);
                Assert.Contains("{0}", strings["ShareFileUpload"]);
                Assert.StartsWith("https://", strings["HyperLinkDownload"]);
            }
            Assert.Equal(Strings("zh-CN").Keys.OrderBy(k => k), Strings("en-US").Keys.OrderBy(k => k));
        }

        [Fact]
        public void EveryFileTheCodeOpensIsAResource()
        {
            HashSet<string> resources = new HashSet<string>();
            using (ResourceReader reader = new ResourceReader(typeof(StaticMethods).Assembly.GetManifestResourceStream("Presenter.g.resources")))
            {
                foreach (DictionaryEntry entry in reader)
                {
                    resources.Add((string)entry.Key);
                }
            }

            List<string> files = Literals("Get(?:ResourceUri|BinaryUri|BinaryPath)\\(\"([^\"]+)\"\\)")
                .Select(f => "resources/" + f)
                .Concat(Literals("\"/(Resources/[^\"]+\\.ico)\"")).ToList();
            files.Add("resources/NAudio.dat");       // App 启动时释放为 Naudio.dll
            foreach (string file in files)
            {
                Assert.True(resources.Contains(file.ToLowerInvariant()), file + " is not a resource");
            }
            Assert.Contains("resources/lang/zh-cn.baml", resources);
            Assert.Contains("resources/lang/en-us.baml", resources);
        }

        // 语言按界面区域选择
        [Fact]
        public void ChineseCulturesPickTheChineseDictionary()
        {
            Assert.True(StaticMethods.IsChineseLan("zh-CN"));
            Assert.True(StaticMethods.IsChineseLan("zh-TW"));
            Assert.False(StaticMethods.IsChineseLan("en-US"));
        }
    }
}

using Presenter.Updater;
using System;
using System.Linq;
using System.Windows;
using System.Xml.Linq;

namespace Presenter
{
    class AuthorCheck
    {

        private const int CheckSpaceSeconds = 1296000;
        private string authorUrl = "https://files.example/normal/author.xml";
        bool Flg_AudioEnable;
        int Flg_DisabledProductType;
        int Flg_DisabledBrand;

        public AuthorCheck()
        {
            Flg_AudioEnable = true;
            Flg_DisabledProductType = 0;
            Flg_DisabledBrand = 0;
        }

        public bool Author_AudioIsEnable
        {
            get
            {
                return Flg_AudioEnable;
            }
        }

        public int Author_DisabledType
        {
            get
            {
                return Flg_DisabledProductType;
            }
        }

        public int Author_DisabledBrand
        {
            get
            {
                return Flg_DisabledBrand;
            }
        }

        public void Author_StartCheck()
        {
            uint LastCheckTimespace = LocalConfig.GetCheckAutorTimeSpace();
            bool Flg_Check = false;
            string authorInfo = string.Empty;
            string disabledbrand = string.Empty;
            DateTime currTime = Convert.ToDateTime("2020-03-25 10:30:00");
            TimeSpan diff = DateTime.Now - currTime;
            if ((diff.TotalSeconds - LastCheckTimespace) > CheckSpaceSeconds)
            {
                try
                {
                    XDocument xdoc = XDocument.Load(authorUrl);
                    var items = (
                        from e in xdoc.Descendants()
                        where e.NodeType == System.Xml.XmlNodeType.Element
                        select new
                        {
                            ElementName = e.Name.ToString(),
                            ElementValue = e.Value
                        }
                    );
                    foreach (var element in items)
                    {
                        if (string.Equals(element.ElementName, "info", StringComparison.OrdinalIgnoreCase))
                        {
                            authorInfo = element.ElementValue;
                            continue;
                        }
                        else if (string.Equals(element.ElementName, "brand", StringComparison.OrdinalIgnoreCase))
                        {
                            disabledbrand = element.ElementValue;
                            if (disabledbrand.StartsWith("no_"))
                            {
                                string bd = disabledbrand.Substring(3, 1);
                                Flg_DisabledBrand = Convert.ToInt32(bd, 16);
                            }
                            continue;
                        }
                        else if (string.Equals(element.ElementName, "author", StringComparison.OrdinalIgnoreCase))
                        {
                            string authorValue = element.ElementValue;
                            if (authorValue == "no")
                            {
                                if (authorInfo != string.Empty)
                                {
                                    MessageBox.Show(authorInfo);
                                }
                                Environment.Exit(1);
                            }
                            else if (authorValue == "update")
                            {
                                Flg_Check = true;
                            }
                            else if (authorValue == "noaudio")
                            {
                                Flg_AudioEnable = false;
                            }
                            else if (authorValue.StartsWith("no_"))
                            {
                                string pt = authorValue.Substring(3, 4);    //cannot disabled all product
                                Flg_DisabledProductType = Convert.ToInt32(pt, 16);
                            }
                            else
                            {
                                LocalConfig.SetCheckAutorTimeSpace((uint)diff.TotalSeconds);
                            }
                        }
                    }

                    if (Flg_Check)
                    {
                        Updater.Updater.Instance.CheckUpdate();
                    }
                }
                catch (Exception e)
                {
                    if (e.Message.Contains("404"))
                    {
                        LocalConfig.SetCheckAutorTimeSpace((uint)diff.TotalSeconds);
                    }
                }
            }

        }

        internal static UInt64 GetVersion(string version)
        {
            UInt64 resu = 0;
            foreach (var s in version.Split(new[] { "." }, StringSplitOptions.None))
            {
                resu <<= 16;
                resu += Convert.ToUInt16(s);
            }
            return resu;
        }
    }
}

/*
 * Keeps key/value settings in an appSettings XML file under the user's local application data
 * folder, in a subfolder named after the entry assembly. The constructor builds the path and, when
 * the file is missing, IniReset creates the folder and file, copies the executable's own
 * appSettings into it and records the running version; the file is then loaded into Config. Reads
 * use that loaded Config, while each WriteConfig reloads the file, edits it and saves it at once.
 * IsUpdate compares the stored version with the running one.
 */
using System;

using System.Xml;
using System.IO;
using System.Configuration;
using System.Reflection;

namespace BL3675
{
    public class xmlConfig
    {

        /// <summary>
        /// Full path of Config.xml, set once in the constructor and used by every load and save.
        /// </summary>
        public string strFileName;
        /// <summary>
        /// In-memory copy of the file; ReadConfig and IsKeyExist read it, and WriteConfig replaces
        /// it with a fresh load on each call.
        /// </summary>
        public XmlFiles Config;

        public xmlConfig()
        {
            string strIniPath = System.Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
            string strAccess = System.IO.Path.GetFileName(Assembly.GetEntryAssembly().GetName().Name);

            strFileName = strIniPath + "\\" + strAccess + "\\Config.xml";
            // IniReset must run before the load below, because XmlFiles loads the file at once and
            // loading a file that does not exist throws.
            if (IsExist() == false)
            {
                this.IniReset();
            }

            Config = new XmlFiles(strFileName);
        }

        /// <summary>
        /// 依key设置value值
        /// </summary>
        /// <param name="key"></param>
        /// <param name="value"></param>
        public void WriteConfig(string key, string value)
        {
            bool exist = false;
            // Reloading first keeps changes already on disk, and it also lets IniReset call this
            // before Config has ever been assigned.
            Config = new XmlFiles(strFileName);
            XmlNodeList nodes = Config.SelectSingleNode("appSettings").ChildNodes;

            foreach (XmlNode node in nodes)
            {
                XmlElement element = (XmlElement)node;
                string elementKey = element.GetAttribute("key");

                // Only the first element with a matching key is changed; any later duplicates stay
                // as they are.
                if (elementKey == key)
                {
                    element.SetAttribute("value", value);
                    exist = true;
                    break;
                }
            }


            if (exist == false)
            {
                CreateNode(Config, Config.SelectSingleNode("appSettings"), key, value);
            }

            Config.Save(strFileName);
        }

        /// <summary>
        /// 读取参数
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        public string ReadConfig(string key)
        {
            // Reads the cached Config, so changes written to the file by another instance after
            // the last load are not seen; a missing key gives an empty string, not null.
            XmlNodeList nodes = Config.SelectSingleNode("appSettings").ChildNodes;

            foreach (XmlNode node in nodes)
            {
                XmlElement element = (XmlElement)node;
                string elementKey = element.GetAttribute("key");

                if (elementKey == key)
                {
                    return element.GetAttribute("value");
                }
            }

            return "";
        }

        /// <summary>
        /// 设置文件是否存在
        /// </summary>
        /// <returns></returns>
        public bool IsExist()
        {
            if (File.Exists(strFileName) == false)
            {
                return false;
            }

            return true;
        }

        public void CreateXmlFile()
        {
            XmlDocument doc = new XmlDocument();

            XmlNode node = doc.CreateXmlDeclaration("1.0", "utf-8", "");
            doc.AppendChild(node);

            XmlNode rootNode = doc.CreateElement("appSettings");
            doc.AppendChild(rootNode);


            // Language and Version start empty; IniReset fills Version right after creating the
            // file.
            CreateNode(doc, rootNode, "Language", "");
            CreateNode(doc, rootNode, "Version", "");
            
            // A failed save is only written to the console, and the method returns normally.
            try
            {
                doc.Save(strFileName);
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
            }
        }

        /// <summary>
        /// 创建子节点
        /// </summary>
        /// <param name="xmlDoc"></param>
        /// <param name="parentNode"></param>
        /// <param name="key"></param>
        /// <param name="value"></param>
        public void CreateNode(XmlDocument xmlDoc, XmlNode parentNode, string key, string value)
        {
            // Each setting is an element named add with key and value attributes, the shape that
            // WriteConfig, ReadConfig and IsKeyExist search for.
            XmlNode node = xmlDoc.CreateNode(XmlNodeType.Element, "add", null);
            XmlElement ele = (XmlElement)node;
            ele.SetAttribute("key", key);
            ele.SetAttribute("value", value);

            parentNode.AppendChild(node);
        }

        /// <summary>
        /// 判读节点是否存在
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        public bool IsKeyExist(string key)
        {
            XmlNodeList nodes = Config.SelectSingleNode("appSettings").ChildNodes;

            foreach (XmlNode node in nodes)
            {
                XmlElement element = (XmlElement)node;
                string elementKey = element.GetAttribute("key");

                if (elementKey == key)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// 重置路径，若无该文件时调用创建
        /// </summary>
        public void IniReset()
        {
            string strIniPath = System.Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
            string strAccess = System.IO.Path.GetFileName(Assembly.GetEntryAssembly().GetName().Name);

            string strPath = strIniPath + "\\" + strAccess;

            if (!Directory.Exists(strPath))
            {
                Directory.CreateDirectory(strPath);
            }

            // A new file receives every key from the executable's own config file, while an
            // existing file only gains the keys it lacks, so values already saved there are kept.
            if (this.IsExist() == false)
            {
                this.CreateXmlFile();
                Configuration config = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
                string[] allKeys = config.AppSettings.Settings.AllKeys;
                foreach (string key in allKeys)
                {
                    // Url gets the assembly name appended only when the file is first created. For
                    // example, "X/" with name "App" becomes "X/App/". Merges into an existing file
                    // copy Url unchanged.
                    if (key == "Url")
                    {
                        WriteConfig(key, config.AppSettings.Settings[key].Value + strAccess + "/");
                    }
                    else
                    {
                        WriteConfig(key, config.AppSettings.Settings[key].Value);
                    }
                }
                string version = Assembly.GetExecutingAssembly().GetName().Version.ToString();
                WriteConfig("Version", version);
            }
            //添加新的XML节点
            else
            {
                Configuration config = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
                string[] allKeys = config.AppSettings.Settings.AllKeys;
                foreach (string key in allKeys)
                {
                    bool isExist = IsKeyExist(key);
                    if (!isExist)
                    {
                        WriteConfig(key, config.AppSettings.Settings[key].Value);
                    }
                }
                string version = Assembly.GetExecutingAssembly().GetName().Version.ToString();
                // Version is overwritten on each run of this method, so IsUpdate called afterwards
                // reports no update.
                WriteConfig("Version", version);
            }

            // Config here is the document loaded by the last WriteConfig call, which has already
            // saved it, so this writes the same content again.
            Config.Save(strFileName);
        }
 

        /// <summary>
        /// 检查是否更新
        /// </summary>
        /// <returns></returns>
        public bool IsUpdate()
        {
            // A fresh instance rereads the file; if the file was missing, its constructor writes
            // the current version and this returns false.
            xmlConfig config = new xmlConfig();
            string version = config.ReadConfig("Version");
            string curVersion = Assembly.GetExecutingAssembly().GetName().Version.ToString();
            Version savedVer;
            Version currentVer;
            if (Version.TryParse(version, out savedVer) && Version.TryParse(curVersion, out currentVer))
            {
                return currentVer > savedVer;
            }
            // Fallback when either string fails to parse, such as an empty saved version:
            // culture-sensitive string comparison, where any non-empty current version ranks above
            // an empty one.
            return curVersion.CompareTo(version) > 0;
        }

    }

    /// <summary>
    /// XmlDocument that loads the given file as soon as it is constructed and keeps the file name
    /// in XmlFileName.
    /// </summary>
    public class XmlFiles : XmlDocument
    {
        private string _xmlFileName;
        public string XmlFileName
        {
            get { return _xmlFileName; }
            set { _xmlFileName = value; }
        }
        public XmlFiles(string xmlFile)
        {
            XmlFileName = xmlFile;
            // With no resolver set, external resources such as DTDs referenced by the file are not
            // fetched during the load.
            XmlResolver = null;
            Load(xmlFile);
        }
        /// <summary>
        /// 查询的节点
        /// </summary>
        /// <param name="xPath"></param>
        /// <returns></returns>
        public XmlNode FindNode(string xPath)
        {
            return this.SelectSingleNode(xPath);
        }

        /// <summary>
        /// 获取节点内的值
        /// </summary>
        /// <param name="xPath"></param>
        /// <returns></returns>
        public string GetNodeValue(string xPath)
        {
            // The path must match a node; with no match xNode is null and reading InnerText
            // throws.
            XmlNode xNode = this.SelectSingleNode(xPath);
            return xNode.InnerText;
        }
        /// <summary>
        /// 获取所有子节点
        /// </summary>
        /// <param name="xPath"></param>
        /// <returns></returns>
        public XmlNodeList GetNodeList(string xPath)
        {
            return this.SelectSingleNode(xPath).ChildNodes;
        }
    }


}

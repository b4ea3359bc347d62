/*
 * Loads a language selection from Language/Config.xml, opens the chosen language's XML file plus
 * an English fallback, and uses them to retitle a form and its child controls. LoadLanCfg must run
 * first, because LoadLanFile and InitLan walk LanCfg.ListLan and a null LanCfg ends in the catch
 * that shows the exception. ReadString is the single lookup InitLan uses: it tries the selected
 * document, then English, then the caller's default. GetControls supplies the flattened control
 * tree that InitLan walks.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Xml;
using System.Windows.Forms;
using System.Reflection;

namespace LanriRo
{
    public class MyLanguage
    {
        /// <summary>
        /// Selected-language and English documents. Each is replaced only when its file exists, so
        /// a missing file leaves the previously loaded document, or null, in place.
        /// </summary>
        static XmlDocument xmlDoc = null;
        static XmlDocument xmlDocDef = null;
        public static string DirLan = new DirectoryInfo(System.Windows.Forms.Application.StartupPath).FullName + "/Language/";
        public static string FileLanCfg = DirLan + "Config.xml";
        public static LanConfig LanCfg = null;

        public static void LoadLanCfg()
        {
            LanCfg = MySerializer.DisSerializerFromFile<LanConfig>(FileLanCfg);
            LoadLanFile();
        }
        public static void SaveLanCfg()
        {
            if (LanCfg == null) return;
            MySerializer.SerializerToFile(LanCfg, FileLanCfg);
            // Reloading after saving makes a changed SelectLanName take effect for later lookups;
            // texts already on screen change only when InitLan runs again.
            LoadLanFile();
        }
        public static void LoadLanFile()
        {
            try
            {
                string FileName = "";
                // The first entry whose LanName equals the selection wins. With no match, FileName
                // stays empty, File.Exists returns false and xmlDoc keeps its old value.
                foreach (LanData data in LanCfg.ListLan)
                {
                    if (LanCfg.SelectLanName == data.LanName)
                    {
                        FileName = DirLan + data.LanFile + ".xml";
                        break;
                    }
                }
                if (File.Exists(FileName))
                {
                    xmlDoc = new XmlDocument();
                    xmlDoc.Load(FileName);
                }
                FileName = DirLan + "English.xml";
                if (File.Exists(FileName))
                {
                    xmlDocDef = new XmlDocument();
                    xmlDocDef.Load(FileName);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.ToString());
            }
        }
        public static void InitLan(Control frm, List<Control> lstRemove = null, object addLan = null)
        {
            try
            {
                // The font step has its own try, so a bad font name is reported without skipping
                // the text translation; the font size is kept.
                try
                {
                    foreach (LanData data in LanCfg.ListLan)
                    {
                        if (data.LanName == LanCfg.SelectLanName)
                        {
                            frm.Font = new System.Drawing.Font(data.LanFontName, frm.Font.Size);
                            break;
                        }
                    }
                }
                catch (Exception ex) { MessageBox.Show(ex.ToString()); }

                List<Control> lst = GetControls(frm, null);
                foreach (Control ctl in lst)
                {
                    if (lstRemove != null && lstRemove.Contains(ctl)) continue;
                    // Input controls are skipped so user-entered values are not overwritten by
                    // translations.
                    if (ctl is ComboBox || ctl is TextBox || ctl is NumericUpDown)
                    {
                        continue;
                    }
                    else if (ctl is DataGridView)
                    {
                        DataGridView dg = ctl as DataGridView;
                        foreach (DataGridViewColumn c in dg.Columns)
                        {
                            // Every lookup uses the top-level form's Name as the element. Nested
                            // controls and grid columns are therefore keyed by their own Name
                            // under the form's entry, not under their parent container.
                            c.HeaderText = ReadString(frm.Name, c.Name, c.HeaderText);
                        }
                    }
                    else if (ctl is ContextMenuStrip)
                    {
                        ContextMenuStrip m = ctl as ContextMenuStrip;
                        foreach (ToolStripMenuItem item in m.Items)
                        {
                            item.Text = ReadString(frm.Name, item.Name, item.Text);
                        }
                    }
                    else
                    {
                        ctl.Text = ReadString(frm.Name, ctl.Name, ctl.Text);
                    }
                }

                if (addLan != null)
                {
                    // Static fields are read and written through the passed object's type, so the
                    // caller supplies an object of the text class. Each field's current value
                    // serves as the fallback, and the translation is written back, which changes
                    // the text for every reader of that class.
                    FieldInfo[] fs = addLan.GetType().GetFields(BindingFlags.Static | BindingFlags.Public);
                    if (fs.Length > 0)
                    {
                        foreach (FieldInfo item in fs)
                        {
                            string name = item.Name;
                            string nValue = item.GetValue(addLan).ToString();
                            string newValue = ReadString(frm.Name, name, nValue);
                            item.SetValue(addLan, newValue);
                        }
                    }
                }
            }
            catch (Exception ex) { MessageBox.Show(ex.ToString()); }
        }

        public static string ReadString(string element, string attribute, string dValue = "")
        {
            try
            {
                // The // descendant steps match element and attribute as node names at any depth.
                // For example, ReadString("FrmMain", "btnStart", "Start") queries
                // //Language//FrmMain//btnStart and returns "Start" when neither document has that
                // node.
                string Path = "//Language//" + element + "//" + attribute;
                XmlNode xe = null;
                try
                {
                    // A null xmlDoc or a name that is not valid XPath throws here; the empty catch
                    // turns that into a miss so the English document is tried.
                    xe = xmlDoc.SelectSingleNode(Path);
                }
                catch { }
                if (xe == null)
                {
                    try
                    {
                        if (xmlDocDef != null) xe = xmlDocDef.SelectSingleNode(Path);
                    }
                    catch { }
                }
                if (xe != null)
                {
                    dValue = xe.InnerText;
                    // Translation files write line breaks as the literal characters
                    // backslash-r-backslash-n, which become a real CR LF here.
                    dValue = dValue.Replace("\\r\\n", "\r\n");
                }
            }
            catch { }
            return dValue;
        }
        public static List<Control> GetControls(Control obj, List<Control> lst)
        {
            List<Control> ControlList = null;
            // The outer call passes null, which creates the list with the root first. Recursive
            // calls append to that same list in depth-first order, each parent before its
            // children.
            if (lst == null)
            {
                ControlList = new List<Control>();
                ControlList.Add(obj);
            }
            else ControlList = lst;
            foreach (Control childObj in obj.Controls)
            {
                ControlList.Add(childObj);
                if (childObj.Controls.Count > 0) ControlList = GetControls(childObj, ControlList); // 递归所有子控件
            }
            return ControlList;
        }


    }
    public class LanConfig
    {
        public string SelectLanName = "";
        public List<LanData> ListLan = new List<LanData>();
    }
    public class LanData
    {
        public string LanName = "";
        /// <summary>
        /// Base name of the language file; LoadLanFile adds the directory and the .xml extension.
        /// </summary>
        public string LanFile = "";
        public string LanFontName = "新宋体";
    }
}

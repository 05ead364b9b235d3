/*
 * Saves and restores window layout sizes in an XML file: splitter positions of SplitContainer
 * controls, DataGridView column widths by column name, and FlexCell grid column widths by column
 * index. The constructor fills two static properties, the file path and the application type, that
 * every static method reads, so an instance must be created before any save or restore. Each save
 * loads the whole file and finds or creates a control element keyed by control name under the
 * application type's section. It then updates or adds its layout child and writes the file back.
 * SetLayout later walks that section and applies the stored values to the matching controls on a
 * form.
 */
using FlexCell;
using System;
using System.Linq;
using System.Windows.Forms;
using System.Xml.Linq;
using System.IO;
using TelneLix;

namespace TelneLix
{
    /// <summary>
    /// 布局类
    /// </summary>
    public class LayoutLib
    {
        /// <summary>
        /// The path and type go into static properties, so the last instance constructed decides
        /// which file and section all static calls use.
        /// </summary>
        public LayoutLib(string direction, ApplicationType applicationType)
        {
            LayoutXml = direction + "\\Layout.xml";
            ApplicationType = applicationType;

            // Seeds a new file with an empty root holding the Be and Le sections, so later loads
            // find a root to read and do not throw on a missing file.
            if (!File.Exists(LayoutXml))
            {
                XDocument doc = XDocument.Parse("<root><Be/><Le/></root>");
                doc.Save(LayoutXml);
            }
        }

        /// <summary>
        /// 布局XML文件
        /// </summary>
        public static string LayoutXml { get;private set; }

        /// <summary>
        /// 应用类型
        /// </summary>
        public static ApplicationType ApplicationType { get; private set; }

        /// <summary>
        /// 拆合窗口布局
        /// </summary>
        /// <param name="splitContainer"></param>
        public static void LayoutToXml(SplitContainer splitContainer)
        {
            // Vertical splitters store the splitter distance as is.
            int distance = splitContainer.SplitterDistance;
            if (splitContainer.Orientation == Orientation.Horizontal)
            {
                // Horizontal splitters store the distance from the bottom edge, e.g. Height 600
                // with SplitterDistance 400 stores 200, so the lower panel keeps its size when the
                // container height changes.
                distance = splitContainer.Height - splitContainer.SplitterDistance;
            }

            XElement doc = XElement.Load(LayoutXml);
            // The section is the child element named by the enum value's string form; all controls
            // of this application type are grouped under it.
            XElement ele = doc.Element(ApplicationType.ToString());

            var conls = from e in ele.Elements("control")
                        where e.Attribute("name").Value == splitContainer.Name
                        select e;
            // Control names act as unique keys; only the first matching element is used.
            XElement conEle = conls.FirstOrDefault();

            if (conEle != null)
            {
                XElement layoutEle = conEle.Element("layout");
                if (layoutEle != null)
                {
                    // Format F0 writes the integer with no decimals, e.g. 250 becomes "250".
                    layoutEle.Attribute("distance").Value = string.Format("{0:F0}", distance);
                }
                else
                {
                    conEle.Add(new XElement("layout", new XAttribute("distance", string.Format("{0:F0}", distance))));
                }
            }
            else
            {
                // The type attribute is what SetLayout uses to pick the cast and restore logic, so
                // it must match the strings tested there.
                conEle = new XElement("control", new XAttribute("name", splitContainer.Name), new XAttribute("type", "SplitContainer"));
                ele.Add(conEle);
                conEle.Add(new XElement("layout", new XAttribute("distance", string.Format("{0:F0}", distance))));
            }

            doc.Save(LayoutXml);
        }

        /// <summary>
        /// datagridview的列布局
        /// </summary>
        /// <param name="column"></param>
        public static void LayoutToXml(DataGridViewColumn column)
        {
            // Only columns without automatic sizing are saved, since the grid computes the width
            // of auto-sized columns itself.
            if (column.AutoSizeMode == DataGridViewAutoSizeColumnMode.None ||
                column.AutoSizeMode == DataGridViewAutoSizeColumnMode.NotSet)
            {
                XElement doc = XElement.Load(LayoutXml);
                XElement ele = doc.Element(ApplicationType.ToString());

                var conls = from e in ele.Elements("control")
                            where e.Attribute("name").Value == column.DataGridView.Name
                            select e;
                XElement conEle = conls.FirstOrDefault();

                if (conEle != null)
                {
                    // A DataGridView element holds one layout child per column, matched by the
                    // column's Name.
                    var layoutls = from e in conEle.Elements("layout")
                                   where e.Attribute("column").Value == column.Name
                                   select e;
                    XElement layoutEle = layoutls.FirstOrDefault();
                    if (layoutEle != null)
                    {
                        layoutEle.Attribute("width").Value = string.Format("{0:F0}", column.Width);
                    }
                    else
                    {
                        conEle.Add(new XElement("layout", new XAttribute("column", column.Name), new XAttribute("width", string.Format("{0:F0}", column.Width))));
                    }
                }
                else
                {
                    conEle = new XElement("control", new XAttribute("name", column.DataGridView.Name), new XAttribute("type", "DataGridView"));
                    ele.Add(conEle);
                    conEle.Add(new XElement("layout", new XAttribute("column", column.Name), new XAttribute("width", string.Format("{0:F0}", column.Width))));
                }

                doc.Save(LayoutXml);
            }
        }

        /// <summary>
        /// Saves the width of the FlexCell grid column at the given index, keyed by that index in
        /// the same control and layout structure as the DataGridView overload.
        /// </summary>
        public static void LayoutToXml(Grid grid, int index)
        {
            XElement doc = XElement.Load(LayoutXml);
            XElement ele = doc.Element(ApplicationType.ToString());

            var conls = from e in ele.Elements("control")
                        where e.Attribute("name").Value == grid.Name
                        select e;
            XElement conEle = conls.FirstOrDefault();
            int width = grid.Column(index).Width;
            if (conEle != null)
            {
                var layoutls = from e in conEle.Elements("layout")
                               where e.Attribute("column").Value == index.ToString()
                               select e;
                XElement layoutEle = layoutls.FirstOrDefault();
                if (layoutEle != null)
                {
                    layoutEle.Attribute("width").Value = string.Format("{0:F0}", width);
                }
                else
                {
                    conEle.Add(new XElement("layout", new XAttribute("column", index.ToString()), new XAttribute("width", string.Format("{0:F0}", width))));
                }
            }
            else
            {
                conEle = new XElement("control", new XAttribute("name", grid.Name), new XAttribute("type", "FlexCell.Grid"));
                ele.Add(conEle);
                conEle.Add(new XElement("layout", new XAttribute("column", index.ToString()), new XAttribute("width", string.Format("{0:F0}", width))));
            }

            doc.Save(LayoutXml);
        }

        /// <summary>
        /// Restores every saved layout in the current application type's section onto the matching
        /// controls of the form; entries whose control is not found on the form are skipped.
        /// </summary>
        public static void SetLayout(Form form)
        {
            XElement doc = XElement.Load(LayoutXml);
            XElement ele = doc.Element(ApplicationType.ToString());

            foreach (XElement e in ele.Elements())
            {
                // Passing true searches all nested child controls, and only the first match is
                // used.
                Control[] control = form.Controls.Find(e.Attribute("name").Value, true);
                if (control.Length > 0)
                {
                    string type = e.Attribute("type").Value;
                    if (type == "SplitContainer")
                    {
                        XElement layout = e.Element("layout");
                        if (layout != null)
                        {
                            SplitContainer split = (SplitContainer)control[0];
                            // The stored distance is parsed back as an integer, e.g. "200".
                            int width = Convert.ToInt32(layout.Attribute("distance").Value);
                            if (split.Orientation == Orientation.Vertical)
                            {
                                split.SplitterDistance = width;
                            }
                            else
                            {
                                // A horizontal splitter is set back from the bottom, e.g. Height
                                // 500 with stored 200 gives SplitterDistance 300; if the height is
                                // not larger than the stored value the splitter is left unchanged.
                                if (split.Height > width)
                                {
                                    split.SplitterDistance = split.Height - width;
                                }
                            }
                        }
                    }
                    else if (type == "DataGridView")
                    {
                        DataGridView list = (DataGridView)control[0];

                        foreach (XElement sle in e.Elements())
                        {
                            string column = sle.Attribute("column").Value;
                            int width = Convert.ToInt32(sle.Attribute("width").Value);

                            // Saved columns that no longer exist in the grid are skipped.
                            if (list.Columns.Contains(column))
                            {
                                list.Columns[column].Width = width;
                            }
                        }
                    }
                    else if (type == "FlexCell.Grid")
                    {
                        Grid grid = (Grid)control[0];

                        foreach (XElement sle in e.Elements())
                        {
                            int column = Convert.ToInt32(sle.Attribute("column").Value);
                            // The FlexCell column width is set as a short, so the stored text is
                            // parsed with ToInt16.
                            short width = Convert.ToInt16(sle.Attribute("width").Value);

                            grid.Column(column).Width = width;
                        }
                    }
                }
            }
        }

    }
}

// Stand-in for CrystalDecisions.Web, the Crystal Reports web viewer, which is not served here.
// CrystalReportSource names a report and the site's data sources that feed it; CrystalReportViewer
// draws that report as a plain bar chart: one row per record, a bar for each numeric column.
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Globalization;
using System.Web;
using System.Web.UI;

namespace CrystalDecisions.Web
{
    public class DataSourceRef
    {
        public string DataSourceID { get; set; }
        public string TableName { get; set; }
    }

    public class Report
    {
        private readonly List<DataSourceRef> dataSources = new List<DataSourceRef>();
        public string FileName { get; set; }
        [PersistenceMode(PersistenceMode.InnerProperty)]
        public List<DataSourceRef> DataSources { get { return dataSources; } }
    }

    [ParseChildren(true), PersistChildren(false)]
    public class CrystalReportSource : Control
    {
        private readonly Report report = new Report();
        [PersistenceMode(PersistenceMode.InnerProperty)]
        public Report Report { get { return report; } }
    }

    public class CrystalReportViewer : Control
    {
        public string ReportSourceID { get; set; }

        /// <summary>
        /// This stub never opens the report file: it prints the file name in bold, then draws each
        /// data source's rows as bars, each numeric column twice its value in pixels wide. The real
        /// Crystal Reports viewer instead renders the layout defined in the report file.
        /// </summary>
        protected override void Render(HtmlTextWriter writer)
        {
            var source = (CrystalReportSource)NamingContainer.FindControl(ReportSourceID);
            writer.Write("<div id=\"" + ClientID + "\" class=\"crystal-report\"><b>" + HttpUtility.HtmlEncode(source.Report.FileName) + "</b>");
            foreach (DataSourceRef dataRef in source.Report.DataSources)
            {
                var data = (IDataSource)NamingContainer.FindControl(dataRef.DataSourceID);
                data.GetView("").Select(DataSourceSelectArguments.Empty, rows => RenderChart(writer, dataRef.TableName, rows));
            }
            writer.Write("</div>");
        }

        private static void RenderChart(HtmlTextWriter writer, string title, IEnumerable rows)
        {
            writer.Write("<table class=\"crystal-chart\"><caption>" + HttpUtility.HtmlEncode(title) + "</caption>");
            foreach (object row in rows)
            {
                PropertyDescriptorCollection columns = TypeDescriptor.GetProperties(row);
                writer.Write("<tr><th>" + HttpUtility.HtmlEncode(Convert.ToString(columns[0].GetValue(row))) + "</th>");
                for (int i = 1; i < columns.Count; i++)
                {
                    object value = columns[i].GetValue(row);
                    if (!(value is IConvertible) || value is DBNull || value is string || value is DateTime || value is bool) continue;
                    double number = Convert.ToDouble(value, CultureInfo.InvariantCulture);
                    writer.Write("<td>" + HttpUtility.HtmlEncode(columns[i].Name) + "</td><td><div style=\"background:#36c;height:12px;width:"
                        + Math.Max(0, Math.Round(number * 2)).ToString(CultureInfo.InvariantCulture) + "px\"></div>"
                        + number.ToString(CultureInfo.InvariantCulture) + "</td>");
                }
                writer.Write("</tr>");
            }
            writer.Write("</table>");
        }
    }
}

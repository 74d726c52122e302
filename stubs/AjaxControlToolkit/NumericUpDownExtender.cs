// Stand-in for AjaxControlToolkit's NumericUpDownExtender: the members the site's markup and code
// set, rendering a small script that makes the up/down buttons step the target text box.
using System.Globalization;
using System.Web;
using System.Web.UI;

namespace AjaxControlToolkit
{
    public class NumericUpDownExtender : Control
    {
        private string Get(string key, string value) { return (string)ViewState[key] ?? value; }

        public bool Enabled
        {
            get { return (bool)(ViewState["Enabled"] ?? true); }
            set { ViewState["Enabled"] = value; }
        }

        public string TargetControlID { get { return Get("TargetControlID", ""); } set { ViewState["TargetControlID"] = value; } }
        public string TargetButtonUpID { get { return Get("TargetButtonUpID", ""); } set { ViewState["TargetButtonUpID"] = value; } }
        public string TargetButtonDownID { get { return Get("TargetButtonDownID", ""); } set { ViewState["TargetButtonDownID"] = value; } }
        public double Minimum { get { return (double)(ViewState["Minimum"] ?? double.MinValue); } set { ViewState["Minimum"] = value; } }
        public double Maximum { get { return (double)(ViewState["Maximum"] ?? double.MaxValue); } set { ViewState["Maximum"] = value; } }
        public double Step { get { return (double)(ViewState["Step"] ?? 1.0); } set { ViewState["Step"] = value; } }
        /// <summary>
        /// Never read by Render. The toolkit uses Width to size the up and down buttons it draws
        /// itself when no button ids are set, and this stub never draws them.
        /// </summary>
        public int Width { get { return (int)(ViewState["Width"] ?? 0); } set { ViewState["Width"] = value; } }

        private string ClientIDOf(string id)
        {
            Control control = id == "" ? null : NamingContainer.FindControl(id);
            return control == null ? "" : control.ClientID;
        }

        /// <summary>Each visible button adds (or takes) Step to the box's number, kept within Minimum..Maximum.</summary>
        protected override void Render(HtmlTextWriter writer)
        {
            string box = ClientIDOf(TargetControlID);
            // When no target is found, this stub renders nothing, whereas the toolkit throws for a
            // TargetControlID it cannot find.
            if (!Enabled || box == "")
                return;
            writer.Write("<script type=\"text/javascript\">(function(){{var t=document.getElementById('{0}');" +
                "function w(id,d){{var b=document.getElementById(id);if(b)b.addEventListener('click',function(){{" +
                "var v=(parseFloat(t.value)||0)+d;t.value=Math.min({3},Math.max({2},v));}});}}" +
                "w('{1}',{4});w('{5}',-{4});}})();</script>",
                box, ClientIDOf(TargetButtonUpID), Num(Minimum), Num(Maximum), Num(Step), ClientIDOf(TargetButtonDownID));
        }

        private static string Num(double value)
        {
            return value == double.MinValue ? "-Infinity" : value == double.MaxValue ? "Infinity" : value.ToString(CultureInfo.InvariantCulture);
        }
    }
}

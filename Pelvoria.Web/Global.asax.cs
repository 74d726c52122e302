/*
 * Handles ASP.NET application and session lifecycle events; only session start does any work,
 * seeding each new session with empty-string entries and a temperature-unit setting read from the
 * machine registry.
 */
using System;
using System.Web;
using System.Web.Security;
using System.Web.SessionState;

namespace ASP
{
    [System.Runtime.CompilerServices.CompilerGlobalScope()]
    public class global_asax : System.Web.HttpApplication
    {
        private static bool __initialized;

        private void Application_Start(object sender, System.EventArgs e)
        {
        }

        private void Application_End(object sender, System.EventArgs e)
        {
        }

        private void Session_Start(object sender, System.EventArgs e)
        {
            // Empty strings rather than absent keys mean later reads of these session entries get
            // "" instead of null.
            Session["UserID"] = "";
            Session["UserName"] = "";
            Session["SecurityLevel"] = "";
            Session["ExceptionDisplayFlag"] = "";
            Session["TrdReport"] = "";
            // CreateSubKey opens the key, or creates it if it is missing, so it needs write access
            // to LocalMachine; when the value is absent, GetValue returns the default "1".
            using (Microsoft.Win32.RegistryKey zRegistry_Key = Microsoft.Win32.Registry.LocalMachine.CreateSubKey("Software\\Cypress_PELVORIA"))
                Session["TempUnitF"] = zRegistry_Key.GetValue("TemperatureUnit_F", "1").ToString();
        }

        private void Session_End(object sender, System.EventArgs e)
        {
        }

        /// <summary>
        /// Property Profile
        /// </summary>
        protected System.Web.Profile.DefaultProfile Profile
        {
            get
            {
                return (System.Web.Profile.DefaultProfile)Context.Profile;
            }
        }

        [System.Diagnostics.DebuggerNonUserCode()]
        public global_asax()
        {
            if ((__initialized == false))
            {
                __initialized = true;
            }
        }
    }
}

/*
 * Keeps track of signed-in users in application-wide state. Init puts an empty name list into
 * application state, and Login checks a requested name against that list and a user limit. A
 * successful login records the name in both the list and the session, and Logout or Session_End
 * removes it again. The limit is cached in a static field that GetInfoMessage(true) reloads from
 * CAppHelper.GetInfo0. The remaining helpers read the session name for login and role checks, read
 * the registration switch from app settings, and test return URLs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Configuration;
using System.Web.Security;
using System.Web.ModelBinding;
using System.Web.SessionState;


namespace SYRALIX.App_Code
{
    public static class Accounts
    {
        /// <summary>
        /// Gets which info messages should be displayed.
        /// </summary>
        public static int GetInfoMessage(bool bSafe=false)
        {
            // With bSafe the cached value is reloaded, and a zero result falls back to 1, so this
            // path never returns a limit of zero.
            if (bSafe)
            {
                // Invalidate.
                int val = CAppHelper.GetInfo0();
                if (val != 0)
                    _infoMessage = val;
                else
                    _infoMessage = 1;
            }
            return _infoMessage;
        }

        public static void Init()
        {
            // Initialize the logged users list.
            HttpContext.Current.Application["UsersLoggedIn"] = new List<string>();
            // Unlike GetInfoMessage(true), a zero value here leaves the current field unchanged
            // instead of resetting it to 1.
            int val = CAppHelper.GetInfo0();
            if(val != 0)
                _infoMessage = val;
        }

        /// <summary>
        /// Init must have run first, because the list is used without a null check.
        /// </summary>
        public static int GetLoggedCount()
        {
            List<string> list = HttpContext.Current.Application["UsersLoggedIn"] as List<string>;
            return list.Count;
        }

        public static bool Login(string userName, ref string outErrorText, bool bRemember)
        {
            List<string> list = HttpContext.Current.Application["UsersLoggedIn"] as List<string>;
            if (list != null)
            {
                // The duplicate check, the count check and the add run under one lock on the
                // shared list, so two concurrent logins cannot both pass the limit.
                lock (list)
                {
                    // Check for limits.
                    if (list.Contains(userName))
                    {
                        outErrorText = "User is already logged in!";
                        return false;
                    }
                    // Example: with a limit of 3 and three names listed, a fourth user is
                    // rejected. A name already in the list is turned away earlier by the duplicate
                    // check.
                    if (list.Count() >= GetInfoMessage(true))
                    {
                        outErrorText = "You can't be logged. Number of users is limited!";
                        return false;
                    }

                    // With bRemember false the checks still run and true is returned, but the name
                    // is stored neither in the list nor in the session.
                    if (bRemember)
                    {
                        list.Add(userName);
                    }
                }
            }
            if (bRemember)
            {
                HttpContext.Current.Session["UserLoggedIn"] = userName;
            }
            return true;
        }

        public static void Logout()
        {            
            // Session_End reads the name from the session, so the session entry is cleared only
            // after the name has been taken out of the shared list.
            Session_End(HttpContext.Current.Session, HttpContext.Current.Application);
            HttpContext.Current.Session["UserLoggedIn"] = null;
        }

        public static void Session_End(HttpSessionState actualSessionState, HttpApplicationState Application)
        {
            try
            {
                // A missing session entry becomes an empty string, so the length test below skips
                // the list.
                string userid = actualSessionState["UserLoggedIn"] == null ?
                     string.Empty : (string)actualSessionState["UserLoggedIn"];

                if (userid.Length > 0)
                {   // Logged user has left the WEB.
                    List<string> list = Application["UsersLoggedIn"] as List<string>;
                    if (list != null)
                    {
                        lock (list)
                        {
                            list.Remove(userid);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // Any exception is written to the console and not rethrown.
                Console.WriteLine(e.Message);
            }
        }

        public static bool IsLogged()
        {
            if (HttpContext.Current.Session["UserLoggedIn"] == null)
                return false;

            if (string.IsNullOrEmpty(HttpContext.Current.Session["UserLoggedIn"].ToString() ))
                return false;

            return true;
        }

        public static bool IsInRole(string role)
        {
            if (HttpContext.Current.Session["UserLoggedIn"] == null)
                return false;
            
            return Roles.IsUserInRole(HttpContext.Current.Session["UserLoggedIn"].ToString(), role);
        }

        public static string GetLoggedUserName()
        {
            if (HttpContext.Current.Session["UserLoggedIn"] == null)
                return null;
            return HttpContext.Current.Session["UserLoggedIn"].ToString();
        }

        public static bool AllowNewRegistration()
        {
            string allow = WebConfigurationManager.AppSettings["AllowRegisterNewUser"];
            // Only a case-insensitive "false" turns registration off. A missing, empty or any
            // other value allows it.
            if (!string.IsNullOrEmpty(allow) && allow.ToLower() == "false")
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Whether a return URL stays on this site ("~/..." or "/..." but not "//host" or "/\host"), so that it may be redirected to.
        /// </summary>
        public static bool IsLocalUrl(string url)
        {
            if (string.IsNullOrEmpty(url))
                return false;
            // Example: "/" and "/Auth/Alarms.aspx" pass, "//host" and "/\host" fail, "~/x" passes,
            // and "~" alone fails.
            if (url[0] == '/')
                return url.Length == 1 || (url[1] != '/' && url[1] != '\\');
            return url.Length > 1 && url[0] == '~' && url[1] == '/';
        }

        /// <summary>
        /// Stays 1 until Init or GetInfoMessage(true) loads a value.
        /// </summary>
        static int _infoMessage = 1;
    }
}

/*
 * Holds site-wide static state: URLs derived from the page path, user fields, and a back-office
 * flag kept in local storage. The static constructor computes FrontUrl and SiteUrl. When the
 * stored flag is on, it also schedules LoadBackOffice after a delay. LoadBackOffice loads two
 * plugin scripts if their globals are missing, then raises BackOfficeOnTg and sets
 * BackOfficeReady. Bo runs a callback at once or holds it until that flag is set. PluginUrl must
 * be assigned before PluginUrl or AppUrl is read.
 */
using jQueryApi;
using Sytenex.Classes;
using System.Html;
using System;

namespace Sytenex
{
    public class Dirt
    {
        // Linkup convenience constants
        private const string _sytenexPluginUrl = "wp-content/plugins/belrinia-sytenex/";
        public const string ResetCursorTg = "ResetCursorTg";
        public const string BackOfficeKey = "BackOffice";
        public const string BackOfficeOnTg = "BackOfficeOnEv";
        public const string BackOfficeDoneTg = "BackOfficeDoneEv";
        // Vars for workflow and data-access
        public static bool BackOfficeReady;
        private static string _pluginUrl;
        public static string FrontUrl;
        public static string SiteUrl;
        public static string UserId;
        public static string Email;
        public static string AppUrl { get { return PluginUrl != null ? Uri.Join(PluginUrl, "App") : null; } }
        /// <summary>
        /// With FrontUrl "/blog/" this gives "/blog/" followed by the relative plugin path.
        /// </summary>
        public static string SytenexPluginUrl { get { return FrontUrl + _sytenexPluginUrl; } }
        public static string PluginUrl
        {
            get
            {
                // Reports an error to the console when read before being set (saving it would need
                // AppUrl, which reads this), so AppUrl also yields null then.
                if (_pluginUrl == null)
                {
                    Inform.RawError("Dirt PluginUrl is null");
                    return null;
                }
                return _pluginUrl;
            }
            set { _pluginUrl = value; }
        }


        static Dirt()
        {
            // Takes the first path segment as the site folder; for "/blog/page" this gives
            // "/blog/", and for "/" it gives "/".
            FrontUrl = ("/" + Window.Location.Pathname.Split("/")[1] + "/").Replace("//", "/");
            SiteUrl = Uri.Join(Uri.Host, FrontUrl);
            UserId = "";
            Email = "";

            // The flag comes from local storage, so it persists across page loads; loading starts
            // 2000 ms later.
            BackOffice = (bool)Storage.GetLocal(BackOfficeKey);
            if (BackOffice) DomElement.Defer(LoadBackOffice, 2000);
        }



        #region Util Fns ====================================================================
        public static string Pluginify(string txt)
        {
            // Reads the backing field rather than the property, so an unset URL leaves the text
            // unchanged without logging an error.
            if (_pluginUrl == null) return txt;
            return txt.Replace("%PluginUrl%", _pluginUrl);
        }

        public static void Bo(Action fn)
        {
            // Back office off, or already loaded: run now. Otherwise fn waits on the
            // BackOfficeReady flag that LoadBackOffice sets.
            if (!BackOffice || BackOfficeReady) fn();
            else DomElement.WaitOn(fn, () => BackOfficeReady, 10000);
        }

        public static void LoadBackOffice()
        {
            jQuery.OnDocumentReady(delegate
            {
                var t = new Awaiter.Await();
                // Each script is loaded only when its window global is absent, so an already
                // present plugin is not loaded twice.
                if (!(bool)Script.Literal("window.BelriniaDollops")) t.LoadScript("/wp-content/plugins/belrinia-dollops/BelriniaDollops.plugin.debug.js");
                if (!(bool)Script.Literal("window.BelriniaMinions")) t.LoadScript("/wp-content/plugins/belrinia-minions/BelriniaMinions.plugin.debug.js");
                t.AddDx(delegate
                {
                    // The event is raised before the ready flag is set.
                    DomElement.Trigger(BackOfficeOnTg);
                    BackOfficeReady = true;
                }).Commit();
            });
        }
        #endregion
        public static bool BackOffice;
    }
}

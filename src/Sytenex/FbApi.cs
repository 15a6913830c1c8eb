/*
 * Wraps the Facebook JavaScript SDK and Graph API. The SDK script is injected on demand. Readiness
 * comes from polling the login status, from an auth-change subscription, or from a 30-second
 * bailout, whichever comes first. Public calls go through TryLoaded, which reschedules them until
 * that readiness flag is set. Graph records are fetched by JSONP into Awaiter steps, and the
 * current user is cached in FbData and copied into Dirt.
 */
using jQueryApi;
using System;
using System.Collections.Generic;
using System.Html;
using System.Runtime.CompilerServices;


namespace Sytenex
{
    public class FbApi
    {
        public const string GraphApiUrl = "https://graph.facebook.com/";

        [PreserveCase, PreserveName]
        public static FbSdk FbSdk
        {
            // The SDK object is read from the top-level window's FB field on every access.
            get { return (FbSdk)Window.Top.GetField("FB"); }
        }


        /// <summary>
        /// Starts as an empty object so that accessToken can be read before any login.
        /// </summary>
        public static FbAuthResponse AuthResponse = (FbAuthResponse)Script.Literal("{}");
        public static string AuthStatus;
        public static FbScope Scope;

        public static FbDataResult FbData
        {
            get { return _fbData; }
            set { _fbData = value; }
        }
        static FbDataResult _fbData;

        public static void GetDataAw(Awaiter.Await awp, string id)
        {
            // The record URL is the Graph base joined with id; the access token is appended as a
            // query string only once one is known.
            jQueryAjaxOptions ao = new jQueryAjaxOptions
            {
                Url = Classes.Uri.Join(GraphApiUrl, id)
            };

            if (AuthResponse.accessToken != null)
                ao.Url += "?access_token=" + AuthResponse.accessToken;


            ao.Type = "GET";
            // JSONP allows the cross-origin Graph request.
            ao.DataType = "jsonp";

            ao.Success = delegate(object data, string textStatus, jQueryXmlHttpRequest request)
            {
                FbDataResult rslt = (FbDataResult)data;
                // There are three outcomes. A result with no error completes the awaiter. A result
                // with an error is kept as Result before throwing, so handlers can inspect it. No
                // result is routed into the Error handler.
                if (rslt != null && rslt.error == null)
                {
                    awp.Result = rslt;
                    awp.Done();
                    return;
                }
                else if (rslt != null && rslt.error != null)
                {
                    awp.Result = rslt;
                    awp.ThrowEx(new Exception("Record doesn't exist"));
                    return;
                }
                else ao.Error(request, textStatus, null);
            };

            ao.Error = delegate(jQueryXmlHttpRequest request, string textStatus, Exception error)
            {
                awp.ThrowAjax("Ajax Load Error", "fbid " + id, request, textStatus, "FbApi.GetDataAw");
            };


            jQuery.Ajax(ao);
        }

        public static void GetUserAw(Awaiter.Await awp, string id)
        {
            // The fetch runs only when nothing is cached; otherwise the awaiter completes at once.
            // The follow-up step copies id and email into Dirt, with a missing email stored as "".
            if (FbData == null)
                new Awaiter.Await()
                    .AddAw(GetDataAw, id)
                    .AddDx(delegate(Awaiter.Await aw)
                    {
                        FbDataResult fd = (FbDataResult)aw.Result;
                        if (fd != null)
                        {
                            FbData = fd;
                            Dirt.UserId = fd.id;
                            Dirt.Email = fd.email ?? "";
                        }
                        else
                        {
                            FbData = null;
                            Dirt.UserId = Dirt.Email = "";
                        }
                    }
                )
                .Commit(awp);

            else awp.Done();

        }

        public static void ReGetUserAw(Awaiter.Await awp, string id)
        {
            // Clearing the cache forces GetUserAw to fetch again.
            FbData = null;
            GetUserAw(awp, id);
        }


        public static string PictureUrl(string id)
        {
            return Classes.Uri.Join(GraphApiUrl, id, "picture");
        }

        /// <summary>
        /// The first call starts the readiness poll. Until the FB global exists and an auth change
        /// has been seen, it ensures the script is included. It then schedules fn after 59 ms and
        /// returns false. Callers pass themselves as fn, so they re-enter until this returns true.
        /// </summary>
        public static bool TryLoaded(Action fn)
        {
            WaitAuthReturnLoop();

            if (!Window.Self.HasField("FB") || !_hasAuthChange)
            {
                IncludeFacebookApi();
                Window.SetTimeout(fn, 59);
                return false;
            }
            return true;
        }

        static bool _hasAuthChange;
        static bool _authReturnStarted;
        static int _authLoopTmr;
        /// <summary>
        /// Runs only once. Every 13 ms after FB appears it asks for the login status. The first
        /// response carrying an authResponse field stops the interval and sets the readiness flag.
        /// </summary>
        static void WaitAuthReturnLoop()
        {
            if (_authReturnStarted)
                return;

            _authReturnStarted = true;
            _authLoopTmr = Window.SetInterval(delegate()
            {
                if (!Window.Self.HasField("FB"))
                    return;

                FbSdk.getLoginStatus(delegate(FbResponse rsp)
                {
                    if (rsp != null && rsp.HasField("authResponse"))
                    {
                        Window.ClearInterval(_authLoopTmr);
                        _hasAuthChange = true;
                    }
                }
                );
            }, 13);
        }


        static bool _facebookIncluded;
        public static void IncludeFacebookApi()
        {
            // The flag prevents repeated inclusion. The fb-root container is created only if
            // missing. fbAsyncInit is installed only when the page has not defined one, so the SDK
            // calls FbAsyncInit after loading. The injected loader returns early if an element
            // with the facebook-jssdk id already exists.
            if (!_facebookIncluded)
            {
                Classes.Inform.Event(Script.Literal("arguments"), "Including FB");
                _facebookIncluded = true;

                if (jQuery.Select("div#fb-root").Length == 0)
                {
                    Classes.Inform.Event(Script.Literal("arguments"), "Inserting FB core");

                    jQuery
                        .FromElement(Document.Body)
                        .Prepend("<div id='fb-root'/>");

                    if (!Window.Self.HasMethod("fbAsyncInit"))
                        Window.Self.SetField("fbAsyncInit", (Action)FbAsyncInit);

                    Script.Literal(@"
(function(d, s, id) {
    var js, fjs = d.getElementsByTagName(s)[0];
    if (d.getElementById(id)) return;
    js = d.createElement(s); js.id = id;
    js.src = '//connect.facebook.net/en_US/all.js#xfbml=1&appId=YOUR_FACEBOOK_APP_ID';
    fjs.parentNode.insertBefore(js, fjs);
}(document, 'script', 'facebook-jssdk'));"
                    );

                }
            }
        }
        static int _fbBailoutTmr;

        /// <summary>
        /// After the SDK loads, auth changes mark readiness. The 30000 ms timeout sets readiness
        /// anyway, so waiting callers are not held forever when no event arrives.
        /// </summary>
        static void FbAsyncInit()
        {
            FbSdk.Event.subscribe("auth.authResponseChange", FbAuthResponseChange);

            _fbBailoutTmr = Window.SetTimeout(delegate
            {
                _hasAuthChange = true;
            }, 30000);
        }

        static void FbAuthResponseChange(FbResponse rsp)
        {
            // A real auth change cancels the bailout timer.
            Window.ClearTimeout(_fbBailoutTmr);
            _hasAuthChange = true;
        }

        public static void Login(Action<FbResponse> fn, string scope)
        {
            if (!TryLoaded(delegate
            {
                Login(fn, scope);
            }))
                return;


            // The callback stores the status and a shallow copy of authResponse. It then reloads
            // the permissions before calling fn, so Scope is current when fn runs.
            Action<FbResponse> rslt = delegate(FbResponse rsp)
            {
                AuthStatus = rsp.status;
                AuthResponse = (FbAuthResponse)jQuery.Extend(new Dictionary(), rsp.authResponse);
                Classes.Inform.Debug("Login authResponse {0}", Classes.Rx.PrettyJson(AuthResponse));
                GetScope(delegate
                {
                    fn(rsp);
                });
            };

            FbSdk.login(rslt,
                new Dictionary("scope", scope)
            );
        }

        public static void GetScope(Action fn)
        {
            // Scope is cleared first so a stale value is never read. It stays null when the
            // response has no data, and otherwise takes the first permissions entry.
            Scope = null;

            FbSdk.api("/me/permissions", delegate(FbDataResult d1)
            {
                if (d1 != null && d1.data != null)
                    Scope = (FbScope)d1.data[0];

                Classes.Inform.Debug("Login scope {0}", Classes.Rx.PrettyJson(Scope));
                if (fn != null) fn();
            }
            );
        }


        [AlternateSignature]
        public extern static void ForLogin(Action<FbAuthResponse> fnLoggedIn);

        /// <summary>
        /// After readiness it waits 1000 ms. It then calls fnLoggedIn with the current auth
        /// response, or fnNotLoggedIn when there is none. Either callback may be null.
        /// </summary>
        public static void ForLogin(Action<FbAuthResponse> fnLoggedIn, Action fnNotLoggedIn)
        {
            if (!TryLoaded(delegate
            {
                ForLogin(fnLoggedIn, fnNotLoggedIn);
            }))
                return;

            // wait till after return execute fn
            Window.SetTimeout(delegate
            {
                FbAuthResponse rsp = FbSdk.getAuthResponse();
                if (rsp == null)
                {
                    if (fnNotLoggedIn != null)
                        fnNotLoggedIn();
                }
                else
                {
                    if (fnLoggedIn != null)
                        fnLoggedIn(rsp);
                }

            }, 1000);
        }

        public static void GetLoginStatus(Action<FbResponse> fn)
        {
            if (!TryLoaded(delegate
            {
                GetLoginStatus(fn);
            }))
                return;

            FbSdk.getLoginStatus(fn);
        }

    } // class


    /// <summary>
    /// The typed shape of Graph JSON. Instances come only from casting response data.
    /// </summary>
    public abstract class FbDataResult
    {
        public string custom, description, email;

        public List<object> data;

        public FbDataResult owner;
        public string icon;
        public string privacy, link;

        public FbErrorResult error;
        public string first_name, last_name;
        public string gender, locale;

        public string home_phone, mobile_phone;
        public string id;

        public string name;

        public string street, updated_time, username;

        public FbDataResult venue;
        public int version;
    }


    /// <summary>
    /// The method bodies are empty. The instance comes from casting the FB global, so calls run the
    /// SDK's own functions of these names.
    /// </summary>
    public abstract class FbSdk
    {
        [AlternateSignature]
        public extern void login(Action<FbResponse> fn);
        public void login(Action<FbResponse> fn, Dictionary scope)
        {
        }

        public void getLoginStatus(Action<FbResponse> fn)
        {
        }

        public FbAuthResponse getAuthResponse()
        {
            return null;
        }

        public string getUserID()
        {
            return null;
        }

        public void api(string request, Action<FbDataResult> fn)
        {

        }

        /// <summary>
        /// Keeps the capitalized member name Event, matching the SDK object.
        /// </summary>
        [PreserveCase, PreserveName]
        public FbEvent Event;
    }

    public abstract class FbResponse
    {
        public FbAuthResponse authResponse;
        public string status;
    }

    public abstract class FbAuthResponse
    {
        public string accessToken, expiresIn, signedRequest, userID;
    }

    public abstract class FbErrorResult
    {
        public int code;
        public string type, message;
    }

    public abstract class FbScope
    {
        public bool create_note, installed, photo_upload,
            publish_actions, publish_stream, share_item,
            status_update, user_groups, video_upload;
    }

    public abstract class FbEvent
    {
        public void subscribe(string name, Action<FbResponse> fn)
        {
        }
    }
} // ns

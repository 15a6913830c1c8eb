/*
 * Reads, writes, appends, deletes and lists text files on the app server through its PHP
 * endpoints, and layers JSON blobs and line-per-item JSON lists on top. Each call fills the given
 * Await with a result or an exception when the jQuery request finishes. Two shared maps tie the
 * calls together: Xfr marks a key as having a load or save in flight, so a second load or save on
 * that key waits in 13 ms retries, and ModTime keeps the last server change time of each file,
 * which a save sends back so the server can refuse to overwrite a newer file. SvCnt counts
 * requests that have been sent and not yet answered.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Serialization;
using System.Html;
using Awaiter;
using jQueryApi;
using Sytenex;
using ThemeChain;

/////////////////////
// FBO = File Blob Object


/////////////////////
// PkgResult = package result

namespace Sytenex.Classes {
    /// <summary>
    /// IgnoreNamespace makes Script# emit these types under their bare names; the
    /// AlternateSignature members below add call shapes that all compile to the one implementation
    /// of the same name.
    /// </summary>
    [IgnoreNamespace]
    public class FileBlobBase {

        #region Fields and Properties

        private const string EncodeLzw64 = "VXLZ64";
        private const string FileExt = ".txt";

        /// <summary>
        /// Computed once when the type initializes, by passing a quoted script literal of the
        /// method delegate to Helpers.MethodName.
        /// </summary>
        public static readonly string RetrieveBlobStringAwName = Helpers.MethodName(Script.Literal("'{0}'", new Action<Await, string, string, Dictionary>(RetrieveBlobStringAw)));
        public static readonly string OutPkgStringAwName = Helpers.MethodName(Script.Literal("'{0}'", new Action<Await, StoreParams>(OutPkgStringAw)));
        /// <summary>
        /// Sent as the password parameter on every request; it must be set before any call here or
        /// the server sees an empty value.
        /// </summary>
        public static string Password;
        /// <summary>
        /// Raised just before each request is sent and lowered once in its success or error path,
        /// so it stays above zero while any request is unanswered.
        /// </summary>
        public static int SvCnt = 0;

        /// <summary>
        /// Keyed by FullKey; holds the lastChanged value from the latest successful load or save,
        /// and a save sends it as priorTime.
        /// </summary>
        private static readonly Dictionary<string, int> ModTime = new Dictionary<string, int>();
        /// <summary>
        /// True while a load or save on that key is in flight; a missing key reads as false, so the
        /// first call on a key goes straight through.
        /// </summary>
        private static readonly Dictionary<string, bool> Xfr = new Dictionary<string, bool>();
        
        /// <summary>
        /// Each endpoint is joined onto ThemeBase.AppUri on every read, so a change to AppUri
        /// applies to the next request.
        /// </summary>
        private static string GetUrl { get { return Uri.Join(ThemeBase.AppUri, "/file.get.php"); } }
        private static string PutUrl { get { return Uri.Join(ThemeBase.AppUri, "/file.put.php"); } }
        private static string DelUrl { get { return Uri.Join(ThemeBase.AppUri, "/file.del.php"); } }
        private static string ApnUrl { get { return Uri.Join(ThemeBase.AppUri, "/file.app.php"); } }
        private static string DirUrl { get { return Uri.Join(ThemeBase.AppUri, "/file.dir.php"); } }
        private static string XstUrl { get { return Uri.Join(ThemeBase.AppUri, "/file.exists.php"); } }

        #endregion

        #region Ajax Jsonp Calls
        /// <summary>
        /// Wraps the whole dictionary as one JSON string under "Data", e.g. {a:1} becomes
        /// {"Data":"{\"a\":1}"}.
        /// </summary>
        public static Dictionary PhpData(Dictionary data) {
            return new Dictionary {
                {"Data", Json.Stringify(data)}
            };
        }
        #endregion

        #region High-level Calls to Manage Individual Blobs

        /// <summary>
        /// Reaches the Action overload below with a plain transfer object instead of a function;
        /// the script type check there tells them apart.
        /// </summary>
        [AlternateSignature]
        public static extern void GetBlobAw(Await awp, BlobTransfer bt);

        [AlternateSignature]
        public static extern void PutBlobAw(Await awp, object blob, BlobTransfer bt);

        /// <summary>
        /// Without opts, the four-argument implementation receives undefined and builds a fresh
        /// parameter dictionary.
        /// </summary>
        [AlternateSignature]
        public static extern void RetrieveBlobStringAw(Await awp, string partitionKey, string rowKey);

        /// <summary>
        /// A dictionary arrives in the partitionKey slot of the four-argument overload, which
        /// detects it by its script type.
        /// </summary>
        [AlternateSignature]
        public static extern void StoreBlobStringAw(Await awp, Dictionary prms);

        [AlternateSignature]
        public static extern void StoreBlobStringAw(Await awp, StoreParams prms);

        /// <summary>
        /// A dictionary here is read as StoreParams, and its missing fields get defaults at the top
        /// of the implementation.
        /// </summary>
        [AlternateSignature]
        public static extern void OutPkgStringAw(Await awp, Dictionary prms);

        /// <summary>
        /// Without removeRoot, the implementation sends rmDir as "false".
        /// </summary>
        [AlternateSignature]
        public static extern void EmptyFolderAw(Await awp, string path);

        [AlternateSignature]
        public static extern void GetDirAw(Await awp, string partitionKey);

        // Generic
        public static void RetrieveBlobAw(Await awp, string partitionKey, string rowKey) {
            // Loads the raw text first and only then parses it as JSON; a load error is rethrown
            // to the caller's Await, and unparsable or empty text yields "" rather than an
            // exception.
            new Await()
                .AddDl(aw => RetrieveBlobStringAw(aw, partitionKey, rowKey))
                .HandleDl("Ajax Load Error", Await.RethrowAw)
                .AddDx((aw) => { awp.Result = Unpackage((string)aw.Result); })
                .Commit(awp);
        }

        // Generic
        public static void StoreBlobAw(Await awp, string partitionKey, string rowKey, object blob) {
            // Serializes the blob to JSON and saves it through the dictionary form of
            // StoreBlobStringAw, which always targets the put endpoint, so the file is replaced
            // rather than appended to.
            new Await()
                .AddDl(aw => StoreBlobStringAw(aw, new Dictionary {
                    {"partitionKey", partitionKey}, {"rowKey", rowKey}, {"rxKey", "result"},
                    {"content", Repackage(blob)}
                }))
                .HandleDl("Ajax Save Error", Await.RethrowAw)
                .AddDx(aw => { awp.Result = aw.Result; })
                .Commit(awp);
        }

        public static void GetBlobAw(Await awp, Action<BlobTransfer> fn) {
            // A function is run on a new empty object to fill in the keys; anything else is taken
            // to be a transfer object already.
            BlobTransfer bt = (Type.GetScriptType(fn) == "function") ? NewTransfer(fn) : (BlobTransfer)(object)fn;
            RetrieveBlobAw(awp, bt.partitionKey, bt.rowKey);
        }

        public static void PutBlobAw(Await awp, object blob, Action<BlobTransfer> fn) {
            BlobTransfer bt = (Type.GetScriptType(fn) == "function") ? NewTransfer(fn) : (BlobTransfer)(object)fn;
            StoreBlobAw(awp, bt.partitionKey, bt.rowKey, blob);
        }

        #endregion

        #region Low-level Calls with String as Blob

        public static void RetrieveBlobStringAw(Await awp, string partitionKey, string rowKey, Dictionary opts) {
            // A plain string stands in for the call arguments in the error report built by
            // Exceptions.AjaxError.
            object fnArgs = "FileBlobBase.RetrieveBlobStringAw";
        
            Debug.Assert(rowKey != null, "rowKey != null");
            // Joins the two keys with a slash, e.g. "docs" and "notes" give "docs/notes"; this key
            // indexes both Xfr and ModTime.
            string fullKey = FullKey(partitionKey,rowKey);

            // Another load or save on the same file is in flight, so this call retries every 13 ms
            // with the same arguments until that request clears the flag.
            if (Xfr[fullKey]) {
                Window.SetTimeout(delegate { RetrieveBlobStringAw(awp, partitionKey, rowKey, opts); }, 13);
                return;
            }

            // A caller's opts dictionary is used as the request data itself, so the fields below
            // are written into it.
            Dictionary parms = opts ?? new Dictionary();
            parms["password"] = Password;
            parms["path"] = partitionKey;
            // Adds ".txt" only when the row key has no dot, e.g. "notes" becomes "notes.txt" while
            // "pic.png" is sent unchanged.
            parms["file"] = rowKey + (((rowKey ?? "").IndexOf(".") == -1) ? FileExt : "");
            // A developer password kept in local storage is sent only when one is present.
            string devpass = (string)Storage.GetLocal("DevPassword");
            if (!String.IsNullOrEmpty(devpass)) parms["devPassword"] = devpass;

            // Declared before being assigned so that the success handler can reach options.Error
            // and send a failed reply down the error path.
            jQueryAjaxOptions options = null;
            options = new jQueryAjaxOptions {
                Url = GetUrl,
                Data = parms,
                DataType = "jsonp",
                Type = "GET",
                Success = delegate(object fbo, string textStatus, jQueryXmlHttpRequest request1)
                {
                    // Cleared before the reply is checked so that calls waiting on this key can go
                    // ahead whether or not this load succeeds.
                    Xfr[fullKey] = false;
                    awp["Data"] = fbo;
                    string msg = "";
                    try {
                        PkgResult result = (PkgResult)fbo;
                        msg = result.msg;
                        // Strict comparisons: only a result of exactly true counts as success, and
                        // only an inactive flag of exactly true raises the InactiveCredentials
                        // event.
                        if ((bool)Script.Literal("{0} !== true", result.result)) {
                            if ((bool)Script.Literal("{0} === true", result.inactive)) jQuery.Document.Trigger("InactiveCredentials");
                            throw new Exception("Ajax Load Error");
                        }
                        // Decode turns stored text back into plain text; the change time is kept
                        // only when the server reports that the file exists.
                        awp.Result = FileBlobBase.Decode(result.content);
                        if (result.exists) FileBlobBase.ModTime[fullKey] = result.lastChanged;
                    }
                    catch (Exception ex) {
                        // Routes the failure through the error handler, which lowers SvCnt, so the
                        // decrement below runs only on success and each request is counted down
                        // once.
                        options.Error(request1, msg, ex);
                        return;
                    }
                    SvCnt--;
                    awp.Done();
                },
                Error = delegate(jQueryXmlHttpRequest request, string textStatus, Exception error) {
                    SvCnt--;
                    Xfr[fullKey] = false;
                    Exception exx = Exceptions.AjaxError("Ajax Load Error", fullKey, request, textStatus, fnArgs);
                    // DebugOnly - while cache clearing, ignore Fb errors
                    if (ErrorReloading(exx)) return;
                    awp.ThrowEx(exx);
                    return;
                }
            };

            // The in-flight flag and the counter are both raised before the request goes out, so a
            // call arriving meanwhile on the same key waits.
            Xfr[fullKey] = true;
            SvCnt++;
            jQuery.Ajax(options);
        }

        /// <summary>
        /// Sends the content to the append endpoint with append set, which OutPkgStringAw passes on
        /// as forceSave, so the server's newer-file check does not block the write.
        /// </summary>
        public static void AppendBlobStringAw(Await awp, string partitionKey, string rowKey, string rxKey, string content) {
            OutPkgStringAw( awp, new Dictionary {
                {"partitionKey", partitionKey}, {"rowKey", rowKey}, {"rxKey", rxKey}, {"content", content},
                {"url", ApnUrl}, {"append", true}
            });
        }

        public static void StoreBlobStringAw(Await awp, string partitionKey, string rowKey, string content) {
            StoreParams pm;
            // The dictionary and StoreParams call shapes land here with the whole parameter object
            // in partitionKey, and its script type is "object" rather than "string".
            if (Type.GetScriptType(partitionKey) == "object") pm = (StoreParams)(object)partitionKey;        // allow full pm object to be passed as a single param
            else {
                pm = new StoreParams();
                pm.partitionKey = partitionKey;
                pm.rowKey = rowKey;
                pm.content = content;
            }
            // Set after either branch, so even a passed parameter object with its own url is saved
            // through the put endpoint.
            pm.url = PutUrl;
            OutPkgStringAw(awp, pm);
        }

        public static void OutPkgStringAw(Await awp, StoreParams pm) {
            object fnArgs = "FileBlobBase.OutPkgStringAw";

            // Each missing field gets a default: path ".", empty row key, rxKey "result", empty
            // content, the put endpoint, and append and backup false.
            pm.partitionKey = pm.partitionKey ?? ".";
            pm.rowKey = pm.rowKey ?? "";
            pm.rxKey = pm.rxKey ?? "result";
            pm.content = pm.content ?? "";
            pm.url = pm.url ?? PutUrl;
            pm.append = Script.Value(pm.append, false);
            pm.backup = Script.Value(pm.backup, false);
        
            Debug.Assert(pm.rowKey != null, "rowKey != null");
            string fullKey = FullKey(pm.partitionKey,pm.rowKey);

            // Same waiting rule as loads: a transfer already in flight on this key makes this save
            // retry every 13 ms.
            if (Xfr[fullKey]) {
                Window.SetTimeout(delegate { FileBlobBase.OutPkgStringAw(awp, pm); }, 13);
                return;
            }

            Dictionary parms = new Dictionary();
            parms["password"] = Password;
            parms["createFile"] = "true";
            parms["createPath"] = "true";
            parms["path"] = pm.partitionKey;
            parms["file"] = pm.rowKey + (((pm.rowKey ?? "").IndexOf(".") == -1) ? FileExt : "");
            // The last known change time of the file, or 0 when none is recorded (first save, or
            // after ForceStoreBlob), lets the server see whether the file changed since it was
            // read.
            parms["priorTime"] = Script.Value(ModTime[FullKey(pm.partitionKey, pm.rowKey)], 0);
            parms["forceSave"] = pm.append;
            parms["createBackup"] = pm.backup;
            // A backup name is the row key, a dash, the current time in milliseconds and ".txt";
            // it is only used when createBackup is true.
            parms["backupName"] = pm.rowKey + "-" + new Date().GetTime() + FileExt;
            // Precomputed base64 content wins; otherwise the content goes through Encode, which
            // returns it unchanged, and is then base64 encoded.
            parms["content64"] = pm.content64 ?? Encoder.Encode64(Encode(pm.content));
            string devpass = (string)Storage.GetLocal("DevPassword");
            if (!String.IsNullOrEmpty(devpass)) parms["devPassword"] = devpass;

            jQueryAjaxOptions options = new jQueryAjaxOptions {
                Url = pm.url,
                Data = parms,
                Type = "POST",
                Success = delegate(object fbo, string textStatus, jQueryXmlHttpRequest request1) {
                    // Lowered first, unlike the load path, because every outcome below ends the
                    // request without going through the error handler.
                    SvCnt--;
                    string msg2 = null;
                    try {
                        jQuery.Document.Trigger("SaveSpinnerOff");
                        if (!(bool)Type.GetField(fbo, "result")) {
                            // A rejected save marked fileNewer means the server copy changed since
                            // it was read; that case reaches the caller under its own message, not
                            // as a generic save error.
                            if ((bool)Type.GetField(fbo, "fileNewer")) {
                                Inform.Warn("Trying to write to a newer file {0}",FullKey(pm.partitionKey, pm.rowKey));
                                throw new Exception("File is newer");
                            }
                            msg2 = Script.IsNullOrUndefined(fbo) ? "" : (string)Type.GetField(fbo, "msg");
                            throw new Exception("Ajax Save Error");
                        }
                        // The new change time is stored so the next save of this file sends it as
                        // priorTime.
                        ModTime[FullKey(pm.partitionKey, pm.rowKey)] = (int)Type.GetField(fbo, "lastChanged");
                    }
                    catch (Exception ex) {
                        // The switch keeps "File is newer" as it is and turns every other failure,
                        // including a missing result field, into "Ajax Save Error" after logging
                        // the server message or the exception text.
                        switch (ex.Message) {
                        case "File is newer":
                            Xfr[fullKey] = false;
                            awp.ThrowEx(ex);
                            return;
                        default:
                            Inform.Warn("Not able to send pkg {0}, error={1}", FullKey(pm.partitionKey, pm.rowKey), Script.Value(msg2, ex.ToString()));
                            Xfr[fullKey] = false;
                            awp.ThrowEx(new Exception("Ajax Save Error"));
                            return;
                        }
                    } // catch
                    Xfr[fullKey] = false;
                    // Marks success under the caller's chosen key, "result" by default, before
                    // finishing.
                    awp[pm.rxKey] = true;
                    awp.Done();
                }, // success
                Error = delegate(jQueryXmlHttpRequest request, string textStatus, Exception error) {
                    SvCnt--;
                    Xfr[fullKey] = false;
                    jQuery.Document.Trigger("SaveSpinnerOff");
                    Exception exx = Exceptions.AjaxError("Ajax Load Error", fullKey, request, textStatus, fnArgs);
                    // DebugOnly - while cache clearing, ignore Fb errors
                    if (ErrorReloading(exx)) return;
                    awp.ThrowEx(exx);
                    return;
                }
            }; // options

            SvCnt++;
            Xfr[fullKey] = true;
            jQuery.Ajax(options);
            // The spinner-on event fires after the request is started; both handlers fire the
            // spinner-off event.
            jQuery.Document.Trigger("SaveSpinnerOn");
        }

        public static void DeleteItemAw(Await awp, string partitionKey, string rowKey) {
            object fnArgs = "FileBlobBase.DeleteItemAw";
            // Built before rowKey is defaulted, so a null row key is kept as it is in the key used
            // for error messages.
            string fullKey = FullKey(partitionKey, rowKey);
            rowKey = rowKey ?? "";
        
            Dictionary parms = new Dictionary();
            parms["password"] = Password;
            parms["path"] = partitionKey;
            parms["file"] = rowKey + (((rowKey ?? "").IndexOf(".") == -1) ? FileExt : "");
            string devpass = (string)Storage.GetLocal("DevPassword");
            if (!String.IsNullOrEmpty(devpass)) parms["devPassword"] = devpass;

            jQueryAjaxOptions options = new jQueryAjaxOptions {
                Url = DelUrl,
                Data = parms,
                DataType = "jsonp",
                Type = "GET",
                Success = delegate(object fbo, string textStatus, jQueryXmlHttpRequest request1) {
                    SvCnt--;
                    try {
                        // A missing reply or a false result both become a load error naming the
                        // full key.
                        if ((Script.IsNullOrUndefined(fbo) || !(bool)Type.GetField(fbo, "result"))) {
                            throw new Exception("Ajax Load Error:" + fullKey);
                        }
                    }
                    catch (Exception ex) {
                        Inform.Trace("Unable to delete pkg {0}/{1}, exception={2}", partitionKey, rowKey, ex);
                        awp.ThrowEx(new Exception("Ajax Load Error:" + fullKey));
                        return;
                    } // catch
                    awp.Done();
                },
                Error = delegate(jQueryXmlHttpRequest request, string textStatus, Exception error) {
                    SvCnt--;
                    Exception exx = Exceptions.AjaxError("Ajax Load Error", fullKey, request, textStatus, fnArgs);
                    // DebugOnly - while cache clearing, ignore Fb errors
                    if (ErrorReloading(exx)) return;
                    awp.ThrowEx(exx);
                    return;
                }
            }; // options

            SvCnt++;
            jQuery.Ajax(options);

        }

        /// <summary>
        /// Sends an empty file name to the delete endpoint so the whole path is targeted; rmDir
        /// tells the server whether to remove the folder itself as well as its contents.
        /// </summary>
        public static void EmptyFolderAw(Await awp, string path, bool removeRoot) {
            object fnArgs = "FileBlobBase.EmptyFolderAw";
            string fullKey = path;

            Dictionary parms = new Dictionary();
            parms["password"] = Password;
            parms["path"] = path;
            parms["file"] = "";
            parms["rmDir"] = removeRoot ? "true" : "false";
            string devpass = (string)Storage.GetLocal("DevPassword");
            if (!String.IsNullOrEmpty(devpass)) parms["devPassword"] = devpass;

            jQueryAjaxOptions options = new jQueryAjaxOptions {
                Url = DelUrl,
                Data = parms,
                DataType = "jsonp",
                Type = "GET",
                Success = delegate(object fbo, string textStatus, jQueryXmlHttpRequest request1) {
                    SvCnt--;
                    try {
                        if ((Script.IsNullOrUndefined(fbo) || !(bool)Type.GetField(fbo, "result"))) {
                            throw new Exception("Ajax Load Error:" + fullKey);
                        }
                    }
                    catch (Exception ex) {
                        Inform.Trace("Unable to empty folder {0}, exception={1}", path, ex);
                        awp.ThrowEx(new Exception("Ajax Load Error:" + fullKey));
                        return;
                    } // catch
                    awp.Done();
                },
                Error = delegate(jQueryXmlHttpRequest request, string textStatus, Exception error) {
                    SvCnt--;
                    Exception exx = Exceptions.AjaxError("Ajax Load Error", fullKey, request, textStatus, fnArgs);
                    // DebugOnly - while cache clearing, ignore Fb errors
                    if (ErrorReloading(exx)) return;
                    awp.ThrowEx(exx);
                    return;
                }
            }; // options

            SvCnt++;
            jQuery.Ajax(options);

        }

        /// <summary>
        /// Asks the exists endpoint about one file and puts the server's result flag into the
        /// Await's Result; unlike the other calls this uses plain JSON with browser caching allowed
        /// and sends no path field.
        /// </summary>
        public static void ExistsAw(Await awp, string path) {
            object fnArgs = "FileBlobBase.ExistsAw";
            Dictionary parms = new Dictionary();
            parms["password"] = Password;
            parms["file"] = path;
            string devpass = (string)Storage.GetLocal("DevPassword");
            if (!String.IsNullOrEmpty(devpass)) parms["devPassword"] = devpass;

            jQueryAjaxOptions options = null;
            options = new jQueryAjaxOptions {
                Url = XstUrl,
                Data = parms,
                DataType = "json",
                Type = "GET",
                Cache = true,
                Success = delegate(object data, string textStatus, jQueryXmlHttpRequest request1) {
                    awp["Data"] = data;
                    try {
                        PkgResult result = (PkgResult)data;
                        awp.Result = result.result;
                    }
                    catch (Exception ex) {
                        // A reply that cannot be read as a result goes through the error handler,
                        // which lowers SvCnt, so the counter drops only once.
                        options.Error(request1, textStatus, ex);
                        return;
                    }
                    SvCnt--;
                    awp.Done();
                },
                Error = delegate(jQueryXmlHttpRequest request, string textStatus, Exception error) {
                    SvCnt--;
                    var exx = Exceptions.AjaxError("Ajax Load Error", path, request, textStatus, fnArgs);
                    if (ErrorReloading(exx)) return;
                    awp.ThrowEx(exx);
                    return;
                }
            };
            SvCnt++;
            jQuery.Ajax(options);
        }

        public static void GetDirAw(Await awp, string partitionKey, bool imageSizes) {
            // prep error message
            object fnArgs = "FileBlobBase.GetDirAw";
            string fullKey = partitionKey;
            bool spun = false;
            // Shows the spinner only if the listing takes longer than 1.3 s; both handlers cancel
            // the timer and hide the spinner only if it was shown.
            var spinnerTimer = Window.SetTimeout(()=>{spun = true; Await.Trigger("Spinner", true);},1300);
            Dictionary parms = new Dictionary();
            parms["password"] = Password;
            parms["path"] = partitionKey;
            // Sends a boolean, true only when image sizes are requested.
            parms["imagesizes"] = (imageSizes ? 1 : 0) == 1;
            jQueryAjaxOptions options = new jQueryAjaxOptions {
                Url = DirUrl,
                Data = parms,
                DataType = "json",
                Type = "GET",
                Success = delegate(object data, string textStatus, jQueryXmlHttpRequest request1) {
                    SvCnt--;
                    Window.ClearTimeout(spinnerTimer);
                    if (spun) Await.Trigger("Spinner", false);
                    try {
                        // The whole reply becomes the Result and its result flag is copied to
                        // "success", so a listing the server refused still finishes without an
                        // exception.
                        awp.Result = data;
                        var result = (PkgResult)data;
                        awp["success"] = result.result;
                    }
                    catch (Exception ex) {
                        Inform.Trace("Unable to get file list {0}, exception={1}", partitionKey, ex);
                        awp.ThrowEx(new Exception("Ajax Load Error:" + fullKey));
                        return;
                    } // catch
                    awp.Done();
                },
                Error = delegate(jQueryXmlHttpRequest request, string textStatus, Exception error) {
                    SvCnt--;
                    Window.ClearTimeout(spinnerTimer);
                    if (spun) Await.Trigger("Spinner", false);
                    var exx = Exceptions.AjaxError("Ajax Load Error", fullKey, request, textStatus, fnArgs);
                    // DebugOnly - while cache clearing, ignore Fb errors
                    if (ErrorReloading(exx)) return;
                    awp.ThrowEx(exx);
                    return;
                }
            }; // options
            SvCnt++;
            // execute with all the necessary params
            jQuery.Ajax(options);
        }


        /// <summary>
        /// Returns true, after saving the message under DevIOError, only while ThemeBase.Reloading
        /// is set; callers then return without finishing their Await.
        /// </summary>
        private static bool ErrorReloading(Exception ex){
            if(ThemeBase.Reloading) {
                Storage.SetLocal("DevIOError", ex.Message);                                
                return true;
            }
            else return false;
        }

        /// <summary>
        /// Zeroing the stored time makes the next save send priorTime 0 for this file.
        /// </summary>
        public static void ForceStoreBlob(string partitionKey, string rowKey) {
            ModTime[FullKey(partitionKey, rowKey)] = 0;
        }

        private static string FullKey(string partitionKey, string rowKey) {
            return partitionKey + "/" + rowKey;
        }

        /// <summary>
        /// A blob that cannot be serialized is logged and saved as an empty string instead of
        /// failing the save.
        /// </summary>
        private static string Repackage(Object blob) {
            try {
                return Json.Stringify(blob);
            }
            catch (Exception ex) {
                Inform.Error("Error stringifying blob: {0}", ex);
            }
            return "";
        }

        /// <summary>
        /// Empty or null text and text that fails to parse both yield an empty string, so callers
        /// cannot tell a missing file from an invalid one.
        /// </summary>
        private static Object Unpackage(string s) {
            try {
                if (!String.IsNullOrEmpty(s)) return Json.Parse(s);
            }
            catch (Exception ex) {
                Inform.Error("Error parsing blob: {0}", ex);
            }
            return "";
        }

        #endregion

        #region Text Encoding and File Formatting

        public static string Encode(string s) {
            return s;
        }

        /// <summary>
        /// Text starting with the six-character EncodeLzw64 marker is base64 decoded after the
        /// marker and then LZW decoded; any other text comes back unchanged, and null or empty
        /// comes back as "".
        /// </summary>
        private static string Decode(string s) {
            string head = Script.IsNullOrUndefined(s) ? "" : s.Substr(0, 6);
            switch (head) {
            case EncodeLzw64:
                return Encoder.LzwDecode(Encoder.Decode64(s.Substr(6)));
            }
            return String.IsNullOrEmpty(s) ? "" : s;
        }

        /// <summary>
        /// Drops a leading byte-order mark (code 65279) and every trailing carriage return,
        /// newline, tab, comma, semicolon or space, e.g. "{\"a\":1},\r\n" becomes "{\"a\":1}", so
        /// the text can be wrapped in brackets and parsed.
        /// </summary>
        public static string CleanListData(string txt) {
            int bpos = 0;
            int epos = txt.Length;
            if (txt.CharCodeAt(0) == 65279) bpos++;
            while (epos > 0 && "\r\n\t,; ".IndexOf(txt.CharAt(epos - 1)) != -1) epos--;
            return txt.Substring(bpos, epos);
        }

        #endregion

        #region List Functions

        /// <summary>
        /// Stores a list as its JSON array without the outer brackets, one object per line, each
        /// followed by a separator, which
        /// is the form CleanListData and LoadListAw read back and AddListItemAw appends to.
        /// </summary>
        public static string SimpleList(Object list) {
            // For example [{"a":1},{"b":2}] gives {"a":1},\r\n{"b":2},\r\n after the outer
            // brackets are stripped and objects are split onto lines.
            string s = Json.Stringify(list);
            s = s.ReplaceRegex(DomElement.RegMe(@"/^\[(.*)\]$/"), "$1");
            s = s.Replace("},{", "},\r\n{");
            return s + ",\r\n";
        }

        public static void AddListItemAw(Await awp, string partitionKey, string rowKey, Object item) {
            // Appends one JSON item and a separator to the file; CleanListData drops the last
            // separator when LoadListAw reads the list back.
            AppendBlobStringAw(awp, partitionKey, rowKey, "result", Json.Stringify(item) + ",\r\n");
        }

        /// <summary>
        /// Loads the raw text, trims it with CleanListData and parses it inside brackets, so
        /// {"a":1},\r\n{"b":2},\r\n becomes a two-item array; a null load result gives null.
        /// </summary>
        public static void LoadListAw(Await awp, string partitionKey, string rowKey) {
            new Await()
                .AddAw(new Action<Await, string, string>(RetrieveBlobStringAw), partitionKey, rowKey)
                .HandleDl("Ajax Load Error", Await.RethrowAw)
                .AddDx((aw) => {
                    string listText = CleanListData((string)aw.Result);
                    awp.Result = aw.Result != null ? Json.Parse("[" + listText + "]") : null;
                })
                .Commit(awp);
        }

        /// <summary>
        /// Runs load, change and save in order: fn is handed the loaded array and must change it in
        /// place, since its return is ignored, and the whole list is then written back in
        /// SimpleList form through the put endpoint.
        /// </summary>
        public static void UpdateListAw(Await awp, string partitionKey, string rowKey, Action<Object> fn) {
            new Await()
                .AddAw(new Action<Await, string, string>(LoadListAw), partitionKey, rowKey)
                .AddDx(aw => fn(aw.Result))
                .AddDl(aw => StoreBlobStringAw(aw, new Dictionary {
                    {"partitionKey", partitionKey}, {"rowKey", rowKey}, 
                    {"content",(SimpleList(aw.Result))}
                }))
                .Commit(awp);
        }

        #endregion

        #region Non-interface Async Calls

        /// <summary>
        /// Builds an empty script object and lets the callback fill in its keys before returning
        /// it.
        /// </summary>
        public static BlobTransfer NewTransfer(Action<BlobTransfer> fn) {
            BlobTransfer sn = (BlobTransfer)Script.Literal("{}");
            fn(sn);
            return sn;
        }


        #endregion
    }

    #region New Classes
    /// <summary>
    /// Transfer description filled in by a NewTransfer callback; only partitionKey and rowKey are
    /// read by the blob calls here.
    /// </summary>
    [IgnoreNamespace]
    public abstract class BlobTransfer {
        public bool append;
        public bool backup;
        public object content;
        public object content64;
        public string partitionKey;
        public string rowKey;
        public string rxKey;
        public string url;
    }

    [IgnoreNamespace]
    public sealed class PkgResult {
        public string activateId;
        public string content;
        public bool devServer;
        public string email;
        public bool exists;
        public bool inactive;
        public int lastChanged;
        public Dictionary<string, string> log;
        public string msg;
        public bool result;
        public string userid;
    }

    [IgnoreNamespace]
    public sealed class StoreParams {
        public bool append;
        public bool backup;
        public string content;
        public string content64;
        public string partitionKey;
        public string rowKey;
        public string rxKey;
        public string url;
    }

    [IgnoreNamespace]
    public sealed class DirMap {
        public int dircnt;
        public string dirpath;
        public List<string> dirs;
        public int filecnt;
        public List<string> files;
        public List<string> imgsizes;
        public bool result;
        public List<int> sizes;
    }

    #endregion

}

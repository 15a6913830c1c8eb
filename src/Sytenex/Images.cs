/*
 * Image helpers built as Awaiter steps. GetDataUrlAw turns an image URL into a base64 data URL
 * through an app server endpoint. DropImgDataizeAw produces a data URL from a dropped local file
 * or a dropped URL. UploadDataImgAw stores a data URL's base64 payload as a blob whose keys come
 * from a target URL.
 */
using jQueryApi;
using Sytenex.Classes;
using System;
using System.Collections.Generic;
using System.Html;
using System.Runtime.CompilerServices;

namespace Sytenex
{
    public static class ImageMagic
    {
        [AlternateSignature]
        public extern static void GetDataUrlAw(Awaiter.Await awp, string src);

        /// Type can be image/jpeg or image/png
        /// outputs url as "data:image..."  base64
        public static void GetDataUrlAw(Awaiter.Await awp, string src, string type)
        {
            // JPEG is the default type. Input that is already a data URL is returned without any
            // request.
            type = type ?? "image/jpeg";
            string inSrc = src;

            if (src.StartsWith("data:"))
            {
                awp.Result = src;
                awp.Done();
                return;
            }

            // Relative paths are joined to the current host so that the server can fetch an
            // absolute URL.
            if (!Uri.IsHttp(src)) src = Uri.Join(Uri.Host, src);

            jQueryAjaxOptions ao = new jQueryAjaxOptions();

            ao.Url = Uri.Join(Dirt.AppUrl, "file.getimg.php");
            // The POST body has one field, Data, holding a JSON string with url and type.
            ao.Data = new Dictionary("Data", System.Serialization.Json.Stringify(new Dictionary("url", src, "type", type)));
            ao.Type = "POST";

            ao.Success = delegate(object data, string textStatus, jQueryXmlHttpRequest request)
            {

                RawDataImage rslt = (RawDataImage)data;

                // Success needs result true, an image beginning with "data:image" and a size above
                // 200. Anything else is treated as an error. Its image text is first cut to 30
                // characters plus "..." so the pretty-printed response stays short as the error
                // text.
                if (rslt != null && rslt.result && rslt.image != null && rslt.image.StartsWith("data:image") && rslt.size > 200)
                {
                    awp.Result = rslt.image;
                    awp["src"] = inSrc;
                    awp["data"] = rslt;
                    awp.Done();
                    return;
                }
                else
                {
                    if (rslt != null && rslt.HasField("image")) rslt.image = (rslt.image ?? "").Substr(0, 30) + "...";
                    string txt = Rx.PrettyJson(rslt ?? (RawDataImage)(object)new Dictionary());
                    ao.Error(request, txt, null);
                    return;
                }
            };

            ao.Error = delegate(jQueryXmlHttpRequest request, string textStatus, Exception error)
            {
                // The caller-supplied src is recorded on the awaiter. The error message uses the
                // host-joined URL.
                awp["src"] = inSrc;
                awp.ThrowAjax("Ajax Load Error", src, request, textStatus, "ImageMagic.GetDataUrlAw");
                return;
            };

            jQuery.Ajax(ao);
        }


        /// Using post upload Dropped image, convert it to a dataurl (instead of sending the file)
        public static void DropImgDataizeAw(Awaiter.Await awp, DropResult dr)
        {
            // The work is deferred by 51 ms. Dropped files take priority over a dropped URL, and
            // each data URL read completes awp.
            Window.SetTimeout(delegate
            {
                if (dr.files != null && dr.files.Count > 0)
                    new Awaiter.Await()
                        .AddDl(delegate(Awaiter.Await aw)
                        {
                            new DropFileManager().ReadLocalFilesAw(aw, dr.files, delegate(LocalFile file, string dataUrl)
                            {
                                awp.Done(dataUrl);
                            });
                        })
                        .Commit();

                else // could be regular url - try to get a data url
                    new Awaiter.Await()
                        .AddAw(GetDataUrlAw, dr.url, "image/jpeg")
                        .AddDx(delegate(Awaiter.Await aw)
                        {
                            awp.Done(aw.Result);
                        })
                        .Commit();

            }, 51);
        }

        [AlternateSignature]
        public extern static void UploadDataImgAw(Awaiter.Await awp, string toUrl);

        public static void UploadDataImgAw(Awaiter.Await awp, string toUrl, string dataUrl)
        {
            ThemeChain.ThemeBase.AppUri = Dirt.AppUrl;

            // we can supply the data url for isolated / test usage
            dataUrl = dataUrl ?? (string)awp.Result;

            StoreParams sp = new StoreParams();
            // The blob's partition and row keys are the front and end parts of toUrl.
            sp.partitionKey = Uri.Front(toUrl);
            sp.rowKey = Uri.End(toUrl);
            // Keeps the text after the first comma: the base64 payload without the
            // "data:...;base64" header.
            sp.content64 = dataUrl.Split(",")[1];

            FileBlobBase.StoreBlobStringAw(awp, sp);
        }
    }



    /// <summary>
    /// The server's JSON reply shape for an image request; GetDataUrlAw checks result, image and
    /// size.
    /// </summary>
    public abstract class RawDataImage
    {
        public string content, error, image, url;
        public bool result;
        public int size;
    }

}

/*
 * Posts a mail description to a server endpoint as a JSON string in a form field named Data and
 * reports the result to an Awaiter step. Success calls Done; failure logs the status and error,
 * then throws an exception into the awaiter. The URL defaults to sendmail.php under Dirt.AppUrl.
 * SendMailData and SendMailPart declare the fields of a mail and its attachments, and
 * NewSendMailPart gives an empty part to fill.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Serialization;
using jQueryApi;

namespace Sytenex.Classes
{
	[IgnoreNamespace]
	public static class CloudMail
	{
		/// <summary>
		/// Rebuilt on each read, so it follows later changes to Dirt.AppUrl.
		/// </summary>
		static string SendUrl { get { return Uri.Join(Dirt.AppUrl, "sendmail.php"); } }

		/// <summary>
		/// Lets callers leave out url, in which case the fallback below uses SendUrl.
		/// </summary>
		[AlternateSignature]
		public extern static void SendMailAw(Awaiter.Await awp, Dictionary mail);

		public static void SendMailAw(Awaiter.Await awp, Dictionary mail, string url)
		{
			jQuery.Ajax(new jQueryAjaxOptions {
				Url = url ?? SendUrl,
				Data = new Dictionary("Data", Json.Stringify(mail)),
				DataType = "json",
				Type = "POST",
				Success = (a, b, c) => { awp.Done(); },
				Error = (request, textStatus, error) => {
					Inform.Error("Error sending mail {0} {1}", textStatus, error);
					awp.ThrowEx(new Exception("Send Mail Error"));
				}
			});
		}

		/// <summary>
		/// A bare object literal cast to the abstract type, since SendMailPart has no public
		/// constructor.
		/// </summary>
		public static SendMailPart NewSendMailPart { get { return (SendMailPart)Script.Literal("{}"); } }
	}

	public abstract class SendMailData
	{
		public string content;
		public string from;
		public string subject;
		public string to;
		public List<SendMailPart> parts;
		public string recipients;
		public bool sendToMeAlso;
		public string sendfile;
		public string textonly;
		public bool toAll;

		protected SendMailData() { }
	}

	public abstract class SendMailPart
	{
		public string fileName;
		public string cid;
		public string base64;
		public string url;
		public string type;

		protected SendMailPart() { }
	}
}

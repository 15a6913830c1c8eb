/*
 * Builds labelled form rows, each a div.Truple holding a span.Label and one control, appends them
 * under a parent and registers them in Cluster.Truples and Cluster.Elements by field name. Native
 * form controls are tagged with class Input, a data fieldName and a rising tabindex. The static
 * helpers scan every "body .Truple .Input" on the page and copy values between those controls and
 * a data object through the Jewl plugin. Instance setters return this so calls can be chained.
 */
using System;
using System.Serialization;
using System.Collections.Generic;
using System.Html;
using System.Runtime.CompilerServices;
using jQueryApi;
using Awaiter;

namespace Sytenex.Classes
{
	public class Truple : Actor {

		/// <summary>
		/// Shared by all instances and never reset; pre-incremented, so the first control built
		/// gets tabindex 1, the next 2, and so on.
		/// </summary>
		static int _tabIndex;

		/// <summary>
		/// These alternate signatures give the builders shorter call shapes; when the Truple
		/// argument of the implementations below is absent, the new row is appended under this
		/// object's own Element.
		/// </summary>
		[AlternateSignature]
		extern Truple BuildTruple(string type, string fieldName);

		[AlternateSignature]
		public extern Truple Input(string fieldName);

		[AlternateSignature]
		public extern Truple Input(string fieldName, jQueryObject tu);

		[AlternateSignature]
		public extern Truple Checkbox(string fieldName);

		[AlternateSignature]
		public extern Truple Checkbox(string fieldName, jQueryObject tu);

		[AlternateSignature]
		public extern Truple SelectBox(string fieldName);

		[AlternateSignature]
		public extern Truple SelectBox(string fieldName, jQueryObject tu);

		[AlternateSignature]
		public extern Truple Textarea(string fieldName);

		[AlternateSignature]
		public extern Truple Textarea(string fieldName, jQueryObject tu);

		[AlternateSignature]
		public extern Truple Button(string fieldName);

		[AlternateSignature]
		public extern Truple Button(string fieldName, jQueryObject tu);

		/// <summary>
		/// Writes each input's value into data under its fieldName, in document order, so a later
		/// input with the same name overwrites an earlier one; returning true keeps Each iterating.
		/// </summary>
		public static void ScoopDataTo(object data){

			var inputs = jQuery.Select("body .Truple .Input") ;
			inputs.Each(
				delegate (int a, Element b) {
					
					var fname = (string)jQuery.This.GetDataValue("fieldName");
					object val = jQuery.This.Plugin<Jewl>().GetFValue();

					Type.SetField(data, fname, val);
					
					return true;
				}
				);

		}

		/// <summary>
		/// Queues a wait for at least one Truple input to exist, then fills from data, which must
		/// be a Dictionary; the chain is committed into awp so it runs as part of that sequence.
		/// </summary>
		public static void FillDataFromAw(Await awp, object data){
			
			new Await().WaitDx(
				()=>jQuery.Select("body .Truple .Input").Length > 0,
				500)
				.AddDx(
					delegate(Await a) {
						FillDataFrom((Dictionary)data);
					})
					.Commit(awp);		
		}

		/// <summary>
		/// Only names present as keys are set; inputs without a matching key keep their value and
		/// keys with no input are ignored.
		/// </summary>
		public static void FillDataFrom(Dictionary data){
			
			var inputs = jQuery.Select("body .Truple .Input") ;
			
			inputs.Each(
				delegate (int a, Element b) {
					
					var fname = (string)jQuery.This.GetDataValue("fieldName");

					if(data.ContainsKey(fname)){ 
						object val = data[fname] ;
						jQuery.This.Plugin<Jewl>().FValue(val);
					}
					
					return true;
				}
				);

		}

		public static void EachTruple(ElementInterruptibleIterationCallback fn)
		{
			var truples = jQuery.Select("body .Truple");
			truples.Each(fn);
		}

		public static void EachInput(ElementInterruptibleIterationCallback fn)
		{
			var inputs = jQuery.Select("body .Truple .Input");
			inputs.Each(fn);
		}

		/// <summary>
		/// Validate is skipped, Label and Value go to the label and input, and any other key
		/// becomes an input attribute, e.g. {"placeholder":"Name"} sets placeholder="Name".
		/// </summary>
		public void SetOptions(Dictionary options){

			foreach(KeyValuePair<string,object> o in options)
			{
				switch (o.Key)
				{
					case "Validate":	//	ignore		
						break;
					case "Label":	//	special
						SubHtml(".Label", o.Value.ToString());
						break;
					case "Value":	//	special
						SubValue(".Input", o.Value.ToString());
						break;
					default:
						SubAttr(".Input", o.Key, o.Value.ToString());
						break;
				}
			}
		}

		/// <summary>
		/// Focus events from controls inside Element reach these handlers, which mark both the
		/// focused control and its owning row with Focused.
		/// </summary>
		public Truple FollowFocus(){

			
			Element.FocusIn(
				delegate(jQueryEvent e) {
					jQuery.FromElement(e.Target)
						.AddClass ("Focused");
					DomElement.GetTruple(e.Target).Element
						.AddClass ("Focused");
				}
			)
			.FocusOut(
				delegate(jQueryEvent e) {
					jQuery.FromElement(e.Target)
						.RemoveClass ("Focused");
					DomElement.GetTruple(e.Target).Element
						.RemoveClass ("Focused");
				}
			);

			return this;
		}

		/// <summary>
		/// Adds one SlideInAw step per Truple on the page to awp, in document order.
		/// </summary>
		public void AddSlideTruples(Await awp)
		{

			EachTruple(

				delegate(int i,Element domEl){

					awp
						.AddAw(SlideInAw, 
							jQuery.FromElement(domEl)
						);

					return true;
				}
			);
		}

		public void SlideInByNameAw(Await awp, string name)
		{
			SlideInAw(awp, Cluster.Truples[name].Element);
		}

		/// <summary>
		/// Only input, textarea, select and button elements get the Input class, fieldName and a
		/// tabindex, so a dl from MultipleChoice is skipped by ScoopDataTo and FillDataFrom. A
		/// repeated fieldName replaces the earlier registry entries.
		/// </summary>
		Truple BuildTruple(string type, string fieldName, Truple appendTo){
			
			string cname = Strings.ParaSquishCase(fieldName);

			appendTo = appendTo ?? (Truple)(object)Element;
			
			var tEl = jQuery.FromHtml(type);
			if (tEl.Is("input,textarea,select,button"))	//	only 
				{ tEl
					.AddClass("Input")
						.Data("fieldName", fieldName)
						.Attribute("tabindex", (++_tabIndex).ToString());
				}
			
			var tuple = new Truple()
				.FromHtml("<div class='Truple'/>")
				.AddClass(cname)
				.AppendTo(appendTo)
				.Append(jQuery.FromHtml("<span class='Label'/>"))
				.Append(tEl);

			Cluster.Truples[fieldName] = tuple;
			Cluster.Elements[fieldName] = tuple.Element;
			return tuple;
		}


		/// <summary>
		/// Buttons get class Control instead of Input, no tabindex and no registry entry, so the
		/// data helpers never touch them; "save" yields row class "Save".
		/// </summary>
		Truple BuildTrupleBtn(string type, string fieldName, Truple appendTo){

			appendTo = appendTo ?? (Truple)(object)Element;

			var tuple = new Truple()
				.FromHtml("<div class='Truple'/>")
				.AddClass(fieldName.Substr(0,1).ToUpperCase() + fieldName.Substr(1))
				.AppendTo(appendTo)
				.Append(jQuery.FromHtml(type).AddClass("Control").Data("fieldName", fieldName));

			return tuple;
		}

		#region Dups (replacements as ref Truple)
		/// <summary>
		/// Re-typed wrappers keep chained calls returning Truple rather than the base type.
		/// </summary>
		public Truple AddClass(string classNames) { return (Truple)base.AddClass(classNames); }
		public Truple AppendTo(Truple el) { return (Truple)base.AppendTo(el); }
		public Truple Append(jQueryObject el) { return (Truple)base.Append(el); }
		#endregion Dups

		/// <summary>
		/// Stores this object on its element under "truple" so it can be recovered from the DOM
		/// node.
		/// </summary>
		public new Truple FromHtml(string html)
		{
			base.FromHtml(html);
			Element.Data("truple", this);
			return this;
		}


		public Truple Input(string fieldName, Truple tu){

			return BuildTruple("<input type='text'/>", fieldName, tu)
				.AddClass("Text");
		}

		public Truple Checkbox(string fieldName, Truple tu){

			return BuildTruple("<input type='checkbox'/>", fieldName, tu)
				.AddClass("Checkbox");
		}

		public Truple SelectBox(string fieldName, Truple tu){

			return BuildTruple("<select/>", fieldName, tu)
				.AddClass("Select");
		}

		public Truple Textarea(string fieldName, Truple tu){

			return BuildTruple("<textarea/>", fieldName, tu)
				.AddClass("Textarea");
		}

		public Truple Button(string fieldName, Truple tu){

			return BuildTrupleBtn("<button/>", fieldName, tu)
				.AddClass("Button");
		}

		/// <summary>
		/// The alias is escaped by setting it as text and reading back HTML, e.g. "A&amp;B" becomes
		/// "A&amp;amp;B", while the question and answers are inserted as raw HTML. Radios share
		/// name fieldName so only one can be checked, and lack class Input, so the data helpers
		/// skip them.
		/// </summary>
		public Truple MultipleChoice(string fieldName, Dictionary question){
			
			var tuple = BuildTruple("<dl/>", fieldName)
				.AddClass("MultipleChoice");
			
			var mc = jQuery.Select("dl", tuple.Element);

			string title = question["question"].ToString();
			if(question.ContainsKey("alias"))
				title = "Hi {0},<br>{1}".Format(
					jQuery.FromHtml("<span/>").Text(question["alias"].ToString()).GetHtml(),
					title);

			jQuery.FromHtml("<dt/>")
				.AppendTo(mc)
				.Html(title);

			foreach(KeyValuePair<string,string> answer in (Dictionary)question["answers"]){

				var dd = jQuery.FromHtml("<dd/>")
					.AppendTo(mc)
					.Html(answer.Value);
			
				jQuery.FromHtml("<input type='radio' class='Radio'/>")
					.PrependTo(dd)
					.Attribute("name", fieldName)
					.Attribute("value", answer.Key);
			}
			if((bool)question["hide"])
				tuple.Element.Hide();

			return tuple;
		}

		public Truple SubHtml(string s, string html)
		{
			Select(s).Html(html);
			return this;
		}

		public Truple SubValue(string s, string value)
		{
			var el = Select(s);

			// Form fields take the value through Value; any other element gets it as inner HTML.
			if(el.Is("input, textarea, select"))
				el.Value(value);
			else 
				el.Html (value);

			return this;
		}

		public jQueryObject InputElement()
		{
			return Select(".Input");
		}

		public Truple Value(string value)
		{
			return SubValue(".Input", value);
		}

		public Truple SubAttr(string s, string attr, string value)
		{
			Select(s).Attribute(attr, value);
			return this;
		}

		/// <summary>
		/// Options are appended to any already present, so calling this twice duplicates them.
		/// </summary>
		public Truple SubOptions(string s, Dictionary items)
		{

			var select = Select(s);
			foreach(KeyValuePair<string,string> item in items)
			{
				select.Append(jQuery
					.FromHtml("<option/>")
						.Attribute("value",item.Key)
						.Html(item.Value)
				);
			}
			return this;
		}

    }
}

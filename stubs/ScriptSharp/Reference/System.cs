// Stand-in reference declarations for Script#'s System namespace: only the types and members that
// the project's sources use, each with the JavaScript it maps to. No bodies: extern everywhere.
using System.Runtime.CompilerServices;

namespace System
{
    [ScriptName("Object")]
    public class Object
    {
        public extern Object();
        public virtual extern string ToString();
        public virtual extern bool Equals(object o);
        public virtual extern int GetHashCode();
        [ScriptTemplate("ss.getType({this})")] public extern Type GetType();
    }
    public abstract class ValueType { }
    public abstract class Enum : ValueType { }
    public struct Void { }
    public struct IntPtr { }
    public struct RuntimeTypeHandle { }
    public struct RuntimeFieldHandle { }
    public struct Boolean
    {
        /// <summary>
        /// "True" in any casing gives true and every other string gives false. .NET's Boolean.Parse
        /// trims whitespace and throws FormatException on other text, so " true" gives false here.
        /// </summary>
        [ScriptTemplate("(String({0}).toLowerCase() === 'true')")] public static extern bool Parse(string s);
    }
    public struct Char { }
    public struct Byte { }
    public struct SByte { }
    public struct Int16 { }
    public struct UInt16 { }
    public struct UInt32 { }
    public struct UInt64 { }
    public struct Int64 { }
    public struct Decimal { }
    public struct Int32
    {
        /// <summary>
        /// parseInt never throws: "12px" gives 12 and "abc" gives NaN, where .NET's Int32.Parse
        /// throws FormatException on both.
        /// </summary>
        [ScriptTemplate("parseInt({...})")] public static extern int Parse(string s);
        [ScriptTemplate("parseInt({...})")] public static extern int Parse(string s, int radix);
        public extern string ToString(int radix);
    }
    public struct Single
    {
        [ScriptTemplate("parseFloat({0})")] public static extern float Parse(string s);
    }
    public struct Double { }
    public struct Nullable<T> where T : struct { }

    [ScriptName("Number")]
    public sealed class Number
    {
        [ScriptTemplate("parseInt({...})")] public static extern int ParseInt(string s);
        [ScriptTemplate("parseInt({...})")] public static extern int ParseInt(string s, int radix);
        [ScriptTemplate("parseFloat({0})")] public static extern double ParseDouble(string s);
        public static extern implicit operator Number(double d);
        public static extern implicit operator double(Number n);
    }

    [ScriptName("String")]
    public sealed class String
    {
        [ScriptTemplate("{this}.length")] public extern int Length { get; }
        [ScriptTemplate("ss.isNullOrEmpty({0})")] public static extern bool IsNullOrEmpty(string s);
        [ScriptTemplate("ss.format({...})")] public static extern string Format(string format, params object[] args);
        [ScriptTemplate("ss.format({this}, {...})")] public extern string Format(params object[] args);
        [ScriptTemplate("[{...}].join('')")] public static extern string Concat(params object[] parts);
        [ScriptTemplate("String.fromCharCode({...})")] public static extern string FromCharCode(int code);
        public extern string Substr(int start);
        public extern string Substr(int start, int length);
        /// <summary>
        /// The second argument is an end index, as in JavaScript, not a length as in .NET:
        /// Substring(2, 5) on "abcdefg" gives "cde".
        /// </summary>
        public extern string Substring(int start, int end);
        public extern string Trim();
        public extern string[] Split(string separator);
        public extern int IndexOf(string s);
        public extern int IndexOf(char c);
        public extern bool StartsWith(string s);
        public extern string ToUpperCase();
        public extern string ToLowerCase();
        public extern char CharAt(int i);
        public extern int CharCodeAt(int i);
        /// <summary>
        /// An empty first argument puts b between every character instead of throwing
        /// ArgumentException as .NET does.
        /// </summary>
        [ScriptTemplate("{this}.split({0}).join({1})")] public extern string Replace(string a, string b);
        [ScriptTemplate("{this}.replace({0}, () => {1})")] public extern string ReplaceFirst(string a, string b);
        [ScriptName("replace")] public extern string ReplaceRegex(RegularExpression rx, string b);
        [ScriptTemplate("encodeURIComponent({this})")] public extern string EncodeUriComponent();
        [ScriptTemplate("decodeURIComponent({this})")] public extern string DecodeUriComponent();
    }

    [ScriptName("Array")]
    public abstract class Array
    {
        [ScriptTemplate("{this}.length")] public extern int Length { get; }
        [ScriptTemplate("({this}.indexOf({0}) >= 0)")] public extern bool Contains(object o);
    }

    public abstract class Attribute { }
    public enum AttributeTargets { All = 32767 }
    public sealed class AttributeUsageAttribute : Attribute
    {
        public extern AttributeUsageAttribute(AttributeTargets validOn);
        public bool AllowMultiple;
        public bool Inherited;
    }
    public sealed class ParamArrayAttribute : Attribute { }
    public abstract class Delegate { }
    public abstract class MulticastDelegate : Delegate { }
    public interface IDisposable { void Dispose(); }

    [ScriptName("Function")]
    public sealed class Function
    {
        public extern object Call(object thisArg, object arg);
    }

    [ScriptName("Type")]
    public sealed class Type
    {
        [ScriptName("__typeName")] public extern string FullName { get; }
        [ScriptName("__name")] public extern string Name { get; }
        [ScriptTemplate("typeof({0})")] public static extern string GetScriptType(object o);
        [ScriptTemplate("{0}[{1}]")] public static extern object GetField(object o, string name);
        [ScriptTemplate("{0}[{1}] = {2}")] public static extern void SetField(object o, string name, object value);
        [ScriptTemplate("({1} in {0})")] public static extern bool HasField(object o, string name);
    }

    [ScriptName("Error")]
    public class Exception
    {
        public extern Exception(string message);
        public extern string Message { get; }
    }

    [ScriptName("Date")]
    public sealed class Date
    {
        public extern Date();
        public extern int GetTime();
        public extern string ToDateString();
        public extern string ToTimeString();
    }

    [ScriptName("RegExp")]
    public sealed class RegularExpression
    {
        public extern RegularExpression(string pattern);
        public extern RegularExpression(string pattern, string flags);
        public extern int LastIndex { get; set; }
        public extern string[] Exec(string s);
        public extern bool Test(string s);
    }

    [ScriptName("Math")]
    public static class Math
    {
        [ScriptName("PI")] public const double PI = 3.141592653589793;
        public static extern int Max(int a, int b);
        public static extern int Min(int a, int b);
        public static extern double Max(double a, double b);
        public static extern double Min(double a, double b);
        public static extern double Round(double a);
        public static extern double Floor(double a);
        public static extern double Abs(double a);
        public static extern double Pow(double a, double b);
        public static extern double Sin(double a);
        public static extern double Cos(double a);
        public static extern double Acos(double a);
        public static extern double Random();
    }

    public static class Arguments
    {
        [ScriptTemplate("arguments.length")] public static extern int Length { get; }
    }

    public static class ObjectExtensions
    {
        [ScriptTemplate("{this}[{0}]")] public static extern object GetField(this object o, string name);
        [ScriptTemplate("{this}[{0}]")] public static extern T GetField<T>(this object o, string name);
        [ScriptTemplate("{this}[{0}] = {1}")] public static extern void SetField(this object o, string name, object value);
        [ScriptTemplate("({0} in {this})")] public static extern bool HasField(this object o, string name);
        [ScriptTemplate("(typeof({this}[{0}]) === 'function')")] public static extern bool HasMethod(this object o, string name);
        [ScriptTemplate("typeof({this})")] public static extern string GetScriptType(this object o);
    }

    public delegate void Action();
    public delegate void Action<T1>(T1 a);
    public delegate void Action<T1, T2>(T1 a, T2 b);
    public delegate void Action<T1, T2, T3>(T1 a, T2 b, T3 c);
    public delegate void Action<T1, T2, T3, T4>(T1 a, T2 b, T3 c, T4 d);
    public delegate TResult Func<TResult>();
    public delegate TResult Func<T1, TResult>(T1 a);
    public delegate TResult Func<T1, T2, TResult>(T1 a, T2 b);
}

namespace System.Collections
{
    public interface IEnumerable { IEnumerator GetEnumerator(); }
    public interface IEnumerator { object Current { get; } bool MoveNext(); }
}

namespace System.Reflection
{
    public sealed class DefaultMemberAttribute : Attribute
    {
        public extern DefaultMemberAttribute(string memberName);
    }
}

namespace System.Collections.Generic
{
    [ScriptName("Array")]
    public sealed class List<T> : System.Collections.IEnumerable
    {
        public extern List();
        [ScriptTemplate("{this}.length")] public extern int Count { get; }
        public extern T this[int i] { get; set; }
        [ScriptName("push")] public extern void Add(T item);
        [ScriptTemplate("{this}.splice({0}, 0, {1})")] public extern void Insert(int i, T item);
        /// <summary>
        /// splice never throws: an index past the end removes nothing and RemoveAt(-1) drops the
        /// last item, where .NET's List throws ArgumentOutOfRangeException.
        /// </summary>
        [ScriptTemplate("{this}.splice({0}, 1)")] public extern void RemoveAt(int i);
        [ScriptTemplate("ss.remove({this}, {0})")] public extern bool Remove(T item);
        [ScriptTemplate("({this}.indexOf({0}) >= 0)")] public extern bool Contains(T item);
        [ScriptTemplate("{this}.slice()")] public extern List<T> Clone();
        public extern ListEnumerator<T> GetEnumerator();
        extern System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator();
    }
    public sealed class ListEnumerator<T>
    {
        public extern T Current { get; }
        public extern bool MoveNext();
    }
    public sealed class KeyValuePair<TKey, TValue>
    {
        public extern TKey Key { get; }
        public extern TValue Value { get; }
        public static extern explicit operator KeyValuePair<TKey, TValue>(KeyValuePair<string, object> pair);
    }
    [ScriptName("Object")]
    public sealed class Dictionary<TKey, TValue> : System.Collections.IEnumerable
    {
        public extern Dictionary();
        /// <summary>
        /// A missing key reads as undefined rather than throwing KeyNotFoundException as in .NET.
        /// </summary>
        public extern TValue this[TKey key] { get; set; }
        [ScriptTemplate("Object.keys({this}).length")] public extern int Count { get; }
        [ScriptTemplate("Object.keys({this})")] public extern List<TKey> Keys { get; }
        /// <summary>
        /// The in operator also finds inherited properties, so ContainsKey("toString") is true on
        /// an empty dictionary, unlike .NET.
        /// </summary>
        [ScriptTemplate("({0} in {this})")] public extern bool ContainsKey(TKey key);
        [ScriptTemplate("delete {this}[{0}]")] public extern void Remove(TKey key);
        public extern DictionaryEnumerator<TKey, TValue> GetEnumerator();
        extern System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator();
        public static extern explicit operator Dictionary<TKey, TValue>(System.Dictionary d);
    }
    public sealed class DictionaryEnumerator<TKey, TValue>
    {
        public extern KeyValuePair<TKey, TValue> Current { get; }
        public extern bool MoveNext();
    }
}

namespace System
{
    [ScriptName("Object")]
    public sealed class Dictionary : System.Collections.IEnumerable
    {
        public extern Dictionary();
        public extern Dictionary(params object[] nameValuePairs);
        public extern object this[string key] { get; set; }
        [ScriptTemplate("({0} in {this})")] public extern bool ContainsKey(string key);
        [ScriptTemplate("delete {this}[{0}]")] public extern void Remove(string key);
        public extern void Add(string key, object value);
        public extern System.Collections.Generic.DictionaryEnumerator<string, object> GetEnumerator();
        extern System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator();
    }
}

namespace System.Diagnostics
{
    public static class Debug
    {
        [Conditional("DEBUG")] public static extern void Assert(bool condition, string message);
    }
    public sealed class ConditionalAttribute : Attribute
    {
        public extern ConditionalAttribute(string name);
    }
}

namespace System.Diagnostics.CodeAnalysis
{
    public sealed class SuppressMessageAttribute : Attribute
    {
        public extern SuppressMessageAttribute(string category, string checkId);
        public string Justification;
    }
}

namespace System.Serialization
{
    [ScriptName("JSON")]
    public static class Json
    {
        public static extern string Stringify(object o);
        public static extern string Stringify(object o, Func<string, object, object> replacer);
        public static extern string Stringify(object o, Func<string, object, object> replacer, string indent);
        public static extern object Parse(string s);
    }
}

public static class Script
{
    public static extern object Literal(string script, params object[] args);
    [ScriptTemplate("({0} != null)")] public static extern bool IsValue(object o);
    [ScriptTemplate("({0} === null)")] public static extern bool IsNull(object o);
    [ScriptTemplate("({0} == null)")] public static extern bool IsNullOrUndefined(object o);
    [ScriptTemplate("eval({0})")] public static extern object Eval(string s);
    [ScriptTemplate("({0} || {1})")] public static extern T Value<T>(T a, T b);
    [ScriptTemplate("({0} || {1} || {2})")] public static extern T Value<T>(T a, T b, T c);
}

namespace System.Json { }
namespace System.Script { }
namespace System.Dom { }

namespace System.Runtime.CompilerServices
{
    public sealed class ExtensionAttribute : Attribute { }
    public sealed class ImportedAttribute : Attribute { }
    public sealed class IgnoreNamespaceAttribute : Attribute { }
    public sealed class AlternateSignatureAttribute : Attribute { }
    public sealed class PreserveCaseAttribute : Attribute { }
    public sealed class PreserveNameAttribute : Attribute { }
    public sealed class NamedValuesAttribute : Attribute { }
    public sealed class ScriptNameAttribute : Attribute
    {
        public extern ScriptNameAttribute(string name);
    }
    public sealed class MixinAttribute : Attribute
    {
        public extern MixinAttribute(string expression);
    }
    /// <summary>The stand-in's own: the member's JavaScript, with {this}, {0}, {1} ... and {...} (all arguments).</summary>
    public sealed class ScriptTemplateAttribute : Attribute
    {
        public extern ScriptTemplateAttribute(string template);
    }
}

namespace System.Testing
{
    public abstract class TestClass { }
    public static class Assert
    {
        [ScriptTemplate("ss.assert.expect({0})")] public static extern void ExpectAsserts(int n);
        [ScriptTemplate("ss.assert.ok({...})")] public static extern void IsTrue(bool condition, string message);
        [ScriptTemplate("ss.assert.ok(!{0}, {1})")] public static extern void IsFalse(bool condition, string message);
        [ScriptTemplate("ss.assert.strictEqual({...})")] public static extern void AreEqual(object actual, object expected, string message);
    }
    public static class TestEngine
    {
        [ScriptTemplate("ss.waitAsync()")] public static extern void WaitForAsyncCompletion();
        [ScriptTemplate("ss.resumeAsync()")] public static extern void ResumeOnAsyncCompleted();
    }
}

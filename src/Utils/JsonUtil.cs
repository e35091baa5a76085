/*
 * Wraps a JSON object as a string-keyed dictionary, either passed in directly or parsed from text
 * with JavaScriptSerializer. Its accessors return a member only when the key exists and holds the
 * expected type, otherwise a default or null. FormatJson separately re-indents compact JSON text.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.Script.Serialization;

namespace VelneDex.Utils
{
  class JsonUtil
  {
    private Dictionary<string, object> m_dict;
    /// <summary>
    /// If ob is neither a dictionary nor a string, or the text is not a JSON object, m_dict stays
    /// null.
    /// </summary>
    internal JsonUtil(object ob)
    {
      if (ob is Dictionary<string, object>)
        m_dict = (Dictionary<string, object>)ob;
      else if (ob is string)
        m_dict = new JavaScriptSerializer().DeserializeObject((string)ob) as Dictionary<string, object>;
    }

    internal bool IsDictEmpty()
    {
      return m_dict == null || m_dict.Count==0;
    }

    internal int Int(string sItem, int iDefault=0)
    {
      object ob;
      return m_dict.TryGetValue(sItem, out ob) && ob is int ? (int)ob : iDefault;
    }

    internal string String(string sItem, string sDefault=null)
    {
      object ob;
      return m_dict.TryGetValue(sItem, out ob) && ob is string ? (string)ob : sDefault;
    }

    internal bool Bool(string sItem, bool bDefault = false)
    {
      object ob;
      return m_dict.TryGetValue(sItem, out ob) && ob is bool ? (bool)ob : bDefault;
    }

    /// <summary>
    /// Returns null when the key is absent or its value is not a nested object.
    /// </summary>
    internal Dictionary<string, object> Dict(string sItem)
    {
      object ob;
      m_dict.TryGetValue(sItem, out ob);
      return ob as Dictionary<string, object>;
    }

    internal Array Array(string sItem)
    {
      object ob;
      m_dict.TryGetValue(sItem, out ob);
      return ob as Array;
    }

    const string INDENT_STRING = "    ";
    /// <summary>
    /// The lazy chain runs each character through every Select in order while string.Concat pulls
    /// them. That is why quoteCount and indentation change in sequence. Commas and brackets inside
    /// quotes, where the count is odd, are copied unchanged. For example, {"a":1,"b":[2]} becomes
    /// one member per line, with [2] opened and closed on its own indented lines.
    /// </summary>
    internal static string FormatJson(string json)
    {
      int indentation = 0;
      int quoteCount = 0;
      var result =
        json
          .Select(ch => new { ch, quotes = ch == '"' ? quoteCount++ : quoteCount })
          .Select(a => new { a, lineBreak = a.ch == ',' && a.quotes % 2 == 0 ? a.ch + Environment.NewLine + string.Concat(Enumerable.Repeat(INDENT_STRING, indentation)) : null })
          .Select(a => new { a, openChar = (a.a.ch == '{' || a.a.ch == '[') && a.a.quotes % 2 == 0 ? a.a.ch + Environment.NewLine + string.Concat(Enumerable.Repeat(INDENT_STRING, ++indentation)) : a.a.ch.ToString() })
          .Select(a => new { a, closeChar = (a.a.a.ch == '}' || a.a.a.ch == ']') && a.a.a.quotes % 2 == 0 ? Environment.NewLine + string.Concat(Enumerable.Repeat(INDENT_STRING, --indentation)) + a.a.a.ch : a.a.a.ch.ToString() })
          .Select(a => a.a.a.lineBreak ?? (a.a.openChar.Length > 1 ? a.a.openChar : a.closeChar));
      return string.Concat(result);
    }
  }
}

/*
 * Minimal JSON reader and writer built on JNesne and List<object>. Oku walks the text with one
 * index passed by ref through recursive helpers, and Bosluk skips whitespace between tokens. Deger
 * dispatches on the current character to Nesne, Dizi, Dize, Kelime or Sayi, each of which advances
 * the index past what it consumed. Parsed objects become JNesne, arrays become List<object>, and
 * every number becomes a double. Yaz walks a value graph recursively and writes compact text, or
 * two-space indentation through Girinti when girintili is set.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace RalnoRel
{
    /// <summary>JSON nesnesi: Ordinal karşılaştırıcılı, dize anahtarlı sözlük.</summary>
    public class JNesne : Dictionary<string, object>
    {
        /// <summary>
        /// Ordinal comparison makes keys case-sensitive and culture-independent, so "Args" and
        /// "args" are separate entries.
        /// </summary>
        public JNesne() : base(StringComparer.Ordinal) { }
    }

    /// <summary>Bağımlılıksız JSON okuyucu/yazıcı.</summary>
    public static class Json
    {
        // -------- Okuma --------

        public static object Oku(string metin)
        {
            int i = 0;
            Bosluk(metin, ref i);
            object deger = Deger(metin, ref i);
            Bosluk(metin, ref i);
            // After the single top-level value only whitespace may remain, so "1 2" fails here.
            if (i < metin.Length) throw new FormatException("JSON sonunda fazladan karakter var.");
            return deger;
        }

        private static void Bosluk(string s, ref int i)
        {
            while (i < s.Length && char.IsWhiteSpace(s[i])) i++;
        }

        private static object Deger(string s, ref int i)
        {
            if (i >= s.Length) throw new FormatException("JSON beklenmedik biçimde bitti.");
            switch (s[i])
            {
                case '{': return Nesne(s, ref i);
                case '[': return Dizi(s, ref i);
                case '"': return Dize(s, ref i);
                case 't': Kelime(s, ref i, "true"); return true;
                case 'f': Kelime(s, ref i, "false"); return false;
                case 'n': Kelime(s, ref i, "null"); return null;
                // Any other character is treated as the start of a number, and Sayi reports it if
                // it is invalid.
                default: return Sayi(s, ref i);
            }
        }

        private static void Kelime(string s, ref int i, string k)
        {
            // The literal must match exactly, so a truncated one such as "nul" fails here.
            if (string.CompareOrdinal(s, i, k, 0, k.Length) != 0) throw new FormatException("Geçersiz JSON değeri.");
            i += k.Length;
        }

        private static JNesne Nesne(string s, ref int i)
        {
            var n = new JNesne();
            i++; // {
            Bosluk(s, ref i);
            // An empty object {} returns at once; otherwise each pass expects a quoted key, a
            // colon and then a value.
            if (i < s.Length && s[i] == '}') { i++; return n; }
            while (true)
            {
                Bosluk(s, ref i);
                if (i >= s.Length || s[i] != '"') throw new FormatException("JSON anahtarı bekleniyordu.");
                string anahtar = Dize(s, ref i);
                Bosluk(s, ref i);
                if (i >= s.Length || s[i] != ':') throw new FormatException("':' bekleniyordu.");
                i++;
                Bosluk(s, ref i);
                // A repeated key overwrites the earlier value, so {"a":1,"a":2} yields a = 2.
                n[anahtar] = Deger(s, ref i);
                Bosluk(s, ref i);
                // After a comma the loop requires another key, so a trailing comma as in {"a":1,}
                // throws.
                if (i < s.Length && s[i] == ',') { i++; continue; }
                if (i < s.Length && s[i] == '}') { i++; return n; }
                throw new FormatException("',' veya '}' bekleniyordu.");
            }
        }

        private static List<object> Dizi(string s, ref int i)
        {
            var liste = new List<object>();
            i++; // [
            Bosluk(s, ref i);
            // With a trailing comma as in [1,], Deger sees ']' and falls through to Sayi, which
            // throws.
            if (i < s.Length && s[i] == ']') { i++; return liste; }
            while (true)
            {
                Bosluk(s, ref i);
                liste.Add(Deger(s, ref i));
                Bosluk(s, ref i);
                if (i < s.Length && s[i] == ',') { i++; continue; }
                if (i < s.Length && s[i] == ']') { i++; return liste; }
                throw new FormatException("',' veya ']' bekleniyordu.");
            }
        }

        private static string Dize(string s, ref int i)
        {
            var sb = new StringBuilder();
            i++; // başlangıç "
            // Reads up to the unescaped closing quote. Running off the end, including a backslash
            // as the last character, throws "Dize kapanmadı".
            while (i < s.Length)
            {
                char c = s[i++];
                if (c == '"') return sb.ToString();
                if (c != '\\') { sb.Append(c); continue; }
                if (i >= s.Length) break;
                char k = s[i++];
                switch (k)
                {
                    case '"': sb.Append('"'); break;
                    case '\\': sb.Append('\\'); break;
                    case '/': sb.Append('/'); break;
                    case 'b': sb.Append('\b'); break;
                    case 'f': sb.Append('\f'); break;
                    case 'n': sb.Append('\n'); break;
                    case 'r': sb.Append('\r'); break;
                    case 't': sb.Append('\t'); break;
                    case 'u':
                        sb.Append((char)int.Parse(s.Substring(i, 4), NumberStyles.HexNumber, CultureInfo.InvariantCulture));
                        i += 4;
                        break;
                    default: throw new FormatException("Geçersiz kaçış karakteri.");
                }
            }
            throw new FormatException("Dize kapanmadı.");
        }

        private static double Sayi(string s, ref int i)
        {
            // Collects the run of characters that can appear in a number, then lets double.Parse
            // validate it. A malformed run such as "1-2" fails in the parse, "12.5e1" gives 125,
            // and integers also come back as double.
            int bas = i;
            while (i < s.Length && "+-0123456789.eE".IndexOf(s[i]) >= 0) i++;
            // Deger already ensured i is inside the string, so s[i] is the offending character.
            if (i == bas) throw new FormatException("Geçersiz JSON karakteri: " + s[i]);
            return double.Parse(s.Substring(bas, i - bas), NumberStyles.Float, CultureInfo.InvariantCulture);
        }

        // -------- Yazma --------

        public static string Yaz(object deger, bool girintili = false)
        {
            var sb = new StringBuilder();
            Yaz(sb, deger, girintili, 0);
            return sb.ToString();
        }

        /// <summary>
        /// Does nothing in compact mode; otherwise it starts a new line indented two spaces per
        /// nesting level.
        /// </summary>
        private static void Girinti(StringBuilder sb, bool g, int duzey)
        {
            if (!g) return;
            sb.Append('\n');
            sb.Append(' ', duzey * 2);
        }

        private static void Yaz(StringBuilder sb, object d, bool g, int duzey)
        {
            if (d == null) { sb.Append("null"); return; }
            switch (d)
            {
                // Case order matters here: string and IDictionary must precede IEnumerable. A char
                // or Enum is written as a quoted string, with an enum written by its member name.
                case string s: DizeYaz(sb, s); return;
                case bool b: sb.Append(b ? "true" : "false"); return;
                case double x: SayiYaz(sb, x); return;
                case float x: SayiYaz(sb, x); return;
                case decimal x: sb.Append(x.ToString(CultureInfo.InvariantCulture)); return;
                case int x: sb.Append(x.ToString(CultureInfo.InvariantCulture)); return;
                case long x: sb.Append(x.ToString(CultureInfo.InvariantCulture)); return;
                case short x: sb.Append(x.ToString(CultureInfo.InvariantCulture)); return;
                case uint x: sb.Append(x.ToString(CultureInfo.InvariantCulture)); return;
                case ulong x: sb.Append(x.ToString(CultureInfo.InvariantCulture)); return;
                case byte x: sb.Append(x.ToString(CultureInfo.InvariantCulture)); return;
                case char x: DizeYaz(sb, x.ToString()); return;
                case Enum e: DizeYaz(sb, e.ToString()); return;
                // Keys are converted with the invariant culture and always quoted, and nested
                // values are written one level deeper.
                case IDictionary s:
                    if (s.Count == 0) { sb.Append("{}"); return; }
                    sb.Append('{');
                    bool ilki = true;
                    foreach (DictionaryEntry entry in s)
                    {
                        if (!ilki) sb.Append(',');
                        ilki = false;
                        Girinti(sb, g, duzey + 1);
                        DizeYaz(sb, Convert.ToString(entry.Key, CultureInfo.InvariantCulture));
                        sb.Append(g ? ": " : ":");
                        Yaz(sb, entry.Value, g, duzey + 1);
                    }
                    Girinti(sb, g, duzey);
                    sb.Append('}');
                    return;
                case IEnumerable s:
                    // The sequence is copied to a list first, so its count and element types are
                    // known before anything is written. With indentation, [1, 2, 3] is written
                    // inline with ", " separators. A fifth number or any non-number puts each item
                    // on its own indented line.
                    var liste = new List<object>();
                    foreach (var o in s) liste.Add(o);
                    if (liste.Count == 0) { sb.Append("[]"); return; }
                    // Kısa sayı dizileri (vektör vb.) tek satırda kalsın
                    bool tekSatir = liste.Count <= 4 && liste.TrueForAll(o => o is double || o is int || o is long || o is float);
                    sb.Append('[');
                    for (int k = 0; k < liste.Count; k++)
                    {
                        if (k > 0) sb.Append(tekSatir && g ? ", " : ",");
                        if (!tekSatir) Girinti(sb, g, duzey + 1);
                        Yaz(sb, liste[k], g, duzey + 1);
                    }
                    if (!tekSatir) Girinti(sb, g, duzey);
                    sb.Append(']');
                    return;
                default:
                    // Any other type becomes its invariant-culture Convert.ToString text in
                    // quotes.
                    DizeYaz(sb, Convert.ToString(d, CultureInfo.InvariantCulture));
                    return;
            }
        }

        private static void SayiYaz(StringBuilder sb, double x)
        {
            // NaN and infinities have no JSON form, so they are written as null; a float arrives
            // here widened to double.
            if (double.IsNaN(x) || double.IsInfinity(x)) { sb.Append("null"); return; }
            // Values within 1e-9 of a whole number and below 1e15 in magnitude are written as
            // integers, so 3.0 becomes 3 and 2.0000000001 becomes 2. Other values use round-trip
            // "R" formatting, so 0.1 stays 0.1.
            if (Math.Abs(x - Math.Round(x)) < 1e-9 && Math.Abs(x) < 1e15)
                sb.Append(((long)Math.Round(x)).ToString(CultureInfo.InvariantCulture));
            else
                sb.Append(x.ToString("R", CultureInfo.InvariantCulture));
        }

        private static void DizeYaz(StringBuilder sb, string s)
        {
            sb.Append('"');
            foreach (char c in s)
            {
                switch (c)
                {
                    case '"': sb.Append("\\\""); break;
                    case '\\': sb.Append("\\\\"); break;
                    case '\n': sb.Append("\\n"); break;
                    case '\r': sb.Append("\\r"); break;
                    case '\t': sb.Append("\\t"); break;
                    case '\b': sb.Append("\\b"); break;
                    case '\f': sb.Append("\\f"); break;
                    default:
                        if (c < 0x20) sb.Append("\\u").Append(((int)c).ToString("x4"));
                        else sb.Append(c);
                        break;
                }
            }
            sb.Append('"');
        }
    }
}

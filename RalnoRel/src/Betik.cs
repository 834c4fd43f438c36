/*
 * Compiles and runs C# script text against the active Revit session and returns a JSON-ready
 * summary. Calistir splices the script into the Sablon template, Derle compiles that source in
 * memory and loads it, and the generated AstraBetik.Calistir is then invoked by reflection. The
 * invocation receives the UI application and a StringBuilder, which the script's yaz helper
 * appends to. Whatever the script returns passes through Bicimle, which turns elements, ids,
 * points, dictionaries and sequences into JNesne and list values that Json can write. Each call
 * compiles and loads a fresh assembly, so the template's static fields start unset on every run.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;

namespace RalnoRel
{
    /// <summary>ai betiğini (C# ifadeleri) sarıp bellekte derler ve çalıştırır. Derleme her çağrıda yapılır.</summary>
    public static class Betik
    {
        private const string Sablon = @"using System;
using System.Linq;
using System.Collections.Generic;
using System.Text;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Architecture;
using Autodesk.Revit.DB.Structure;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Selection;

public static class AstraBetik
{
    static Document doc_;
    static StringBuilder cikti_;
    static ForgeTypeId birim_ { get { return doc_.GetUnits().GetFormatOptions(SpecTypeId.Length).GetUnitTypeId(); } }
    /// <summary>Proje birimi → Revit iç birimi (feet)</summary>
    static double ic(double x) { return UnitUtils.ConvertToInternalUnits(x, birim_); }
    /// <summary>Revit iç birimi (feet) → proje birimi</summary>
    static double dis(double x) { return Math.Round(UnitUtils.ConvertFromInternalUnits(x, birim_), 3); }
    static XYZ nokta(double x, double y, double z) { return new XYZ(ic(x), ic(y), ic(z)); }
    static XYZ nokta(double x, double y) { return new XYZ(ic(x), ic(y), 0); }
    static void yaz(object o) { cikti_.AppendLine(o == null ? ""null"" : o.ToString()); }
    static List<Element> secim_(UIDocument u) { return u.Selection.GetElementIds().Select(i => u.Document.GetElement(i)).ToList(); }

    public static object Calistir(UIApplication uiapp, StringBuilder cikti)
    {
        cikti_ = cikti;
        UIDocument uidoc = uiapp.ActiveUIDocument;
        Document doc = uidoc != null ? uidoc.Document : null;
        doc_ = doc;
        Autodesk.Revit.ApplicationServices.Application app = uiapp.Application;
        Func<List<Element>> secim = () => secim_(uidoc);
#line 1
/*KOD*/
#line default
        ;return null;
    }
}
";

        public static object Calistir(Baglam b, string kod, bool islem)
        {
            // Compilation failures throw an AracHatasi from Derle before any script code runs.
            var asm = Derle(Sablon.Replace("/*KOD*/", kod));
            var metot = asm.GetType("AstraBetik").GetMethod("Calistir");
            var cikti = new StringBuilder();
            object deger;
            try
            {
                // When islem is true the invocation runs inside b.Islem under the label "C#
                // betiği", and deger takes what b.Islem returns; otherwise the method is called
                // directly. Both paths pass the same StringBuilder, so yaz output is captured
                // either way.
                deger = islem ? b.Islem("C# betiği", () => metot.Invoke(null, new object[] { b.Uyg, cikti }))
                              : metot.Invoke(null, new object[] { b.Uyg, cikti });
            }
            catch (TargetInvocationException tex)
            {
                // Reflection wraps exceptions thrown by the script, so the inner exception
                // supplies the real type and message. Any yaz output written before the failure is
                // appended, so partial output still reaches the caller.
                var ic = tex.InnerException ?? tex;
                string ileti = ic.GetType().Name + ": " + ic.Message;
                if (cikti.Length > 0) ileti += "\n--- çıktı ---\n" + cikti.ToString().TrimEnd();
                throw new AracHatasi("Kod çalışırken hata: " + ileti);
            }

            // cikti holds the trimmed output and sonuc holds the formatted return value. durum is
            // set to tamam only when both are absent, and this check runs before birim is added,
            // so birim alone never suppresses it.
            var sonuc = new JNesne();
            if (cikti.Length > 0) sonuc["cikti"] = cikti.ToString().TrimEnd();
            if (deger != null) sonuc["sonuc"] = Bicimle(b, deger, 0);
            if (sonuc.Count == 0) sonuc["durum"] = "tamam";
            if (b.Doc != null) sonuc["birim"] = b.Birim;
            return sonuc;
        }

        /// <summary>Dönen nesneyi JSON'a çevir: Element → özet, liste → dizi.</summary>
        private static object Bicimle(Baglam b, object o, int derinlik)
        {
            // Beyond depth 4, values are flattened to their ToString text, which bounds recursion
            // on deeply nested or self-referencing objects; a null stays null.
            if (o == null || derinlik > 4) return o?.ToString();
            switch (o)
            {
                // Strings must be matched before the IEnumerable case below, because a string is
                // itself a sequence of chars.
                case string _:
                case bool _:
                case double _:
                case float _:
                case int _:
                case long _:
                case decimal _:
                    return o;
                // With no open document only the element name is returned; otherwise b.Ozet builds
                // the summary.
                case Element e:
                    return b.Doc == null ? e.Name : b.Ozet(e);
                case ElementId i:
                    return Kimlik.Deger(i);
                case XYZ p:
                    return b.Doc == null ? new List<object> { p.X, p.Y, p.Z } : b.P(p);
                // Dictionaries are checked before IEnumerable because they are enumerable too;
                // each key becomes a string via Convert.ToString.
                case System.Collections.IDictionary d:
                    var n = new JNesne();
                    foreach (System.Collections.DictionaryEntry e in d)
                        n[Convert.ToString(e.Key)] = Bicimle(b, e.Value, derinlik + 1);
                    return n;
                case System.Collections.IEnumerable iter:
                    var liste = new List<object>();
                    foreach (var x in iter)
                    {
                        // Sequences are capped at 500 items, and a longer one ends with a "..."
                        // marker, giving at most 501 entries.
                        if (liste.Count >= 500) { liste.Add("..."); break; }
                        liste.Add(Bicimle(b, x, derinlik + 1));
                    }
                    return liste;
                default:
                    var tip = o.GetType();
                    // Types whose name contains AnonymousType become JSON objects built from their
                    // public properties, so returning new { a = 1 } yields {"a":1}.
                    if (tip.Name.Contains("AnonymousType"))
                    {
                        var nn = new JNesne();
                        foreach (var p in tip.GetProperties()) nn[p.Name] = Bicimle(b, p.GetValue(o), derinlik + 1);
                        return nn;
                    }
                    return o.ToString();
            }
        }

        private static IEnumerable<string> RevitReferanslari()
        {
            return new[]
            {
                typeof(Document).Assembly.Location, // RevitAPI.dll
                typeof(UIApplication).Assembly.Location, // RevitAPIUI.dll
            };
        }

        private static Assembly Derle(string kaynak)
        {
            // .NET 8'de CodeDom derleyemez: kaynak Roslyn ile (AstraDerleyici) çalışma zamanının
            // derlemeleri ve Revit API derlemeleri başvuru alınarak derlenir, bayt dizisinden yüklenir.
            string calismaZamani = Path.GetDirectoryName(typeof(object).Assembly.Location);
            // References are the trusted platform assemblies in the same folder as the core
            // library, plus the Revit API assemblies. Distinct drops a Revit path that is already
            // in the list. If TRUSTED_PLATFORM_ASSEMBLIES is absent, only the Revit entries
            // remain.
            var referanslar = ((AppContext.GetData("TRUSTED_PLATFORM_ASSEMBLIES") as string) ?? "")
                .Split(Path.PathSeparator)
                .Where(r => string.Equals(Path.GetDirectoryName(r), calismaZamani, StringComparison.OrdinalIgnoreCase))
                .Concat(RevitReferanslari())
                .Distinct().ToArray();
            // Each compilation gets a unique assembly name from a new GUID, so repeatedly loaded
            // script assemblies do not collide. On failure the compiler returns null and fills
            // hatalar.
            byte[] derleme = AstraDerleyici.Derleyici.Derle(kaynak, referanslar, "AstraBetik_" + Guid.NewGuid().ToString("N"), out string hatalar);
            if (derleme == null)
                throw new AracHatasi("Derleme hatası (güncel C# sözdizimi):\n" + hatalar);
            return Assembly.Load(derleme);
        }
    }
}

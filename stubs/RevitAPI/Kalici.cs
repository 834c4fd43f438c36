// Stand-in of the Revit API (Revit, the host CAD program, is not rebuilt): the stand-in's own file
// format. A .rvt written here is a JSON list of the document's elements and their fields.
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text.Json.Nodes;

namespace Autodesk.Revit.DB
{
    internal static class Kalici
    {
        private const BindingFlags Alanlar = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

        internal static object Klonla(object v) => v == null ? null : Oku(Yaz(v, typeof(object)), typeof(object));

        private static IEnumerable<FieldInfo> AlanlariAl(Type t)
        {
            for (; t != null && t != typeof(object); t = t.BaseType)
                foreach (var f in t.GetFields(Alanlar))
                    if (!f.IsNotSerialized && !typeof(Delegate).IsAssignableFrom(f.FieldType)) yield return f;
        }

        private static Type TurBul(string ad) => typeof(Kalici).Assembly.GetType(ad) ?? Type.GetType(ad, true);

        internal static JsonNode Yaz(object v, Type beyan)
        {
            if (v == null) return null;
            Type t = v.GetType();
            if (t != beyan && !(beyan.IsGenericType && beyan.GetGenericTypeDefinition() == typeof(Nullable<>)))
                return new JsonObject { ["$t"] = t.Assembly == typeof(Kalici).Assembly ? t.FullName : t.AssemblyQualifiedName, ["v"] = Yaz(v, t) };
            switch (v)
            {
                case string s: return JsonValue.Create(s);
                case bool b: return JsonValue.Create(b);
                case Enum e: return JsonValue.Create((double)Convert.ToInt64(e));
                case var _ when t.IsPrimitive: return JsonValue.Create(Convert.ToDouble(v));
                case System.Collections.IDictionary d:
                    var argumanlar = t.GetGenericArguments();
                    var ciftler = new JsonArray();
                    foreach (System.Collections.DictionaryEntry de in d) ciftler.Add(new JsonArray(Yaz(de.Key, argumanlar[0]), Yaz(de.Value, argumanlar[1])));
                    return ciftler;
                case System.Collections.IEnumerable liste:
                    Type oge = t.IsArray ? t.GetElementType() : t.GetGenericArguments()[0];
                    var dizi = new JsonArray();
                    foreach (var x in liste) dizi.Add(Yaz(x, oge));
                    return dizi;
            }
            var nesne = new JsonObject();
            foreach (var f in AlanlariAl(t))
                nesne[f.DeclaringType.Name + "." + f.Name] = Yaz(f.GetValue(v), f.FieldType);
            return nesne;
        }

        internal static object Oku(JsonNode n, Type beyan)
        {
            if (n == null) return null;
            if (n is JsonObject etiket && etiket.ContainsKey("$t"))
                return Oku(etiket["v"], TurBul((string)etiket["$t"]));
            Type t = Nullable.GetUnderlyingType(beyan) ?? beyan;
            if (t == typeof(string)) return (string)n;
            if (t == typeof(bool)) return (bool)n;
            if (t.IsEnum) return Enum.ToObject(t, (long)(double)n);
            if (t.IsPrimitive) return Convert.ChangeType((double)n, t);
            if (t.IsArray)
            {
                var kaynak = (JsonArray)n;
                var a = Array.CreateInstance(t.GetElementType(), kaynak.Count);
                for (int i = 0; i < kaynak.Count; i++) a.SetValue(Oku(kaynak[i], t.GetElementType()), i);
                return a;
            }
            if (typeof(System.Collections.IDictionary).IsAssignableFrom(t))
            {
                var d = (System.Collections.IDictionary)Activator.CreateInstance(t);
                var arg = t.GetGenericArguments();
                foreach (JsonArray cift in (JsonArray)n) d[Oku(cift[0], arg[0])] = Oku(cift[1], arg[1]);
                return d;
            }
            if (t.IsGenericType && n is JsonArray ogeler)
            {
                object c = Activator.CreateInstance(t);
                var ekle = t.GetMethod("Add");
                foreach (var x in ogeler) ekle.Invoke(c, new[] { Oku(x, t.GetGenericArguments()[0]) });
                return c;
            }
            object o = RuntimeHelpers.GetUninitializedObject(t);
            var nesne = (JsonObject)n;
            foreach (var f in AlanlariAl(t))
                if (nesne.TryGetPropertyValue(f.DeclaringType.Name + "." + f.Name, out var deger))
                    f.SetValue(o, Oku(deger, f.FieldType));
            return o;
        }

        internal static void Kaydet(Document doc, string yol)
        {
            var kok = new JsonObject
            {
                ["bicim"] = "revit-stand-in-project",
                ["sonrakiId"] = doc.sonrakiId,
                ["elemanlar"] = new JsonArray(doc.Elemanlar.Values.OrderBy(e => e.id.Value).Select(e => Yaz(e, typeof(object))).ToArray()),
            };
            File.WriteAllText(yol, kok.ToJsonString());
        }

        /// <summary>
        /// This loader accepts only the stub's own JSON. A real Revit .rvt file is a binary
        /// compound file, so it fails the format check here and throws "not a project file". Revit
        /// itself opens such files.
        /// </summary>
        internal static void Yukle(Document doc, string yol)
        {
            JsonNode kok;
            try { kok = JsonNode.Parse(File.ReadAllText(yol)); }
            catch (System.Text.Json.JsonException) { kok = null; }
            if (kok is not JsonObject || (string)kok["bicim"] != "revit-stand-in-project")
                throw new Autodesk.Revit.Exceptions.FileArgumentNotFoundException("The file is not a project file: " + yol);
            doc.sonrakiId = (long)kok["sonrakiId"];
            doc.Elemanlar.Clear();
            foreach (var n in (JsonArray)kok["elemanlar"])
            {
                var e = (Element)Oku(n, typeof(object));
                e.belge = doc;
                doc.Elemanlar[e.id.Value] = e;
            }
        }
    }
}

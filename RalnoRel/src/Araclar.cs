/*
 * Registers the assistant's tools in a table keyed by tool name, builds the JSON input schema for
 * each one, and dispatches calls to them. Both Tanimlar and Cagir first call Hazirla, which fills
 * the table through six registration groups. Each group calls Kaydet, which stores a descriptor
 * (name, title, description, schema, annotations) next to the handler delegate. Cagir looks up the
 * handler and builds a Baglam from the application and the arguments. It refuses to run without an
 * open document unless the tool opts out, then wraps the result as content with isError false and
 * turns exceptions into isError results. Shared helpers compute bounding-box centres, read
 * unit-converted vectors, set and find parameters, and find or create materials.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;

namespace RalnoRel;

/// <summary>MCP araçları — Revit projesini doğrudan kontrol eder.</summary>
public static partial class Araclar
{
    /// <summary>
    /// Turkish instruction text for the assistant. It covers project units, calling proje_bilgisi
    /// first, the convention that empty id lists mean the current selection, "Family: Type" naming,
    /// and the unit helpers for free-form code.
    /// </summary>
    public const string Talimatlar =
        "Bridedex Astra MCP, açık Revit projesini doğrudan kontrol eder.\n" +
        "- Uzunluklar projenin KENDİ uzunluk biriminde verilir ve döner (Proje Birimleri; metrik şablonda " +
        "genelde mm). Birimi `proje_bilgisi` veya `baglanti_testi` söyler; tüm yanıtlarda `birim` alanı vardır. " +
        "Açılar derecedir.\n" +
        "- İşe `proje_bilgisi` ile başla: seviyeler, aktif görünüş ve birimler oradadır. Tipleri `tip_listesi` ile, " +
        "görünüşleri `gorunus_listesi` ile öğren; uydurma tip adı kullanma.\n" +
        "- Z ekseni yukarıdır. Konumlar [x, y] veya [x, y, z]; z verilmezse seviyenin kotu esas alınır.\n" +
        "- Elemanlara sayısal `id` ile başvurulur. `idler` boş bırakılırsa Revit'teki mevcut seçim kullanılır.\n" +
        "- Tipler \"Aile: Tip\" (ör. \"Basic Wall: Generic - 200mm\"), yalnızca tip adı veya id ile verilebilir.\n" +
        "- Kapı/pencere için önce duvar oluştur, sonra `kapi_pencere_ekle` ile duvara yerleştir. Odalar kapalı " +
        "duvarlar içinde `oda_olustur` ile oluşur.\n" +
        "- Hazır araç yetmezse `csharp_calistir` kullan (Revit API, C#). Revit içeride feet kullanır; kodda " +
        "`ic(...)`/`dis(...)` yardımcılarıyla proje birimine çevir.\n" +
        "- Değişikliği görmek için `gorunum_goruntusu` al. Hatalı işlemi `geri_al` ile geri al. Her araç tek " +
        "bir Undo adımıdır.\n" +
        "- Kullanıcıyla Türkçe konuş.";

    /// <summary>
    /// Guards Hazirla so that the registration groups run once and later calls return straight
    /// away.
    /// </summary>
    private static bool hazir;

    /// <summary>
    /// Schema description text listing the accepted category keywords, with Revit category names
    /// and BuiltInCategory names as alternatives.
    /// </summary>
    private const string KategoriAciklama =
        "Kategori: duvar, doseme, tavan, cati, kapi, pencere, kolon, tasiyici_kolon, kiris, temel, mobilya, " +
        "dolap, genel_model, merdiven, korkuluk, oda, seviye, aks, antet, yazi, aydinlatma, vitrifiye, " +
        "ozel_ekipman, bitki, otopark, giydirme_panel... Revit kategori adı (ör. \"Walls\") veya BuiltInCategory " +
        "adı (ör. \"OST_Furniture\") da olur.";

    /// <summary>
    /// Tool registry keyed by tool name. Kaydet assigns by key, so a second registration under the
    /// same name replaces the first.
    /// </summary>
    private static readonly Dictionary<string, Arac> araclar = new Dictionary<string, Arac>();

    /// <summary>Kayıtlı bir araç: MCP tanımı, işleyicisi ve açık belge gerekip gerekmediği.</summary>
    private class Arac
    {
        public JNesne Tanim;
        public Func<Baglam, object> Islev;
        public bool BelgeGerekmez;
    }

    /// <summary>KategoriAciklama'daki Türkçe anahtar kelimeler → yerleşik kategori.</summary>
    private static readonly Dictionary<string, BuiltInCategory> kategoriAdlari = new Dictionary<string, BuiltInCategory>(StringComparer.OrdinalIgnoreCase)
    {
        ["duvar"] = BuiltInCategory.OST_Walls, ["doseme"] = BuiltInCategory.OST_Floors, ["tavan"] = BuiltInCategory.OST_Ceilings,
        ["cati"] = BuiltInCategory.OST_Roofs, ["kapi"] = BuiltInCategory.OST_Doors, ["pencere"] = BuiltInCategory.OST_Windows,
        ["kolon"] = BuiltInCategory.OST_Columns, ["tasiyici_kolon"] = BuiltInCategory.OST_StructuralColumns,
        ["kiris"] = BuiltInCategory.OST_StructuralFraming, ["temel"] = BuiltInCategory.OST_StructuralFoundation,
        ["mobilya"] = BuiltInCategory.OST_Furniture, ["dolap"] = BuiltInCategory.OST_Casework,
        ["genel_model"] = BuiltInCategory.OST_GenericModel, ["merdiven"] = BuiltInCategory.OST_Stairs,
        ["korkuluk"] = BuiltInCategory.OST_StairsRailing, ["oda"] = BuiltInCategory.OST_Rooms,
        ["seviye"] = BuiltInCategory.OST_Levels, ["aks"] = BuiltInCategory.OST_Grids, ["antet"] = BuiltInCategory.OST_TitleBlocks,
        ["yazi"] = BuiltInCategory.OST_TextNotes, ["aydinlatma"] = BuiltInCategory.OST_LightingFixtures,
        ["vitrifiye"] = BuiltInCategory.OST_PlumbingFixtures, ["ozel_ekipman"] = BuiltInCategory.OST_SpecialityEquipment,
        ["bitki"] = BuiltInCategory.OST_Planting, ["otopark"] = BuiltInCategory.OST_Parking,
        ["giydirme_panel"] = BuiltInCategory.OST_CurtainWallPanels,
    };

    private static void Hazirla()
    {
        if (hazir) return;
        // The flag is set before the groups run, so a repeated or nested call returns early
        // instead of registering again.
        hazir = true;
        TanimaAraclari();
        ModellemeAraclari();
        DuzenlemeAraclari();
        GorunusAraclari();
        VeriAraclari();
        DosyaAraclari();
    }

    /// <summary>Araç listesini döndürür (tools/list).</summary>
    public static List<object> Tanimlar()
    {
        Hazirla();
        // Only the descriptors are exposed for listing. The handler delegates stay in the registry
        // for Cagir.
        return araclar.Values.Select(a => (object)a.Tanim).ToList();
    }

    // ---------------------------------------------------------------- şema yardımcıları

    private static JNesne T(string tur, string aciklama = null)
    {
        // Minimal schema node. When the description is null, the key is left out entirely rather
        // than set to null.
        JNesne n = new JNesne { ["type"] = tur };
        if (aciklama != null) n["description"] = aciklama;
        return n;
    }

    /// <summary>
    /// Point schema of two or three numbers. Callers omit z to mean the level elevation, as the
    /// instruction text says.
    /// </summary>
    private static JNesne Nokta(string aciklama = "[x, y] veya [x, y, z] (proje birimi)")
        => new JNesne
        {
            ["type"] = "array",
            ["items"] = T("number"),
            ["minItems"] = 2,
            ["maxItems"] = 3,
            ["description"] = aciklama,
        };

    /// <summary>
    /// Each item uses the fixed point description, whatever description is passed for the list
    /// itself.
    /// </summary>
    private static JNesne Noktalar(string aciklama)
        => new JNesne { ["type"] = "array", ["items"] = Nokta("[x, y] veya [x, y, z] (proje birimi)"), ["description"] = aciklama };

    /// <summary>
    /// Integer id list. An empty list is allowed, and the description tells the caller it then
    /// means the current selection.
    /// </summary>
    private static JNesne Idler(string aciklama = "Eleman id'leri. Boş bırakılırsa Revit'teki mevcut seçim kullanılır.")
        => new JNesne { ["type"] = "array", ["items"] = T("integer"), ["description"] = aciklama };

    /// <summary>
    /// Colour schema of exactly three integers, each between 0 and 255.
    /// </summary>
    private static JNesne Renk()
        => new JNesne
        {
            ["type"] = "array",
            ["items"] = new JNesne { ["type"] = "integer", ["minimum"] = 0, ["maximum"] = 255 },
            ["minItems"] = 3,
            ["maxItems"] = 3,
            ["description"] = "[R, G, B] 0-255",
        };

    /// <summary>
    /// String schema restricted to the given values, kept in the order passed.
    /// </summary>
    private static JNesne Secenek(string aciklama, params string[] degerler)
        => new JNesne { ["type"] = "string", ["enum"] = degerler.Cast<object>().ToList(), ["description"] = aciklama };

    /// <summary>
    /// Turns (name, schema) pairs into the "properties" object of an input schema.
    /// </summary>
    private static JNesne Ozellik(params (string Ad, JNesne Sema)[] ogeler)
    {
        JNesne o = new JNesne();
        foreach ((string ad, JNesne sema) in ogeler) o[ad] = sema;
        return o;
    }

    private static void Kaydet(string ad, string baslik, string aciklama, JNesne ozellikler,
        string[] gerekli, Func<Baglam, object> islev, bool saltOkunur = false, bool yikici = false,
        bool belgeGerekmez = false)
    {
        // A null property set becomes an empty object and a null required list becomes an empty
        // list, so every schema keeps the same shape. openWorldHint is always false, and the title
        // is repeated inside the annotations.
        araclar[ad] = new Arac
        {
            Tanim = new JNesne
            {
                ["name"] = ad,
                ["title"] = baslik,
                ["description"] = aciklama,
                ["inputSchema"] = new JNesne
                {
                    ["type"] = "object",
                    ["properties"] = ozellikler ?? new JNesne(),
                    ["required"] = (gerekli ?? Array.Empty<string>()).Cast<object>().ToList(),
                },
                ["annotations"] = new JNesne
                {
                    ["title"] = baslik,
                    ["readOnlyHint"] = saltOkunur,
                    ["destructiveHint"] = yikici,
                    ["openWorldHint"] = false,
                },
            },
            Islev = islev,
            BelgeGerekmez = belgeGerekmez,
        };
    }

    // ---------------------------------------------------------------- çağrı

    /// <summary>tools/call — (content dizisi, isError) JSON'u döndürür.</summary>
    public static JNesne Cagir(UIApplication uygulama, string ad, JNesne argumanlar)
    {
        // Registration is ensured here too, so a call works even if the tool list was never
        // requested.
        Hazirla();
        // An unknown tool name comes back as an error result rather than as an exception.
        if (!araclar.TryGetValue(ad, out Arac arac))
            return HataSonucu("Bilinmeyen araç: " + ad);

        try
        {
            Baglam b = new Baglam(uygulama, argumanlar);
            // Among the tools registered in this file, only proje_ac sets BelgeGerekmez, so it
            // alone can run with no document open.
            if (!arac.BelgeGerekmez && b.Doc == null)
                throw new AracHatasi("Revit'te açık bir proje yok. Önce bir proje açın (veya `proje_ac` aracını kullanın).");
            object sonuc = arac.Islev(b);

            List<object> icerik;
            // A handler that returns Icerik supplies the whole content list itself. Collected
            // Revit warnings are not attached in that case.
            if (sonuc is Icerik ic)
                icerik = ic;
            else
            {
                // Warnings are attached only to JNesne results, with duplicates removed. Other
                // result types drop them.
                if (sonuc is JNesne on && b.Uyarilar.Count > 0)
                    on["revit_uyarilari"] = b.Uyarilar.Distinct().Cast<object>().ToList();
                // Any other result becomes a single text block: a string is sent as-is, anything
                // else is serialized.
                icerik = new List<object> { MetinIcerik(sonuc) };
            }
            return new JNesne { ["content"] = icerik, ["isError"] = false };
        }
        catch (AracHatasi e)
        {
            // AracHatasi messages are written for the user and are passed through unchanged.
            return HataSonucu(e.Message);
        }
        catch (Autodesk.Revit.Exceptions.ApplicationException e)
        {
            // Revit API exceptions are prefixed with "Revit: " so the caller can tell them apart
            // from tool errors.
            return HataSonucu("Revit: " + e.Message);
        }
        catch (Exception e)
        {
            // Other exceptions report the inner exception when there is one. The text holds the
            // exception type name, the message and the first four stack-trace lines, trimmed.
            Exception asil = e.InnerException ?? e;
            string iz = string.Join("\n", (asil.StackTrace ?? "").Split('\n').Take(4).Select(s => s.Trim()));
            return HataSonucu(asil.GetType().Name + ": " + asil.Message + "\n" + iz);
        }
    }

    /// <summary>
    /// Error result shaped like a successful one: a single text block, but with isError true.
    /// </summary>
    public static JNesne HataSonucu(string mesaj)
        => new JNesne
        {
            ["content"] = new List<object> { new JNesne { ["type"] = "text", ["text"] = mesaj } },
            ["isError"] = true,
        };

    /// <summary>
    /// A string is used directly. Any other value is serialized with Json.Yaz.
    /// </summary>
    private static JNesne MetinIcerik(object veri)
        => new JNesne { ["type"] = "text", ["text"] = veri is string s ? s : Json.Yaz(veri, true) };

    // ---------------------------------------------------------------- dosya ve proje

    private static void DosyaAraclari()
    {
        // yol is required. The file-versus-folder handling happens in the Baglam handler.
        Kaydet("aile_yukle", "Aile yükle",
            "Diskteki bir Revit aile dosyasını (.rfa) projeye yükler ve tiplerini döndürür. Klasör verilirse " +
            "içindeki tüm .rfa dosyaları yüklenir.",
            Ozellik(
                ("yol", T("string", ".rfa dosyası veya klasör yolu"))),
            new[] { "yol" }, b => b.AileYukle());

        // No required arguments. Without yol the project is saved in place.
        Kaydet("proje_kaydet", "Projeyi kaydet",
            "Projeyi kaydeder. `yol` verilirse farklı kaydeder (.rvt).",
            Ozellik(
                ("yol", T("string", "Farklı kaydet yolu (isteğe bağlı)"))),
            null, b => b.ProjeKaydet());

        // belgeGerekmez lets this tool pass the open-document check in Cagir.
        Kaydet("proje_ac", "Proje aç",
            "Bir Revit projesini (.rvt) açar ve etkin yapar. `yeni: true` ile varsayılan şablondan yeni proje oluşturur.",
            Ozellik(
                ("yol", T("string", "Açılacak .rvt yolu")),
                ("yeni", T("boolean", "Yeni proje oluştur")),
                ("sablon", T("string", "Yeni proje için şablon (.rte) yolu (boşsa Revit'in varsayılan şablonu)"))),
            null, b => b.ProjeAc(), belgeGerekmez: true);

        // Marked read-only because exporting writes files but does not change the model. bicim is
        // required and limited to the three formats.
        Kaydet("disa_aktar", "Dışa aktar",
            "Projeyi veya görünüşleri dışa aktarır: ifc (tüm model), dwg / pdf (verilen görünüş ve paftalar; " +
            "boşsa aktif görünüş).",
            Ozellik(
                ("bicim", Secenek("Dosya biçimi", "ifc", "dwg", "pdf")),
                ("klasor", T("string", "Hedef klasör (boşsa Belgeler\\Bridedex Astra)")),
                ("ad", T("string", "Dosya adı (uzantısız)")),
                ("gorunusler", new JNesne { ["type"] = "array", ["items"] = T("string"), ["description"] = "dwg/pdf için görünüş/pafta id'leri veya adları" }),
                ("tek_dosya", T("boolean", "pdf: tüm görünüşleri tek dosyada birleştir (varsayılan true)"))),
            new[] { "bicim" }, b => b.DisaAktar(), saltOkunur: true);

        // ------------------------------------------------------ serbest kod (Revit API, C#)
        Kaydet("csharp_calistir", "C# çalıştır",
            "Revit API ile serbest C# kodu çalıştırır; hazır araçların yetmediği her iş için. Kod bir metodun " +
            "GÖVDESİDİR ve şu değişkenler hazırdır: `uiapp` (UIApplication), `uidoc` (UIDocument), " +
            "`doc` (Document), `app` (Application). Yardımcılar: `ic(x)` proje birimi→feet, `dis(f)` feet→proje " +
            "birimi, `yaz(obj)` çıktıya satır ekler, `secim()` seçili elemanlar. Kod otomatik olarak TEK bir " +
            "Transaction içinde çalışır (kendi Transaction'ını açma; salt okuma için `islem: false`). `return` ile " +
            "değer döndürebilirsin. using'ler hazır: System, System.Linq, System.Collections.Generic, " +
            "Autodesk.Revit.DB (+ .Architecture, .Structure), Autodesk.Revit.UI. Revit 2025/2026'da güncel C#; " +
            "Revit 2023/2024'te C# 5 sözdizimi kullan ($\"\" ve => özellikleri yok).",
            Ozellik(
                ("kod", T("string", "C# metot gövdesi")),
                ("islem", T("boolean", "Kodu bir Transaction içinde çalıştır (varsayılan true)"))),
            new[] { "kod" }, b => b.CSharp());
    }

    // ---------------------------------------------------------------- ortak yardımcılar

    /// <summary>Verilen elemanların sınırlayıcı kutularının merkezi (projenin iç birimi).</summary>
    private static XYZ Merkez(IEnumerable<Element> elemanlar)
    {
        // Running union of every element's box. It stays null until the first element that has a
        // box.
        BoundingBoxXYZ kutu = null;
        foreach (Element e in elemanlar)
        {
            // Passing a null view gives the model-space box. Elements without geometry return null
            // and are skipped.
            BoundingBoxXYZ k = e.get_BoundingBox(null);
            if (k == null) continue;
            // The first box is copied into a new object, so reassigning Min and Max later leaves
            // the element's own box untouched.
            if (kutu == null) { kutu = new BoundingBoxXYZ { Min = k.Min, Max = k.Max }; continue; }
            kutu.Min = new XYZ(Math.Min(kutu.Min.X, k.Min.X), Math.Min(kutu.Min.Y, k.Min.Y), Math.Min(kutu.Min.Z, k.Min.Z));
            kutu.Max = new XYZ(Math.Max(kutu.Max.X, k.Max.X), Math.Max(kutu.Max.Y, k.Max.Y), Math.Max(kutu.Max.Z, k.Max.Z));
        }
        // With no boxes the result is the origin. Example: boxes (0,0,0)–(2,2,2) and
        // (4,0,0)–(6,2,2) merge to (0,0,0)–(6,2,2), whose centre is (3,1,1).
        return kutu == null ? XYZ.Zero : (kutu.Min + kutu.Max) / 2;
    }

    private static XYZ Vektor(Baglam b, string ad)
    {
        // At least two items are needed. z defaults to 0, items after the third are ignored, and
        // each component goes through b.Ic into internal length.
        List<object> d = b.Liste(ad);
        if (d.Count < 2) throw new AracHatasi("`" + ad + "` [dx, dy] veya [dx, dy, dz] olmalı.");
        return new XYZ(
            b.Ic(Baglam.SayiCevir(d[0], ad)),
            b.Ic(Baglam.SayiCevir(d[1], ad)),
            d.Count > 2 ? b.Ic(Baglam.SayiCevir(d[2], ad)) : 0);
    }

    /// <summary>Parametre değerini ayarlar (sayılar proje biriminde verilir) ve yeni değeri döndürür.</summary>
    private static string ParametreAyarla(Baglam b, Parameter p, object deger)
    {
        // Read-only parameters are rejected before any conversion or write is attempted.
        if (p.IsReadOnly) throw new AracHatasi("\"" + p.Definition.Name + "\" salt okunur.");
        switch (p.StorageType)
        {
            case StorageType.String:
                // Invariant culture writes numbers such as 2.5 with a dot whatever the machine
                // locale is.
                p.Set(Convert.ToString(deger, System.Globalization.CultureInfo.InvariantCulture) ?? "");
                break;
            case StorageType.Integer:
                // A bool maps to 1 or 0. A double is rounded with Math.Round, so 2.6 gives 3 and
                // 2.5 gives 2 (banker's rounding).
                if (deger is bool yn) p.Set(yn ? 1 : 0);
                else if (deger is double dn) p.Set((int)Math.Round(dn));
                else
                {
                    // Text is tried in order: yes/no words (English and Turkish), then a plain
                    // integer, then Revit's own SetValueString parsing. A failure at the last step
                    // throws.
                    string metin = Convert.ToString(deger, System.Globalization.CultureInfo.InvariantCulture).Trim().ToLowerInvariant();
                    if (metin == "true" || metin == "evet" || metin == "yes") p.Set(1);
                    else if (metin == "false" || metin == "hayir" || metin == "hayır" || metin == "no") p.Set(0);
                    else if (int.TryParse(metin, out int n)) p.Set(n);
                    else if (!p.SetValueString(metin)) throw new AracHatasi("\"" + p.Definition.Name + "\" için geçersiz değer: " + metin);
                }
                break;
            case StorageType.Double:
                // A decimal comma is accepted, so "2,5" becomes 2.5 and is then treated as a
                // number. Text that is not a number goes to SetValueString, which applies units
                // itself, so the break skips the conversion below.
                string yazi = deger as string;
                if (yazi != null)
                {
                    if (double.TryParse(yazi.Replace(',', '.'), System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out double sayi))
                        deger = sayi;
                    else if (!p.SetValueString(yazi))
                        throw new AracHatasi("\"" + p.Definition.Name + "\" için değer okunamadı: " + yazi);
                    else break;
                }
                double d = Baglam.SayiCevir(deger, p.Definition.Name);
                // Proje biriminden döküman birimine çevir (ör. m² / mm² → feet²).
                ForgeTypeId tur = p.Definition.GetDataType();
                // Only measurable specs are converted, from the document's display unit for that
                // spec into internal units. Example: an area of 12 with square metres as the
                // display unit becomes about 129.17 square feet. Other doubles are stored
                // unchanged.
                if (tur != null && UnitUtils.IsMeasurableSpec(tur))
                {
                    ForgeTypeId birim = b.Doc.GetUnits().GetFormatOptions(tur).GetUnitTypeId();
                    d = UnitUtils.ConvertToInternalUnits(d, birim);
                }
                p.Set(d);
                break;
            case StorageType.ElementId:
                ElementId idDeger = null;
                // A numeric argument is used directly as the element id, truncated to a whole
                // number by the long cast.
                if (deger is double sayisal)
                {
                    idDeger = Kimlik.Yap((long)sayisal);
                }
                else
                {
                    string metin = Convert.ToString(deger, System.Globalization.CultureInfo.InvariantCulture);
                    // A numeric string is also treated as an id before any name lookup.
                    if (long.TryParse(metin, out long sayi)) idDeger = Kimlik.Yap(sayi);
                    else
                    {
                        // The name is searched in materials, then levels, then phases, then all
                        // element types, and the first match in that order wins. Types also match
                        // by their full "Family: Type" name. All comparisons ignore case.
                        Element eslesen = new FilteredElementCollector(b.Doc).OfClass(typeof(Material)).Cast<Element>()
                            .Concat(new FilteredElementCollector(b.Doc).OfClass(typeof(Level)).Cast<Element>())
                            .Concat(new FilteredElementCollector(b.Doc).OfClass(typeof(Phase)).Cast<Element>())
                            .Concat(new FilteredElementCollector(b.Doc).WhereElementIsElementType().Cast<Element>())
                            .FirstOrDefault(x => string.Equals(x.Name, metin, StringComparison.OrdinalIgnoreCase)
                                || (x is ElementType tt && string.Equals(TipTamAd(tt), metin, StringComparison.OrdinalIgnoreCase)));
                        if (eslesen == null) throw new AracHatasi("\"" + metin + "\" adlı malzeme/seviye/tip bulunamadı.");
                        idDeger = eslesen.Id;
                    }
                }
                p.Set(idDeger);
                break;
            default:
                // Any other storage type, such as None, cannot be set and raises an error.
                throw new AracHatasi("\"" + p.Definition.Name + "\" ayarlanamıyor.");
        }
        // Returns the value re-read from the parameter, so the caller sees what Revit actually
        // stored.
        return ParametreDegeri(b.Doc, p);
    }

    private static Parameter ParametreBul(Element e, string ad, bool zorunlu = true)
    {
        // An exact LookupParameter is tried first. If it fails, every parameter is scanned
        // case-insensitively and the first match is taken.
        Parameter p = e.LookupParameter(ad);
        if (p == null)
            foreach (Parameter q in e.Parameters)
                if (string.Equals(q.Definition?.Name, ad, StringComparison.OrdinalIgnoreCase)) { p = q; break; }
        if (p == null && zorunlu)
        {
            // The error lists up to 60 distinct parameter names, sorted, leaving out names that
            // start with an underscore, so the caller can pick a valid name.
            var mevcut = e.Parameters.Cast<Parameter>().Select(q => q.Definition?.Name).Where(n => n != null && !n.StartsWith("_")).Distinct().OrderBy(n => n).Take(60);
            throw new AracHatasi($"\"{ad}\" parametresi yok (eleman {Kimlik.Deger(e.Id)}). Mevcut parametreler: " + string.Join(", ", mevcut));
        }
        // When zorunlu is false, a missing parameter returns null instead of throwing.
        return p;
    }

    /// <summary>Malzemeyi isme göre bulur, yoksa oluşturur; renk/şeffaflık verilirse uygular.</summary>
    private static Material MalzemeBulVeyaOlustur(Baglam b, string ad, List<object> renk, double? seffaflik = null)
    {
        // Name matching ignores case, and the first match found is used.
        Material m = new FilteredElementCollector(b.Doc).OfClass(typeof(Material)).Cast<Material>()
            .FirstOrDefault(x => string.Equals(x.Name, ad, StringComparison.OrdinalIgnoreCase));
        bool yeni = m == null;
        // Material.Create returns an id, so the element is fetched to get the Material itself.
        if (m == null) m = b.Doc.GetElement(Material.Create(b.Doc, ad)) as Material;
        // A colour list that does not have exactly three items is ignored. The colour is applied
        // as both the shading colour and the surface foreground pattern colour.
        if (renk.Count == 3)
        {
            Autodesk.Revit.DB.Color c = new Autodesk.Revit.DB.Color(
                (byte)Baglam.SayiCevir(renk[0], "renk"), (byte)Baglam.SayiCevir(renk[1], "renk"), (byte)Baglam.SayiCevir(renk[2], "renk"));
            m.Color = c;
            m.SurfaceForegroundPatternColor = c;
        }
        // Transparency is rounded and clamped to 0–100. For example, 33.6 becomes 34, 120 becomes
        // 100 and -5 becomes 0.
        if (seffaflik != null) m.Transparency = Math.Max(0, Math.Min(100, (int)Math.Round(seffaflik.Value)));
        // This note reaches the caller through revit_uyarilari when the tool returns a JNesne.
        if (yeni) b.Uyarilar.Add("\"" + ad + "\" malzemesi oluşturuldu.");
        return m;
    }

    /// <summary>Projedeki standart katı dolgu desenini döndürür.</summary>
    private static ElementId SolidDolguDeseni(Document doc)
        => new FilteredElementCollector(doc).OfClass(typeof(FillPatternElement)).Cast<FillPatternElement>()
            .FirstOrDefault(f => f.GetFillPattern().IsSolidFill)?.Id ?? ElementId.InvalidElementId;
}

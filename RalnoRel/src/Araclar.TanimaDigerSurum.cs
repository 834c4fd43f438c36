/*
 * Registers read-only Revit inspection tools and the helpers they share. Each tool is registered
 * through Kaydet with a key, a title, a description, an argument schema, an optional list of
 * required arguments, a delegate and three flags. The delegate reads the open document through the
 * Baglam context and returns a JNesne result. The tools cover connection and project summaries,
 * the current selection, element details and search, loaded types and materials, views and
 * warnings. The helpers resolve category names, format parameter values the way Revit displays
 * them, and map view types to short keys used both for filtering and for output.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Architecture;
using Autodesk.Revit.DB.Structure;
using Autodesk.Revit.UI;

namespace RalnoRel
{
    public static partial class Araclar
    {
        // ---------- yardımcılar ----------

        private static string HarfAdi(int i)
        {
            // Builds spreadsheet-style column letters from a zero-based index. Incrementing first
            // and then subtracting one inside the loop makes this bijective base 26, with no zero
            // digit. Traces: 0 gives "A", 25 gives "Z", and 26 gives "AA" (26 yields 'A' with
            // quotient 1, then 1 becomes 0 and yields another 'A'). A negative index skips the
            // loop and returns an empty string.
            string s = "";
            i += 1;
            for (; i > 0; i /= 26)
            {
                i -= 1;
                s = (char)('A' + i % 26) + s;
            }
            return s;
        }

        private static BuiltInCategory KategoriBul(Baglam b, string ad)
        {
            // Resolution is tried in a fixed order. First comes the kategoriAdlari table, then a
            // case-insensitive enum name, then the name with "OST_" prefixed, and last the
            // document's own category names. The first match wins, so a table entry overrides an
            // enum name that reads the same.
            if (string.IsNullOrWhiteSpace(ad)) throw new AracHatasi("`kategori` gerekli.");
            ad = ad.Trim();
            BuiltInCategory bic;
            if (kategoriAdlari.TryGetValue(ad, out bic)) return bic;
            // Enum.TryParse also accepts numeric strings and undefined values. The IsDefined check
            // keeps only values that name a real BuiltInCategory member.
            if (Enum.TryParse(ad, true, out bic) && Enum.IsDefined(typeof(BuiltInCategory), bic)) return bic;
            // Lets callers omit the prefix, so "Walls" resolves the same as "OST_Walls".
            if (Enum.TryParse("OST_" + ad, true, out bic) && Enum.IsDefined(typeof(BuiltInCategory), bic)) return bic;

            // Revit'teki kategori adıyla karşılaştır
            foreach (Category c in b.Doc.Settings.Categories)
            {
                // Display names depend on the Revit language, so this step handles localized
                // names. A matching category that has no built-in counterpart is skipped and the
                // search continues.
                if (string.Equals(c.Name, ad, StringComparison.OrdinalIgnoreCase))
                {
                    BuiltInCategory? k = Kimlik.Kategori(c);
                    if (k.HasValue) return k.Value;
                }
            }
            // Reached only when every lookup fails. The message appends the shared category help
            // text, so the caller sees which names are accepted.
            throw new AracHatasi("Kategori tanınmadı: \"" + ad + "\". " + KategoriAciklama);
        }

        private static string TipTamAd(ElementType t)
        {
            // Types with an empty family name, such as some system types, show only their own
            // name. Otherwise the result is "Family: Type". The type searches below match against
            // this combined text.
            return string.IsNullOrEmpty(t.FamilyName) ? t.Name : (t.FamilyName + ": " + t.Name);
        }

        /// <summary>Parametreyi Revit'in gösterdiği biçimde okur: seçim listeleri metin olarak, sayılar birimiyle.</summary>
        private static string ParametreDegeri(Document doc, Parameter p)
        {
            // A missing parameter and a parameter with no value both give null, so callers can
            // treat them alike.
            if (p == null || !p.HasValue) return null;
            switch (p.StorageType)
            {
                case StorageType.String:
                    return p.AsString();
                case StorageType.ElementId:
                    // Reference parameters show the referenced element's name, for example a level
                    // or material name, instead of a numeric id.
                    ElementId eid = p.AsElementId();
                    if (eid == ElementId.InvalidElementId) return null;
                    Element e = doc.GetElement(eid);
                    // If the id points to no element in this document, the result falls back to
                    // Revit's own display text.
                    return e != null ? e.Name : p.AsValueString();
                default:
                    // AsValueString applies project units and formatting. When it returns null,
                    // the raw integer or raw internal double is used, written in invariant culture
                    // so the decimal separator is always a dot.
                    string s = p.AsValueString();
                    if (s == null) s = p.StorageType == StorageType.Integer
                        ? p.AsInteger().ToString() : p.AsDouble().ToString(CultureInfo.InvariantCulture);
                    return s;
            }
        }

        private static JNesne Parametreler(Document doc, Element e)
        {
            JNesne ham = new JNesne();
            foreach (Parameter p in e.Parameters)
            {
                // Parameters with no definition name are dropped. When two parameters share a
                // name, the first one enumerated is kept and later ones are ignored.
                string ad = p.Definition?.Name;
                if (string.IsNullOrEmpty(ad) || ham.ContainsKey(ad)) continue;
                ham[ad] = ParametreDegeri(doc, p);
            }
            // A second object is filled from the case-insensitive, culture-aware sort, so its keys
            // are inserted in alphabetical order.
            JNesne sirali = new JNesne();
            foreach (var kv in ham.OrderBy(x => x.Key, StringComparer.CurrentCultureIgnoreCase))
                sirali[kv.Key] = kv.Value;
            return sirali;
        }

        // =========================================================================
        // Araçlar
        // =========================================================================
        private static void TanimaAraclari()
        {
            // Besides the application data, project fields are added only when a document is open;
            // otherwise "proje" is set to null. It reports the version name with its build in
            // parentheses, and the UI language as the enum name.
            Kaydet("baglanti_testi", "Bağlantı testi",
                "Revit bağlantısını sınar; Revit sürümünü, açık projeyi ve proje uzunluk birimini döndürür.",
                null, null, delegate (Baglam b)
                {
                    Autodesk.Revit.ApplicationServices.Application app = b.Uyg.Application;
                    JNesne r = new JNesne();
                    r["durum"] = "bağlı";
                    r["eklenti"] = "Bridedex Astra MCP 1.0.0";
                    r["revit"] = app.VersionName + " (" + app.VersionBuild + ")";
                    r["dil"] = app.Language.ToString();
                    if (b.Doc != null)
                    {
                        r["proje"] = b.Doc.Title;
                        r["birim"] = b.Birim;
                        r["aile_dosyasi"] = b.Doc.IsFamilyDocument;
                    }
                    else r["proje"] = null;
                    return r;
                }, true, false, true);

            // ---- proje oku ----
            Kaydet("proje_bilgisi", "Proje bilgisi",
                "Açık Revit projesinin özeti: birimler, seviyeler (kotlarıyla), aktif görünüş, kategori bazında eleman sayıları, " +
                "proje bilgileri ve uyarı sayısı. İşe bununla başla.",
                null, null, delegate (Baglam b)
                {
                    Document doc = b.Doc;
                    // Levels are sorted bottom to top by elevation. Each elevation passes through
                    // b.Dis before output.
                    List<object> seviyeler = new FilteredElementCollector(doc).OfClass(typeof(Level)).Cast<Level>()
                        .OrderBy(l => l.Elevation)
                        .Select(l => (object)new JNesne { ["id"] = Kimlik.Deger(l.Id), ["ad"] = l.Name, ["kot"] = b.Dis(l.Elevation) })
                        .ToList();
                    // Counts instances whose category is a model category, plus spatial elements
                    // such as rooms and areas, while excluding views. They are grouped by category
                    // display name and only the 30 largest groups are kept.
                    var sayilar = new FilteredElementCollector(doc).WhereElementIsNotElementType()
                        .Where(e => e.Category != null
                                    && (e.Category.CategoryType == CategoryType.Model || e is SpatialElement)
                                    && !(e is View))
                        .GroupBy(e => e.Category.Name)
                        .OrderByDescending(g => g.Count())
                        .Take(30);
                    JNesne sayiNesnesi = new JNesne();
                    foreach (var g in sayilar) sayiNesnesi[g.Key] = g.Count();

                    View active = b.UiDoc.ActiveView;
                    ProjectInfo pk = doc.ProjectInformation;
                    JNesne r = new JNesne();
                    r["ad"] = doc.Title;
                    // An unsaved document has an empty path, which is reported as null rather than
                    // as an empty string.
                    r["yol"] = string.IsNullOrEmpty(doc.PathName) ? (object)null : doc.PathName;
                    r["revit"] = b.Uyg.Application.VersionName;
                    r["birim"] = b.Birim;
                    r["birimler"] = new JNesne { ["uzunluk"] = b.Birim, ["alan"] = Birimler.Sembol(b.AlanBirimi),
                                                 ["hacim"] = Birimler.Sembol(b.HacimBirimi), ["aci"] = "derece" };
                    r["seviyeler"] = seviyeler;
                    // ActiveView can be null, for example when no view is open, so the view block
                    // becomes null instead of throwing.
                    r["aktif_gorunus"] = active == null ? null : new JNesne
                    {
                        ["id"] = Kimlik.Deger(active.Id), ["ad"] = active.Name,
                        ["tur"] = active.ViewType.ToString(), ["seviye"] = active.GenLevel?.Name,
                    };
                    r["aks_sayisi"] = new FilteredElementCollector(doc).OfClass(typeof(Grid)).GetElementCount();
                    r["eleman_sayilari"] = sayiNesnesi;
                    r["secili"] = b.UiDoc.Selection.GetElementIds().Count;
                    r["uyari_sayisi"] = doc.GetWarnings().Count;
                    r["paylasimli"] = doc.IsWorkshared;
                    // Project information fields are added only when the document provides a
                    // ProjectInformation element.
                    if (pk != null) r["proje_bilgileri"] = new JNesne
                    {
                        ["ad"] = pk.Name, ["numara"] = pk.Number, ["isveren"] = pk.ClientName,
                        ["adres"] = pk.Address, ["durum"] = pk.Status,
                    };
                    return r;
                }, true, false, false);

            Kaydet("secili_elemanlar", "Seçili elemanlar",
                "Revit'te şu an seçili elemanları listeler (id, kategori, aile, tip, seviye, konum).",
                null, null, delegate (Baglam b)
                {
                    // "sayi" reports the full selection size. The list holds at most the first 200
                    // ids, minus any that no longer resolve to an element, so it can be shorter
                    // than the count.
                    var ids = b.UiDoc.Selection.GetElementIds();
                    var liste = ids.Take(200).Select(id => b.Doc.GetElement(id)).Where(e => e != null)
                                   .Select(e => (object)b.Ozet(e)).ToList();
                    return new JNesne { ["birim"] = b.Birim, ["sayi"] = ids.Count, ["elemanlar"] = liste };
                }, true, false, false);

            // ---- eleman oku ----
            Kaydet("eleman_bilgisi", "Eleman bilgisi",
                "Elemanların ayrıntısı: kategori, aile/tip, seviye, konum, sınır kutusu, alan/hacim ve tüm parametre değerleri (Revit'in gösterdiği biçimde).",
                Ozellik(("idler", Idler("Eleman id'leri. Boş bırakılırsa Revit'teki mevcut seçim kullanılır.")),
                        ("parametreler", T("boolean", "Örnek parametrelerini ekle (varsayılan true)")),
                        ("tip_parametreleri", T("boolean", "Tip parametrelerini de ekle (varsayılan false)"))),
                null, delegate (Baglam b)
                {
                    Document doc = b.Doc;
                    // Instance parameters default to included and type parameters default to
                    // excluded, following the schema defaults.
                    bool param = b.Mantik("parametreler", true);
                    bool tipparam = b.Mantik("tip_parametreleri", false);
                    // Ids that resolve to no element are dropped before the KategoriSonuSiniri cap
                    // is applied, so the cap counts only real elements.
                    var liste = b.Idler("idler").Select(id => doc.GetElement(id)).Where(e => e != null)
                                .Take(KategoriSonuSiniri)
                                .Select(delegate (Element e)
                                {
                                    JNesne r = new JNesne();
                                    r["id"] = Kimlik.Deger(e.Id);
                                    r["tam_ad"] = b.Tanim(e);
                                    r["kategori"] = e.Category?.Name;
                                    // Compares the runtime type name exactly, so only objects
                                    // whose class is Category itself get a built-in category
                                    // lookup; subclasses are skipped.
                                    if (e.Category?.GetType().Name == "Category")
                                    {
                                        BuiltInCategory? k = Kimlik.Kategori(e.Category);
                                        if (k.HasValue) r["revit_kategori"] = k.ToString();
                                    }
                                    r["konum"] = Geometri.NoktaNesnesi(b, Geometri.MerkezNokta(e));
                                    // Olcu returns null when the parameter is missing or not a
                                    // double, so these measurements pass null on to the unit
                                    // converters instead of failing.
                                    if (e is Wall) r["uzunluk"] = b.Uzunluk(Olcu(e, BuiltInParameter.CURVE_ELEM_LENGTH));
                                    if (e is Floor) { r["alan"] = b.Alan(Olcu(e, BuiltInParameter.HOST_AREA_COMPUTED)); r["kalinlik"] = b.Uzunluk(Olcu(e, BuiltInParameter.FLOOR_ATTR_THICKNESS_PARAM)); }
                                    // Room area, volume and perimeter come from the Room
                                    // properties in internal units. They pass through the same
                                    // area, volume and length converters as the wall and floor
                                    // values.
                                    if (e is Room) { var rm = (Room)e; r["alan"] = b.Alan(rm.Area); r["hacim"] = b.Hacim(rm.Volume); r["cevre"] = b.Uzunluk(rm.Perimeter); r["no"] = rm.Number; }
                                    if (e is Autodesk.Revit.DB.Architecture.RoomTag || e is IndependentTag) r["etiketlenen_id"] = Kimlik.Deger(b.EtiketlenenId(e));
                                    if (param) r["parametreler"] = Parametreler(doc, e);
                                    if (tipparam)
                                    {
                                        // GetTypeId on an untyped element yields an id that
                                        // resolves to nothing. The cast then gives null and the
                                        // type block is left out.
                                        ElementType et_ = doc.GetElement(e.GetTypeId()) as ElementType;
                                        if (et_ != null) r["tip_parametreleri"] = Parametreler(doc, et_);
                                    }
                                    return (object)r;
                                }).ToList();
                    return new JNesne { ["birim"] = b.Birim, ["elemanlar"] = liste };
                }, true, false, false);

            Kaydet("eleman_bul", "Eleman bul",
                "Projede eleman arar: kategori, tip, seviye, ad veya parametre değerine göre. Sonuç id listesi diğer araçlarda kullanılır.",
                Ozellik(("kategori", T("string", KategoriAciklama)),
                        ("tip", T("string", "Tip adı veya \"Aile: Tip\" (içerir)")),
                        ("seviye", T("string", "Seviye adı")),
                        ("ad_icerir", T("string", "Eleman adında geçen metin")),
                        ("parametre", T("object", "Parametre filtreleri: {\"Comments\": \"A blok\"} — değer, Revit'in gösterdiği metinde geçmeli")),
                        ("aktif_gorunumde", T("boolean", "Yalnızca aktif görünüşte görünen elemanlar")),
                        ("limit", T("integer", "En fazla sonuç (varsayılan 100)"))),
                null, delegate (Baglam b)
                {
                    Document doc = b.Doc;
                    // When "aktif_gorunumde" is true, the collector is scoped to elements visible
                    // in the active view. Otherwise it scans the whole document.
                    FilteredElementCollector toplayici = b.Mantik("aktif_gorunumde", false)
                        ? new FilteredElementCollector(doc, b.UiDoc.ActiveView.Id)
                        : new FilteredElementCollector(doc);
                    toplayici = toplayici.WhereElementIsNotElementType();
                    // The category filter runs inside the collector. Everything after it is a LINQ
                    // filter that is evaluated lazily, element by element, when ToList runs.
                    if (b.Var("kategori")) toplayici = toplayici.OfCategory(KategoriBul(b, b.Metin("kategori")));
                    IEnumerable<Element> sorgu = toplayici.Where(e => e.Category != null);
                    if (b.Var("seviye"))
                    {
                        Level seviye = b.Seviye("seviye", false);
                        // The level is resolved once, outside the lambda. Elements match by
                        // comparing the id returned by TabanSeviyeninId with that level's id.
                        sorgu = sorgu.Where(e => TabanSeviyeninId(doc, e) == seviye.Id);
                    }
                    if (b.Var("tip"))
                    {
                        string tip = b.Metin("tip");
                        // Matching is a case-insensitive substring test on "Family: Type". For
                        // example, "Basic" matches any type in a family whose name contains it.
                        sorgu = sorgu.Where(e => doc.GetElement(e.GetTypeId()) is ElementType t && TipTamAd(t).IndexOf(tip, StringComparison.OrdinalIgnoreCase) >= 0);
                    }
                    if (b.Var("ad_icerir"))
                    {
                        string ad = b.Metin("ad_icerir");
                        sorgu = sorgu.Where(e => (e.Name ?? "").IndexOf(ad, StringComparison.OrdinalIgnoreCase) >= 0);
                    }
                    foreach (KeyValuePair<string, object> filtre in b.Nesne("parametre"))
                    {
                        // Declaring the key and value inside the loop gives each lambda its own
                        // copy, so stacking several parameter filters keeps each condition
                        // distinct.
                        string pad = filtre.Key;
                        // Non-string filter values are turned into invariant text, so a number 2.5
                        // is compared as "2.5" against the displayed value.
                        string deger = Convert.ToString(filtre.Value, CultureInfo.InvariantCulture);
                        // Every parameter filter must match (logical AND). Each test is a
                        // case-insensitive substring check on the text from ParametreDegeri.
                        sorgu = sorgu.Where(e => (ParametreDegeri(doc, e.LookupParameter(pad)) ?? "").IndexOf(deger, StringComparison.OrdinalIgnoreCase) >= 0);
                    }
                    // "toplam" and "idler" cover every match. Only the summaries are capped by
                    // "limit", which defaults to 100, so ids remain complete for use by other
                    // tools.
                    List<Element> bulunanlar = sorgu.ToList();
                    int limit = b.Tam("limit", 100);
                    return new JNesne
                    {
                        ["birim"] = b.Birim,
                        ["toplam"] = bulunanlar.Count,
                        ["idler"] = bulunanlar.Select(e => (object)Kimlik.Deger(e.Id)).ToList(),
                        ["elemanlar"] = bulunanlar.Take(limit).Select(e => (object)b.Ozet(e)).ToList(),
                    };
                }, true, false, false);

            Kaydet("tip_listesi", "Tip listesi",
                "Bir kategorideki yüklü tipleri listeler (duvar tipleri, kapı/pencere aileleri, mobilyalar, antetler...). "
                + "Ayrıca kategori \"malzeme\" malzemeleri, \"gorunus_tipi\" görünüş tiplerini, \"yazi_tipi\" yazı tiplerini listeler.",
                Ozellik(("kategori", T("string", KategoriAciklama + " Ayrıca: malzeme, gorunus_tipi, yazi_tipi.")),
                        ("ara", T("string", "Adında geçen metin (isteğe bağlı)"))),
                new[] { "kategori" },
                delegate (Baglam b)
                {
                    Document doc = b.Doc;
                    string kat = b.Metin("kategori");
                    string ara = b.Metin("ara");
                    IEnumerable<ElementType> tipler;

                    // These keywords are compared with ==, so the match is case-sensitive.
                    // "Malzeme" would not match here and would go to category resolution instead.
                    if (kat == "malzeme")
                    {
                        var malzemeler = new FilteredElementCollector(doc).OfClass(typeof(Material)).Cast<Material>()
                            .Where(m => ara == null || m.Name.IndexOf(ara, StringComparison.OrdinalIgnoreCase) >= 0)
                            .OrderBy(m => m.Name)
                            .Select(m => (object)new JNesne { ["id"] = Kimlik.Deger(m.Id), ["ad"] = m.Name, ["sinif"] = m.MaterialClass,
                                                              ["renk"] = m.Color.IsValid ? new List<object> { (int)m.Color.Red, (int)m.Color.Green, (int)m.Color.Blue } : (object)null,
                                                              ["seffaflik"] = m.Transparency })
                            .ToList();
                        // The count is the full number of filtered materials, while the list is
                        // capped at 400 entries.
                        return new JNesne { ["sayi"] = malzemeler.Count, ["malzemeler"] = malzemeler.Take(400).ToList() };
                    }
                    if (kat == "gorunus_tipi")
                    {
                        tipler = new FilteredElementCollector(doc).OfClass(typeof(ViewFamilyType)).Cast<ElementType>();
                    }
                    else if (kat == "yazi_tipi")
                    {
                        tipler = new FilteredElementCollector(doc).OfClass(typeof(TextNoteType)).Cast<ElementType>();
                    }
                    else
                    {
                        // Any other value is resolved as a category, and only element types in
                        // that category are listed. An unknown name throws the category error.
                        tipler = new FilteredElementCollector(doc).WhereElementIsElementType().OfCategory(KategoriBul(b, kat)).Cast<ElementType>();
                    }

                    // Types are sorted by family name and then type name. "sayi" gives the full
                    // count, while "tipler" is cut to 400 entries.
                    var liste = tipler
                        .Where(t => ara == null || TipTamAd(t).IndexOf(ara, StringComparison.OrdinalIgnoreCase) >= 0)
                        .OrderBy(t => t.FamilyName).ThenBy(t => t.Name)
                        .Select(t => (object)(new JNesne { ["id"] = Kimlik.Deger(t.Id), ["ad"] = TipTamAd(t) }))
                        .ToList();
                    return new JNesne { ["birim"] = b.Birim, ["sayi"] = liste.Count, ["tipler"] = liste.Take(400).ToList() };
                }, true, false, false);

            Kaydet("gorunus_listesi", "Görünüş listesi",
                "Projedeki görünüşleri (planlar, kesitler, 3B, çizelgeler) ve paftaları listeler. Şablonlar hariç.",
                Ozellik(("tur", Secenek("Filtre (varsayılan hepsi)", "hepsi", "plan", "tavan_plani", "3b", "kesit", "gorunus", "cizelge", "pafta", "cizim"))),
                null, delegate (Baglam b)
                {
                    string tur = b.Metin("tur", "hepsi");
                    // Templates and the internal, browser and undefined view kinds are excluded
                    // before the "tur" filter runs, so they never appear even under "hepsi".
                    var liste = new FilteredElementCollector(b.Doc).OfClass(typeof(View)).Cast<View>()
                        .Where(v => !v.IsTemplate && v.ViewType != ViewType.Internal && v.ViewType != ViewType.ProjectBrowser
                                    && v.ViewType != ViewType.SystemBrowser && v.ViewType != ViewType.Undefined)
                        .Where(v => tur == "hepsi" || GorunusTuru(v) == tur)
                        .OrderBy(v => v.ViewType.ToString()).ThenBy(v => v.Name)
                        .Select(delegate (View v)
                        {
                            JNesne d = new JNesne { ["id"] = Kimlik.Deger(v.Id), ["ad"] = v.Name, ["tur"] = GorunusTuru(v) };
                            if (v.GenLevel != null) d["seviye"] = v.GenLevel.Name;
                            ViewSheet pafta = v as ViewSheet;
                            // Only sheets get a sheet number. Only views tied to a level get a
                            // "seviye" entry.
                            if (pafta != null) d["numara"] = pafta.SheetNumber;
                            return (object)d;
                        })
                        .ToList();
                    View aktif = b.UiDoc.ActiveView;
                    // The active view id is reported separately from the list, which is capped at
                    // 500 while "sayi" keeps the full count.
                    return new JNesne { ["aktif"] = aktif == null ? null : (object)Kimlik.Deger(aktif.Id), ["sayi"] = liste.Count, ["gorunusler"] = liste.Take(500).ToList() };
                }, true, false, false);

            Kaydet("uyarilari_listele", "Uyarılar",
                "Projedeki Revit uyarılarını (çakışan duvarlar, aynı yerdeki elemanlar...) ilgili eleman id'leriyle listeler.",
                Ozellik(("limit", T("integer", "En fazla uyarı (varsayılan 50)"))),
                null, delegate (Baglam b)
                {
                    var uyarilar = b.Doc.GetWarnings();
                    // At most "limit" warnings are returned, with a default of 50. "sayi" still
                    // reports the total number of warnings.
                    var liste = uyarilar.Take(b.Tam("limit", 50))
                        .Select(u => (object)new JNesne
                        {
                            ["mesaj"] = u.GetDescriptionText(),
                            ["idler"] = b.IdListesi(u.GetFailingElements().Concat(u.GetAdditionalElements())),
                        }).ToList();
                    return new JNesne { ["sayi"] = uyarilar.Count, ["uyarilar"] = liste };
                }, true, false, false);
        }

        /// <summary>
        /// Maps view types to the short keys accepted by the "tur" option, folding related types
        /// together. For example, floor, structural and area plans all become "plan".
        /// </summary>
        private static string GorunusTuru(View v)
        {
            switch (v.ViewType)
            {
                case ViewType.FloorPlan:
                case ViewType.EngineeringPlan:
                case ViewType.AreaPlan:
                    return "plan";
                case ViewType.CeilingPlan: return "tavan_plani";
                case ViewType.ThreeD: return "3b";
                case ViewType.Section: return "kesit";
                case ViewType.Elevation: return "gorunus";
                case Autodesk.Revit.DB.ViewType.Schedule:
                case Autodesk.Revit.DB.ViewType.ColumnSchedule:
                case Autodesk.Revit.DB.ViewType.PanelSchedule:
                    return "cizelge";
                case ViewType.DrawingSheet: return "pafta";
                case Autodesk.Revit.DB.ViewType.Detail:
                case Autodesk.Revit.DB.ViewType.DraftingView:
                    return "cizim";
                // Unmapped types return their enum name. Those names are not among the "tur"
                // choices, so such views appear only when "hepsi" is used.
                default: return v.ViewType.ToString();
            }
        }

        /// <summary>Salt okunur bir ölçü parametresi (uzunluk, alan…) — yoksa null.</summary>
        private static double? Olcu(Element e, BuiltInParameter bip)
        {
            Parameter p = e.get_Parameter(bip);
            // Only double-stored parameters with a value are read. The value stays in Revit
            // internal units, and the callers convert it.
            return p != null && p.HasValue && p.StorageType == StorageType.Double ? (double?)p.AsDouble() : null;
        }
    }
}

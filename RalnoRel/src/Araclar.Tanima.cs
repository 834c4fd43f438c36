/*
 * Registers the Revit inspection tools through Kaydet, each as a delegate that reads the open
 * model through its Baglam argument and returns a JNesne result. The private helpers are shared
 * across the tools: they resolve category names, format parameter values as Revit displays them,
 * build name-sorted parameter maps and map view types to short labels. Most list results report
 * the full match count but cap the returned entries, so a count can exceed the length of its list.
 */
using System.Globalization;
using Autodesk.Revit.DB;

namespace RalnoRel;

/// <summary>Revit'e özgü araçlar.</summary>
public static partial class Araclar
{
    /// <summary>
    /// Turns a zero-based index into column-style letters with no zero digit, so 0 gives "A", 25
    /// gives "Z" and 26 gives "AA". Any negative input returns an empty string because the loop
    /// never runs.
    /// </summary>
    private static string HarfAdi(int i)
    {
        var ad = "";
        i += 1;
        // The increment before the loop and the decrement inside it keep the base-26 digits
        // one-based. For i = 26: i becomes 27, then 26, 26 % 26 = 0 gives 'A', and i becomes 1.
        // Then i becomes 0, giving another 'A', so the result is "AA".
        while (i > 0) { i -= 1; ad = (char)('A' + i % 26) + ad; i /= 26; }
        return ad;
    }

    /// <summary>
    /// Tries several forms of the name in order and returns the first match: the kategoriAdlari
    /// map, the exact enum name, the enum name with "OST_" added, and finally the document's own
    /// category names. For example, "Walls" fails the plain enum parse but matches as "OST_Walls".
    /// Blank or unmatched input throws AracHatasi.
    /// </summary>
    private static BuiltInCategory KategoriBul(Baglam b, string ad)
    {
        if (string.IsNullOrWhiteSpace(ad)) throw new AracHatasi("`kategori` gerekli.");
        ad = ad.Trim();
        if (kategoriAdlari.TryGetValue(ad, out var bic)) return bic;
        // Enum.TryParse also accepts numeric strings and returns whatever integer they hold, so
        // IsDefined rejects numbers that are not real BuiltInCategory members.
        if (Enum.TryParse(ad, true, out bic) && Enum.IsDefined(typeof(BuiltInCategory), bic)) return bic;
        if (Enum.TryParse("OST_" + ad, true, out bic) && Enum.IsDefined(typeof(BuiltInCategory), bic)) return bic;
        // Category names here are the names the document shows, so a localized name can match. Any
        // category for which Kimlik.Kategori returns null is skipped, and the search continues.
        foreach (Category c in b.Doc.Settings.Categories)
            if (string.Equals(c.Name, ad, StringComparison.OrdinalIgnoreCase))
            {
                var k = Kimlik.Kategori(c);
                if (k != null) return (BuiltInCategory)k;
            }
        throw new AracHatasi($"Kategori tanınmadı: \"{ad}\". {KategoriAciklama}");
    }

    /// <summary>
    /// Builds "Family: Type" text, for example "Basic Wall: Generic 200". When the family name is
    /// empty, only the type name is returned. The tip filters in eleman_bul and tip_listesi match
    /// against this text.
    /// </summary>
    private static string TipTamAd(ElementType t) =>
        string.IsNullOrEmpty(t.FamilyName) ? t.Name : t.FamilyName + ": " + t.Name;

    /// Parametre değerini Revit'in gösterdiği biçimde metne çevirir.
    private static string? ParametreDegeri(Document doc, Parameter? p)
    {
        // A missing or unset parameter gives null rather than an empty string, so callers can tell
        // "no value" apart from an empty text value.
        if (p == null || !p.HasValue) return null;
        switch (p.StorageType)
        {
            case StorageType.String: return p.AsString();
            // A reference parameter is shown as the name of the element it points to. It falls
            // back to Revit's formatted text when that element cannot be found.
            case StorageType.ElementId:
                var id = p.AsElementId();
                if (id == ElementId.InvalidElementId) return null;
                Element? ne = doc.GetElement(id);
                return ne?.Name ?? p.AsValueString();
            default:
                var s = p.AsValueString();
                // When Revit gives no formatted text, the raw value is used instead. Doubles are
                // written in invariant culture and stay in Revit's internal units.
                if (s == null) s = p.StorageType == StorageType.Integer ? p.AsInteger().ToString() : p.AsDouble().ToString(CultureInfo.InvariantCulture);
                return s;
        }
    }

    /// <summary>
    /// If several parameters share a name, the first one seen wins. The entries are then added
    /// again to a new JNesne in key order, compared case-insensitively under the current culture.
    /// </summary>
    private static JNesne Parametreler(Document doc, Element e)
    {
        var d = new JNesne();
        foreach (Parameter p in e.Parameters)
        {
            var ad = p.Definition?.Name;
            if (string.IsNullOrEmpty(ad) || d.ContainsKey(ad)) continue;
            d[ad] = ParametreDegeri(doc, p);
        }
        var sirali = new JNesne();
        foreach (var kv in d.OrderBy(x => x.Key, StringComparer.CurrentCultureIgnoreCase)) sirali[kv.Key] = kv.Value;
        return sirali;
    }

    private static void TanimaAraclari()
    {
        Kaydet("baglanti_testi", "Bağlantı testi", "Revit bağlantısını sınar; Revit sürümünü, açık projeyi ve proje uzunluk birimini döndürür.",
            null, null,
            b =>
            {
                // This tool also works with no document open. In that case, only the application
                // fields are filled and "proje" is set to null.
                var uyg = b.Uyg.Application;
                var sonuc = new JNesne
                {
                    ["durum"] = "bağlı",
                    ["eklenti"] = Sabitler.Ad + " " + Sabitler.Surum,
                    ["revit"] = uyg.VersionName + " (" + uyg.VersionBuild + ")",
                    ["dil"] = uyg.Language.ToString(),
                };
                if (b.Doc != null) { sonuc["proje"] = b.Doc.Title; sonuc["birim"] = b.Birim; sonuc["aile_dosyasi"] = b.Doc.IsFamilyDocument; }
                else sonuc["proje"] = null;
                return sonuc;
            }, saltOkunur: true, belgeGerekmez: true);

        Kaydet("proje_bilgisi", "Proje bilgisi", "Açık Revit projesinin özeti: birimler, seviyeler (kotlarıyla), aktif görünüş, kategori bazında eleman sayıları, proje bilgileri ve uyarı sayısı. İşe bununla başla.",
            null, null,
            b =>
            {
                Document doc = b.Doc;
                // Levels are sorted by elevation, and each elevation is converted with b.Dis
                // before output.
                var seviyeler = new FilteredElementCollector(doc).OfClass(typeof(Level)).Cast<Level>()
                    .OrderBy(l => l.Elevation)
                    .Select(l => (object)new JNesne { ["id"] = Kimlik.Deger(l.Id), ["ad"] = l.Name, ["kot"] = b.Dis(l.Elevation) })
                    .ToList();
                // Counts non-type elements in model categories, plus spatial elements whose
                // category may not be a model category. Views are excluded. Only the 30 largest
                // category groups are kept.
                var kategoriGruplari = new FilteredElementCollector(doc).WhereElementIsNotElementType()
                    .Where(e => e.Category != null && (e.Category.CategoryType == CategoryType.Model || e is SpatialElement))
                    .Where(e => e is not View)
                    .GroupBy(e => e.Category.Name)
                    .OrderByDescending(g => g.Count()).Take(30);
                var sayilar = new JNesne();
                foreach (var g in kategoriGruplari) sayilar[g.Key] = g.Count();
                // The active view may be null, and then "aktif_gorunus" is null.
                View? av = b.UiDoc.ActiveView;
                ProjectInfo pi = doc.ProjectInformation;
                var proje = new JNesne
                {
                    ["ad"] = doc.Title, ["yol"] = string.IsNullOrEmpty(doc.PathName) ? null : doc.PathName,
                    ["revit"] = b.Uyg.Application.VersionName, ["birim"] = b.Birim,
                    ["birimler"] = new JNesne { ["uzunluk"] = b.Birim, ["alan"] = Birimler.Sembol(b.AlanBirimi), ["hacim"] = Birimler.Sembol(b.HacimBirimi), ["aci"] = "derece" },
                    ["seviyeler"] = seviyeler,
                    ["aktif_gorunus"] = av == null ? null : new JNesne { ["id"] = Kimlik.Deger(av.Id), ["ad"] = av.Name, ["tur"] = av.ViewType.ToString(), ["seviye"] = av.GenLevel?.Name },
                    ["aks_sayisi"] = new FilteredElementCollector(doc).OfClass(typeof(Grid)).GetElementCount(),
                    ["eleman_sayilari"] = sayilar,
                    ["secili"] = b.UiDoc.Selection.GetElementIds().Count,
                    ["uyari_sayisi"] = doc.GetWarnings().Count,
                    ["paylasimli"] = doc.IsWorkshared,
                };
                // Project information is added only when the document provides it.
                if (pi != null) proje["proje_bilgileri"] = new JNesne { ["ad"] = pi.Name, ["numara"] = pi.Number, ["isveren"] = pi.ClientName, ["adres"] = pi.Address, ["durum"] = pi.Status };
                return proje;
            });

        Kaydet("secili_elemanlar", "Seçili elemanlar", "Revit'te şu an seçili elemanları listeler (id, kategori, aile, tip, seviye, konum).",
            null, null,
            b =>
            {
                // "sayi" is the full selection size, but at most 200 elements are summarised. Ids
                // whose element no longer resolves are dropped rather than reported.
                var secili = b.UiDoc.Selection.GetElementIds();
                return new JNesne
                {
                    ["birim"] = b.Birim,
                    ["sayi"] = secili.Count,
                    ["elemanlar"] = secili.Take(200).Select(i => b.Doc.GetElement(i)).Where(e => e != null).Select(e => b.Ozet(e!)).ToList(),
                };
            });

        Kaydet("eleman_bilgisi", "Eleman bilgisi", "Elemanların ayrıntısı: kategori, aile/tip, seviye, konum, sınır kutusu, alan/hacim ve tüm parametre değerleri (Revit'in gösterdiği biçimde).",
            Ozellik(("idler", Idler("Eleman id'leri. Boş bırakılırsa Revit'teki mevcut seçim kullanılır."))
                , ("parametreler", T("boolean", "Örnek parametrelerini ekle (varsayılan true)"))
                , ("tip_parametreleri", T("boolean", "Tip parametrelerini de ekle (varsayılan false)"))),
            null,
            b =>
            {
                Document doc = b.Doc;
                List<Element> hedefler;
                // Explicit ids take precedence over the selection. A single unknown id fails the
                // whole call instead of being skipped.
                if (b.Var("idler"))
                {
                    hedefler = new List<Element>();
                    foreach (var id in b.IdDizi("idler"))
                    {
                        Element? e = doc.GetElement(id);
                        if (e == null) throw new AracHatasi($"ID = {id} elemanı yok.");
                        hedefler.Add(e);
                    }
                }
                else
                {
                    // With no ids given, the current Revit selection is used, and an empty
                    // selection is an error.
                    hedefler = b.Secili();
                    if (hedefler.Count == 0) throw new AracHatasi("Hedef yok: `idler` verin ya da Revit'te eleman seçin.");
                }

                bool orn = b.Mantik("parametreler", true);
                bool tip = b.Mantik("tip_parametreleri", false);
                return new JNesne
                {
                    ["birim"] = b.Birim,
                    ["elemanlar"] = hedefler.Take(30).Select(e =>
                    {
                        var sonuc = b.Ozet(e);
                        Category cat = e.Category;
                        if (cat != null) sonuc["kategori"] = cat.Name;
                        // An element without a type element gives null here, so both the "tip"
                        // field and the type parameters are left out.
                        ElementType? tipEleman = doc.GetElement(e.GetTypeId()) as ElementType;
                        var tipAdi = tipEleman != null ? TipTamAd(tipEleman) : null;
                        if (tipAdi != null) sonuc["tip"] = tipAdi;
                        if (e.LevelId != ElementId.InvalidElementId && doc.GetElement(e.LevelId) is Level lv) sonuc["seviye"] = lv.Name;
                        // The bounding box is requested without a view, so it is the model-space
                        // box. It is null for elements without geometry.
                        var bb = e.get_BoundingBox(null);
                        if (bb != null) sonuc["sinir_kutusu"] = new JNesne { ["min"] = b.P(bb.Min), ["max"] = b.P(bb.Max) };
                        {
                            // The host's computed area or volume is tried first, and the room
                            // values are used as a fallback. Olcu accepts only double parameters
                            // that have a value. The value is converted with b.AlanDis or b.HacimDis.
                            var a = Olcu(e, BuiltInParameter.HOST_AREA_COMPUTED) ?? Olcu(e, BuiltInParameter.ROOM_AREA);
                            if (a != null) sonuc["alan"] = b.AlanDis(a.Value);
                            var h = Olcu(e, BuiltInParameter.HOST_VOLUME_COMPUTED) ?? Olcu(e, BuiltInParameter.ROOM_VOLUME);
                            if (h != null) sonuc["hacim"] = b.HacimDis(h.Value);
                        }
                        if (orn) sonuc["parametreler"] = Parametreler(doc, e);
                        if (tip && tipEleman != null) sonuc["tip_parametreleri"] = Parametreler(doc, tipEleman);
                        return sonuc;
                    }).ToList(),
                };
            });

        Kaydet("eleman_bul", "Eleman bul", "Projede eleman arar: kategori, tip, seviye, ad veya parametre değerine göre. Sonuç id listesi diğer araçlarda kullanılır.",
            Ozellik(("kategori", T("string", KategoriAciklama))
                , ("tip", T("string", "Tip adı veya \"Aile: Tip\" (içerir)"))
                , ("seviye", T("string", "Seviye adı"))
                , ("ad_icerir", T("string", "Eleman adında geçen metin"))
                , ("parametre", T("object", "Parametre filtreleri: {\"Comments\": \"A blok\"} — değer, Revit'in gösterdiği metinde geçmeli"))
                , ("aktif_gorunumde", T("boolean", "Yalnızca aktif görünüşte görünen elemanlar"))
                , ("limit", T("integer", "En fazla sonuç (varsayılan 100)"))),
            null,
            b =>
            {
                Document doc = b.Doc;
                // With aktif_gorunumde set, the collector is scoped to the active view, so only
                // elements visible there are considered.
                FilteredElementCollector toplayici = b.Mantik("aktif_gorunumde", false)
                    ? new FilteredElementCollector(doc, b.UiDoc.ActiveView.Id)
                    : new FilteredElementCollector(doc);
                toplayici = toplayici.WhereElementIsNotElementType();
                // The category filter is applied on the collector itself, before the LINQ filters
                // that follow.
                if (b.Var("kategori")) toplayici = toplayici.OfCategory(KategoriBul(b, b.Metin("kategori")));

                // From here on, each filter is a lazy Where clause. They are all evaluated in a
                // single pass at ToList.
                IEnumerable<Element> eleman = toplayici.Where(e => e.Category != null);
                if (b.Var("seviye"))
                {
                    Level lv = b.Seviye("seviye");
                    // An element matches when its own level is the requested one, or when it is a
                    // family instance hosted directly on that level. The `is var` pattern always
                    // succeeds, and a null host id simply fails the comparison.
                    eleman = eleman.Where(e => e.LevelId == lv.Id || (e as FamilyInstance)?.Host?.Id is var h && h == lv.Id);
                }
                if (b.Var("tip"))
                {
                    var tip = b.Metin("tip");
                    eleman = eleman.Where(e => doc.GetElement(e.GetTypeId()) is ElementType tp && TipTamAd(tp).IndexOf(tip, StringComparison.OrdinalIgnoreCase) >= 0);
                }
                if (b.Var("ad_icerir"))
                {
                    var ad = b.Metin("ad_icerir");
                    eleman = eleman.Where(e => (e.Name ?? "").IndexOf(ad, StringComparison.OrdinalIgnoreCase) >= 0);
                }
                // Each key/value pair adds another AND condition. The value is turned into
                // invariant text, so 3.5 becomes "3.5". It must appear case-insensitively in the
                // parameter's displayed text. A missing or unset parameter compares as "", so it
                // matches only an empty value. pad and deger are copied per iteration so each
                // lambda keeps its own pair.
                foreach (var p in b.Nesne("parametre"))
                {
                    string pad = p.Key;
                    string deger = Convert.ToString(p.Value, CultureInfo.InvariantCulture) ?? "";
                    eleman = eleman.Where(e => (ParametreDegeri(doc, e.LookupParameter(pad)) ?? "").IndexOf(deger, StringComparison.OrdinalIgnoreCase) >= 0);
                }

                // "toplam" and "idler" cover every match, and limit trims only the detailed
                // "elemanlar" list.
                List<Element> sonuclar = eleman.ToList();
                int limit = b.Tam("limit", 100);
                return new JNesne
                {
                    ["birim"] = b.Birim,
                    ["toplam"] = sonuclar.Count,
                    ["idler"] = sonuclar.Select(e => (object?)Kimlik.Deger(e.Id)).ToList(),
                    ["elemanlar"] = sonuclar.Take(limit).Select(e => b.Ozet(e)).ToList(),
                };
            });

        Kaydet("tip_listesi", "Tip listesi", "Bir kategorideki yüklü tipleri listeler (duvar tipleri, kapı/pencere aileleri, mobilyalar, antetler...). Ayrıca kategori \"malzeme\" malzemeleri, \"gorunus_tipi\" görünüş tiplerini, \"yazi_tipi\" yazı tiplerini listeler.",
            Ozellik(("kategori", T("string", KategoriAciklama + " Ayrıca: malzeme, gorunus_tipi, yazi_tipi."))
                , ("ara", T("string", "Adında geçen metin (isteğe bağlı)"))),
            new[] { "kategori" },
            b =>
            {
                Document doc = b.Doc;
                var kategori = b.Metin("kategori");
                var ara = b.Metin("ara");
                // The special keywords are compared exactly, case-sensitive, before any category
                // lookup, so "Malzeme" goes to KategoriBul instead.
                if (kategori == "malzeme")
                {
                    var malz = new FilteredElementCollector(doc).OfClass(typeof(Material)).Cast<Material>()
                        .Where(m => ara == null || m.Name.IndexOf(ara, StringComparison.OrdinalIgnoreCase) >= 0)
                        .OrderBy(x => x.Name).Select(x => (object)new JNesne { ["id"] = Kimlik.Deger(x.Id), ["ad"] = x.Name, ["sinif"] = x.MaterialClass, ["renk"] = x.Color.IsValid ? (object?)new List<object> { (int)x.Color.Red, (int)x.Color.Green, (int)x.Color.Blue } : null, ["seffaflik"] = x.Transparency }).ToList();
                    return new JNesne { ["sayi"] = malz.Count, ["malzemeler"] = malz.Take(400).ToList() };
                }
                IEnumerable<ElementType> tipler;
                if (kategori == "gorunus_tipi") tipler = new FilteredElementCollector(doc).OfClass(typeof(ViewFamilyType)).Cast<ElementType>();
                else if (kategori == "yazi_tipi") tipler = new FilteredElementCollector(doc).OfClass(typeof(TextNoteType)).Cast<ElementType>();
                else tipler = new FilteredElementCollector(doc).WhereElementIsElementType().OfCategory(KategoriBul(b, kategori)).Cast<ElementType>();
                // The ara filter matches the full "Family: Type" text. Results are sorted by
                // family name, then by type name.
                var liste = tipler.Where(t => ara == null || TipTamAd(t).IndexOf(ara, StringComparison.OrdinalIgnoreCase) >= 0)
                    .OrderBy(t => t.FamilyName).ThenBy(t => t.Name)
                    .Select(t => (object)new JNesne { ["id"] = Kimlik.Deger(t.Id), ["ad"] = t.Name, ["aile"] = string.IsNullOrEmpty(t.FamilyName) ? null : t.FamilyName, ["tam_ad"] = TipTamAd(t), ["kategori"] = t.Category?.Name }).ToList();
                return new JNesne { ["birim"] = b.Birim, ["sayi"] = liste.Count, ["tipler"] = liste.Take(400).ToList() };
            });

        Kaydet("gorunus_listesi", "Görünüş listesi", "Projedeki görünüşleri (planlar, kesitler, 3B, çizelgeler) ve paftaları listeler. Şablonlar hariç.",
            Ozellik(("tur", Secenek("Filtre (varsayılan hepsi)", "hepsi", "plan", "tavan_plani", "3b", "kesit", "gorunus", "cizelge", "pafta", "cizim"))),
            null,
            b =>
            {
                var tur = b.Metin("tur", "hepsi");
                // Templates and browser, internal and undefined view types are excluded. The tur
                // filter compares against the GorunusTuru label. An unmapped view type uses its
                // enum name as its label, so it never matches any listed option except "hepsi".
                var gorunusler = new FilteredElementCollector(b.Doc).OfClass(typeof(View)).Cast<View>()
                    .Where(v => !v.IsTemplate && v.ViewType != ViewType.Internal && v.ViewType != ViewType.ProjectBrowser && v.ViewType != ViewType.SystemBrowser && v.ViewType != ViewType.Undefined)
                    .Where(v => tur == "hepsi" || GorunusTuru(v) == tur)
                    .OrderBy(v => v.ViewType.ToString()).ThenBy(v => v.Name)
                    .Select(v =>
                    {
                        var o = new JNesne { ["id"] = Kimlik.Deger(v.Id), ["ad"] = v.Name, ["tur"] = GorunusTuru(v) };
                        if (v.GenLevel != null) o["seviye"] = v.GenLevel.Name;
                        if (v is ViewSheet s) o["numara"] = s.SheetNumber;
                        return (object)o;
                    })
                    .ToList();
                var aktif = b.UiDoc.ActiveView;
                // At most 500 views are returned. "aktif" is the active view id, or null when
                // there is no active view.
                return new JNesne { ["aktif"] = aktif == null ? null : Kimlik.Deger(aktif.Id), ["sayi"] = gorunusler.Count, ["gorunusler"] = gorunusler.Take(500).ToList() };
            });

        Kaydet("uyarilari_listele", "Uyarılar", "Projedeki Revit uyarılarını (çakışan duvarlar, aynı yerdeki elemanlar...) ilgili eleman id'leriyle listeler.",
            Ozellik(("limit", T("integer", "En fazla uyarı (varsayılan 50)"))),
            null,
            b =>
            {
                // "sayi" counts every warning, and limit caps only the listed entries. Each
                // entry's ids combine the failing elements with the additional elements.
                var uyarilar = b.Doc.GetWarnings();
                return new JNesne
                {
                    ["sayi"] = uyarilar.Count,
                    ["uyarilar"] = uyarilar.Take(b.Tam("limit", 50)).Select(u => (object)new JNesne
                    {
                        ["mesaj"] = u.GetDescriptionText(),
                        ["idler"] = b.IdListesi(u.GetFailingElements().Concat(u.GetAdditionalElements())),
                    }).ToList(),
                };
            });
    }

    // --- yardımcılar ---
    private static string GorunusTuru(View v) => v.ViewType switch
    {
        ViewType.FloorPlan or ViewType.EngineeringPlan or ViewType.AreaPlan => "plan",
        ViewType.CeilingPlan => "tavan_plani",
        ViewType.ThreeD => "3b",
        ViewType.Section => "kesit",
        ViewType.Elevation => "gorunus",
        ViewType.Schedule or ViewType.ColumnSchedule or ViewType.PanelSchedule => "cizelge",
        ViewType.DrawingSheet => "pafta",
        ViewType.DraftingView or ViewType.Detail => "cizim",
        _ => v.ViewType.ToString(),
    };

    /// <summary>
    /// Returns the raw internal-unit double, or null when the parameter is missing, has no value or
    /// is not stored as a double.
    /// </summary>
    private static double? Olcu(Element e, BuiltInParameter bip)
    {
        Parameter? p = e.get_Parameter(bip);
        return p is { HasValue: true, StorageType: StorageType.Double } ? p.AsDouble() : null;
    }
}

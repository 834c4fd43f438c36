/*
 * Wraps one tool call against the active Revit document: it reads loosely typed JSON arguments,
 * converts between the document's display units and Revit internal units, finds elements, levels
 * and types by id or name, and runs model changes inside transactions. Every argument reader
 * builds on Al, which gives null for a missing key, and each reader then decides between a default
 * and an AracHatasi. Islem routes Revit warnings into the shared Uyarilar list. It turns
 * error-level failures into a rollback and an AracHatasi. The tool handlers at the end combine
 * these helpers and work on the document captured at construction.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;

namespace RalnoRel;

/// <summary>
/// Bir aracın çalışma bağlamı: JSON argümanlarını tipli okumak, Revit birimleri ve nesne bulma.
/// </summary>
public class Baglam
{
    public readonly UIApplication Uyg;
    public readonly UIDocument UiDoc;
    public readonly Document Doc;
    public readonly JNesne Argumanlar;
    /// <summary>
    /// Collects warning texts that HataYakalayici removes during Islem transactions; nothing here
    /// clears it, so warnings from several transactions in one call accumulate.
    /// </summary>
    public readonly List<string> Uyarilar = new();

    /// <summary>
    /// A null argument object becomes an empty JNesne, so every reader below sees a missing key
    /// rather than failing on Argumanlar.
    /// </summary>
    public Baglam(UIApplication uyg, JNesne argumanlar)
    {
        Uyg = uyg;
        UiDoc = uyg.ActiveUIDocument;
        // ActiveUIDocument is null when no project is open, and Doc is then null too; UiDoc checks
        // in Secili, Elemanlar and VarsayilanSeviye fall back, but methods that use Doc directly
        // still need an open document.
        Doc = UiDoc?.Document;
        Argumanlar = argumanlar ?? new JNesne();
    }

    // ---------------- argüman okuma ----------------

    public bool Var(string ad) => Argumanlar.TryGetValue(ad, out var v) && v != null && !(v is string s && s.Length == 0);

    /// <summary>
    /// Returns the raw stored value, so a key stored with null looks the same as a missing key;
    /// unlike Var, an empty string is returned as it is.
    /// </summary>
    public object Al(string ad) => Argumanlar.TryGetValue(ad, out var v) ? v : null;

    /// <summary>Metin (gerekliyse varsayılanla).</summary>
    public string Metin(string ad, string varsayilan = null)
    {
        var v = Al(ad);
        if (v == null) return varsayilan;
        // Doubles are formatted with the invariant culture, so 2.5 becomes "2.5" whatever the
        // machine's culture is.
        if (v is double d) return d.ToString(CultureInfo.InvariantCulture);
        var s = Convert.ToString(v, CultureInfo.InvariantCulture);
        // An empty string counts as missing and yields the default, matching the rule in Var.
        return s.Length == 0 ? varsayilan : s;
    }

    /// <summary>
    /// Throws when the key is missing, null or an empty string.
    /// </summary>
    public string MetinZ(string ad) => Metin(ad) ?? throw new AracHatasi($"`{ad}` gerekli.");

    /// <summary>
    /// Accepts JSON numbers, booleans (true gives 1) and numeric strings; commas are turned into
    /// dots first, so "2,5" parses as 2.5. Anything else, including null, raises AracHatasi naming
    /// the argument.
    /// </summary>
    public static double SayiCevir(object d, string ad) => d switch
    {
        double x => x,
        bool b => b ? 1 : 0,
        string s when double.TryParse(s.Replace(',', '.'), NumberStyles.Float, CultureInfo.InvariantCulture, out var x) => x,
        _ => throw new AracHatasi($"`{ad}` sayı olmalı (gelen: {Json.Yaz(d, false)}).")
    };

    /// <summary>
    /// Missing, null or empty-string keys give null; any other value must convert or the call
    /// throws, so a bad value is never silently replaced by a default.
    /// </summary>
    public double? SayiN(string ad) => Var(ad) ? SayiCevir(Al(ad), ad) : (double?)null;
    public double Sayi(string ad, double varsayilan = 0) => SayiN(ad) ?? varsayilan;
    public double SayiZ(string ad) => SayiN(ad) ?? throw new AracHatasi($"`{ad}` gerekli.");
    /// <summary>
    /// Math.Round uses banker's rounding by default, so 2.5 gives 2 and 3.5 gives 4.
    /// </summary>
    public int Tam(string ad, int varsayilan) => (int)Math.Round(Sayi(ad, varsayilan));

    /// <summary>
    /// Only the exact strings "true", "1" and "evet" count as true; any other string, "True"
    /// included, gives false rather than the default. Only missing or non-scalar values fall back
    /// to varsayilan.
    /// </summary>
    public bool Mantik(string ad, bool varsayilan = false)
    {
        var v = Al(ad);
        return v switch
        {
            bool b => b,
            string s => s == "true" || s == "1" || s == "evet",
            double d => d != 0,
            _ => varsayilan
        };
    }

    /// <summary>
    /// A single non-list value is wrapped into a one-item list, so "idler": 5 and "idler": [5] read
    /// the same; null gives an empty list.
    /// </summary>
    public List<object> Liste(string ad)
    {
        var v = Al(ad);
        if (v == null) return new List<object>();
        return v as List<object> ?? new List<object> { v };
    }

    /// <summary>
    /// A value that is not an object is treated like a missing key and gives a fresh empty object.
    /// </summary>
    public JNesne Nesne(string ad) => Al(ad) as JNesne ?? new JNesne();

    // ---------------- Revit birimleri ----------------

    public ForgeTypeId UzunlukBirimi => uzunluk ??= Doc.GetUnits().GetFormatOptions(SpecTypeId.Length).GetUnitTypeId();
    public ForgeTypeId AlanBirimi => alan ??= Doc.GetUnits().GetFormatOptions(SpecTypeId.Area).GetUnitTypeId();
    public ForgeTypeId HacimBirimi => hacim ??= Doc.GetUnits().GetFormatOptions(SpecTypeId.Volume).GetUnitTypeId();
    /// <summary>
    /// Cached unit ids, filled on first use; later changes to the document's unit settings are not
    /// seen by the same Baglam.
    /// </summary>
    private ForgeTypeId uzunluk, alan, hacim;

    public string Birim => Birimler.Sembol(UzunlukBirimi);

    /// <summary>
    /// Converts from the document's display length unit to internal feet; with millimeters, for
    /// example, 1000 becomes about 3.2808.
    /// </summary>
    public double Ic(double deger) => UnitUtils.ConvertToInternalUnits(deger, UzunlukBirimi);
    /// <summary>
    /// Results are rounded to three decimals, so 1 ft shown in millimeters comes out as 304.8; the
    /// area and volume versions below round the same way.
    /// </summary>
    public double Dis(double feet) => Math.Round(UnitUtils.ConvertFromInternalUnits(feet, UzunlukBirimi), 3);
    public double AlanDis(double ft2) => Math.Round(UnitUtils.ConvertFromInternalUnits(ft2, AlanBirimi), 3);
    public double HacimDis(double ft3) => Math.Round(UnitUtils.ConvertFromInternalUnits(ft3, HacimBirimi), 3);

    /// <summary>
    /// Gives [x, y, z] in display units for JSON output, the reverse of NoktaCevir apart from the
    /// rounding.
    /// </summary>
    public List<object> P(XYZ p) => new() { Dis(p.X), Dis(p.Y), Dis(p.Z) };

    public static double Rad(double derece) => derece * Math.PI / 180.0;
    /// <summary>
    /// Output angles are rounded to three decimals, so π/2 gives 90.
    /// </summary>
    public static double Derece(double rad) => Math.Round(rad * 180.0 / Math.PI, 3);

    /// <summary>[x, y] veya [x, y, z] — kullanıcı birimiyle → iç birimlere çevirir.</summary>
    public XYZ NoktaCevir(object d, double zVarsayilan = 0)
    {
        // A value that is not a list, or a list with fewer than two coordinates, is rejected;
        // items after the third are ignored.
        if (d is not List<object> l || l.Count < 2)
            throw new AracHatasi($"Geçersiz nokta: {Json.Yaz(d, false)} ([x, y] veya [x, y, z] bekleniyor)");
        // zVarsayilan is used as it is, in internal units, and is not converted by Ic like the
        // given coordinates.
        return new XYZ(Ic(SayiCevir(l[0], "x")), Ic(SayiCevir(l[1], "y")),
                       l.Count > 2 ? Ic(SayiCevir(l[2], "z")) : zVarsayilan);
    }

    /// <summary>
    /// Unlike NoktaN, an empty string is passed on here, and NoktaCevir rejects it as an invalid
    /// point.
    /// </summary>
    public XYZ Nokta(string ad, double zVarsayilan = 0) => NoktaCevir(Al(ad) ?? throw new AracHatasi($"`{ad}` gerekli."), zVarsayilan);
    /// <summary>
    /// Returns null when the key is missing, null or an empty string.
    /// </summary>
    public XYZ NoktaN(string ad, double zVarsayilan = 0) => Var(ad) ? NoktaCevir(Al(ad), zVarsayilan) : null;
    /// <summary>
    /// Each list item must itself be a point; a lone [x, y] is read as a list of two numbers, and
    /// each number fails in NoktaCevir.
    /// </summary>
    public List<XYZ> Noktalar(string ad, double zVarsayilan = 0) => Liste(ad).Select(x => NoktaCevir(x, zVarsayilan)).ToList();

    // ---------------- eleman bulma ----------------

    public Element Eleman(long id)
    {
        // A missing element becomes an AracHatasi, so callers never get null back.
        var el = Doc.GetElement(Kimlik.Yap(id));
        if (el == null) throw new AracHatasi($"Eleman bulunamadı: {id}");
        return el;
    }

    /// <summary>"idler" listesindeki id'ler (eleman aranmadan).</summary>
    public IEnumerable<ElementId> IdDizi(string ad) => Liste(ad).Select(o => Kimlik.Yap((long)SayiCevir(o, ad)));

    /// <summary>Revit'te şu an seçili elemanlar (seçim boşsa boş liste).</summary>
    public List<Element> Secili() => UiDoc == null ? new List<Element>() : UiDoc.Selection.GetElementIds().Select(i => Doc.GetElement(i)).Where(e => e != null).ToList();

    /// <summary>
    /// ElemanArg already throws for a missing or unknown id; this adds an error when the element
    /// exists but is not a Wall.
    /// </summary>
    public Wall Duvar(string ad) => ElemanArg(ad) as Wall ?? throw new AracHatasi($"`{ad}` bir duvar id'si olmalı.");

    public Element ElemanArg(string ad)
    {
        var v = Al(ad) ?? throw new AracHatasi($"`{ad}` gerekli.");
        // The long cast truncates toward zero after SayiCevir, so 12.9 looks up element 12.
        return Eleman((long)SayiCevir(v, ad));
    }

    /// <summary>"idler" listesindeki eleman id'leri; verilmemişse Revit'teki seçim.</summary>
    public List<Element> Elemanlar(string ad = "idler", bool secimden = true)
    {
        var idler = Liste(ad);
        var cikti = new List<Element>();
        // Only an empty or missing list falls back to the current Revit selection; when secimden
        // is false or nothing is selected, the call throws instead of returning an empty list.
        if (idler.Count == 0)
        {
            if (secimden && UiDoc != null)
                cikti.AddRange(UiDoc.Selection.GetElementIds().Select(i => Doc.GetElement(i)).Where(e => e != null));
            if (cikti.Count == 0) throw new AracHatasi($"`{ad}` boş ve Revit'te seçili eleman yok.");
            return cikti;
        }
        // Every listed id must resolve; the first unknown id aborts the whole call through Eleman.
        foreach (var o in idler) cikti.Add(Eleman((long)SayiCevir(o, ad)));
        return cikti;
    }

    /// <summary>Seviye bul: önce id, sonra ad (tam, sonra kısmi). Verilmemişse aktif görünümün seviyesi.</summary>
    public Level Seviye(string ad = "seviye", bool zorunlu = false)
    {
        // An empty string counts as not given, because Metin returns null for it.
        var r = Metin(ad);
        if (r == null)
        {
            if (zorunlu) throw new AracHatasi($"`{ad}` gerekli.");
            return VarsayilanSeviye();
        }
        return SeviyeBul(r);
    }

    public Level SeviyeBul(string r)
    {
        // All levels are collected first, so the name matches and the error message use the same
        // list.
        var tum = new FilteredElementCollector(Doc).OfClass(typeof(Level)).Cast<Level>().ToList();
        // A numeric text is tried as an element id first; if that id is not a level, the same text
        // is still matched against level names, so a level named "3" can be found.
        if (long.TryParse(r, out var id) && Doc.GetElement(Kimlik.Yap(id)) is Level sv) return sv;
        // An exact, case-sensitive match wins over a case-insensitive one, so "Level 1" is
        // preferred to "LEVEL 1" when both exist.
        var tam = tum.FirstOrDefault(x => x.Name == r) ??
                  tum.FirstOrDefault(x => string.Equals(x.Name, r, StringComparison.OrdinalIgnoreCase));
        if (tam != null) return tam;
        var kismi = tum.Where(x => x.Name.IndexOf(r, StringComparison.OrdinalIgnoreCase) >= 0).ToList();
        // A partial match is used only when it is unique; two or more substring matches fall
        // through to the error, which lists every level ordered by elevation.
        if (kismi.Count == 1) return kismi[0];
        throw new AracHatasi($"Seviye bulunamadı: \"{r}\". Mevcut seviyeler: " +
                             string.Join(", ", tum.OrderBy(x => x.Elevation).Select(x => x.Name)));
    }

    public Level VarsayilanSeviye()
    {
        // The active view's own level is preferred; without one, the lowest level by elevation is
        // used.
        var aktif = UiDoc?.ActiveView?.GenLevel;
        if (aktif != null) return aktif;
        return new FilteredElementCollector(Doc).OfClass(typeof(Level)).Cast<Level>()
            .OrderBy(x => x.Elevation).FirstOrDefault()
            ?? throw new AracHatasi("Projede seviye (Level) yok. Önce `seviye_olustur` ile bir seviye oluşturun.");
    }

    // ---------------- tipler ----------------

    /// <summary>
    /// Tip bul: önce id, sonra ad (tam → büyük/küçük harf duyarsız → kısmi). Ad boşsa projedeki varsayılan tip.
    /// </summary>
    public ElementType Tip(string ad, BuiltInCategory? kategori, Type sinif = null, ElementTypeGroup? varsayilanGrup = null)
    {
        // Trimming lets "  Name  " match "Name", and a whitespace-only name takes the default-type
        // path below.
        ad = ad?.Trim();

        // Builds a new collector on each call, filtered by the optional category and class.
        IEnumerable<ElementType> Adaylar()
        {
            var f = new FilteredElementCollector(Doc).WhereElementIsElementType();
            if (kategori.HasValue) f = f.OfCategory(kategori.Value);
            if (sinif != null) f = f.OfClass(sinif);
            return f.Cast<ElementType>();
        }

        if (string.IsNullOrWhiteSpace(ad))
        {
            if (varsayilanGrup.HasValue)
            {
                // The default for the element type group is tried before the category's default
                // family type; each counts only if it resolves to an ElementType, and otherwise
                // the first filtered candidate is used.
                var idg = Doc.GetDefaultElementTypeId(varsayilanGrup.Value);
                if (idg != null && idg != ElementId.InvalidElementId && Doc.GetElement(idg) is ElementType vg) return vg;
            }
            if (kategori.HasValue)
            {
                var idk = Doc.GetDefaultFamilyTypeId(new ElementId(kategori.Value));
                if (idk != null && idk != ElementId.InvalidElementId && Doc.GetElement(idk) is ElementType vk) return vk;
            }
            return Adaylar().FirstOrDefault()
                   ?? throw new AracHatasi("Projede uygun tip yok." + (kategori.HasValue ? " Önce `aile_yukle` ile bir aile (.rfa) yükleyin." : ""));
        }

        // The id lookup ignores kategori and sinif; a numeric name that is not an ElementType id
        // falls through to name matching.
        if (long.TryParse(ad, out var id) && Doc.GetElement(Kimlik.Yap(id)) is ElementType idTipi) return idTipi;

        var hepsi = Adaylar().ToList();
        // Matching order is the "Family: Type" form exactly, then ignoring case, then the bare
        // type name exactly, then ignoring case; the first step that finds a type wins.
        var eslesen = hepsi.FirstOrDefault(t => TipAd(t) == ad)
                      ?? hepsi.FirstOrDefault(t => string.Equals(TipAd(t), ad, StringComparison.OrdinalIgnoreCase))
                      ?? hepsi.FirstOrDefault(t => t.Name == ad)
                      ?? hepsi.FirstOrDefault(t => string.Equals(t.Name, ad, StringComparison.OrdinalIgnoreCase));
        if (eslesen != null) return eslesen;
        // Partial matching uses only the "Family: Type" form and succeeds only when exactly one
        // type contains the text.
        var kismi = hepsi.Where(t => TipAd(t).IndexOf(ad, StringComparison.OrdinalIgnoreCase) >= 0).ToList();
        if (kismi.Count == 1) return kismi[0];
        // At most 15 names are listed; the " ..." marker shows that the listed names were cut.
        var liste = kismi.Count > 1 ? kismi : hepsi;
        throw new AracHatasi((kismi.Count > 1 ? $"\"{ad}\" birden çok tiple eşleşti: " : $"Tip bulunamadı: \"{ad}\". Mevcut tipler: ") +
                             string.Join(" | ", liste.Take(15).Select(t => TipAd(t))) +
                             (liste.Count > 15 ? " ..." : "") + "  (tam liste için `tip_listesi`)");
    }

    /// <summary>Pencere/kapı ailesi tipi: bulunamazsa hata verir, sembol aktifleştirilir.</summary>
    public FamilySymbol AileTipi(string ad, BuiltInCategory? kategori)
    {
        // The id path of Tip ignores the class filter, so a numeric name that points at a
        // non-family type yields null here and raises this error.
        var tip = Tip(ad, kategori, typeof(FamilySymbol)) as FamilySymbol
                  ?? throw new AracHatasi($"Aile tipi bulunamadı: {ad}");
        // A family symbol must be active before instances can be placed; activating it changes the
        // document, so this has to run inside an open transaction.
        if (!tip.IsActive) { tip.Activate(); Doc.Regenerate(); }
        return tip;
    }

    // ---------------- işlem ----------------

    /// <summary>Revit işlemi içinde çalıştırır; başarısızlıkta geri alıp hatayı AracHatasi olarak fırlatır.</summary>
    public T Islem<T>(string ad, Func<T> islev)
    {
        // The using declaration disposes the transaction on every exit, including the throw after
        // a failed commit.
        using var t = new Transaction(Doc, "Astra: " + ad);
        var yakalayici = new HataYakalayici(this);
        var sec = t.GetFailureHandlingOptions();
        // The preprocessor sees the failures posted during Commit; SetClearAfterRollback clears
        // them once a rollback happens, so their texts survive only in yakalayici.Hatalar.
        sec.SetFailuresPreprocessor(yakalayici);
        sec.SetClearAfterRollback(true);
        t.SetFailureHandlingOptions(sec);
        t.Start();
        T sonuc;
        // The result is held before Commit and is returned only if the commit succeeds.
        try { sonuc = islev(); }
        catch { if (t.HasStarted() && !t.HasEnded()) t.RollBack(); throw; }
        // Commit runs the preprocessor; when it requests a rollback, the status is not Committed
        // and the collected error texts form the message.
        if (t.Commit() != TransactionStatus.Committed)
            throw new AracHatasi("Revit işlemi geri aldı" + (yakalayici.Hatalar.Count > 0 ? ": " + string.Join(" | ", yakalayici.Hatalar) : "."));
        return sonuc;
    }

    /// <summary>
    /// Reuses the generic overload with a null result, so both overloads share one rollback and
    /// failure path.
    /// </summary>
    public void Islem(string ad, Action islev) => Islem<object>(ad, () => { islev(); return null; });

    private class HataYakalayici : IFailuresPreprocessor
    {
        private readonly Baglam b;
        public readonly List<string> Hatalar = new();
        public HataYakalayici(Baglam b) { this.b = b; }

        public FailureProcessingResult PreprocessFailures(FailuresAccessor fa)
        {
            bool hata = false;
            foreach (var m in fa.GetFailureMessages())
            {
                string metin = m.GetDescriptionText();
                // Warnings are copied into the caller's Uyarilar and deleted so they do not hold
                // up the commit; any message of higher severity is recorded and forces a rollback.
                if (m.GetSeverity() == FailureSeverity.Warning)
                {
                    b.Uyarilar.Add(metin);
                    fa.DeleteWarning(m);
                }
                else
                {
                    Hatalar.Add(metin);
                    hata = true;
                }
            }
            // Continue lets the commit go ahead when only warnings were seen; a single error turns
            // the whole transaction into a rollback.
            return hata ? FailureProcessingResult.ProceedWithRollBack : FailureProcessingResult.Continue;
        }
    }

    // ---------------- JSON'a çıkarma ----------------

    /// <summary>Tek bir elemanın özeti: id, kategori, aile/tip, seviye, konum.</summary>
    public JNesne Ozet(Element e)
    {
        // The id, category name and element name keys are always written, even when their value is
        // null; the other keys appear only when they apply.
        var o = new JNesne
        {
            ["id"] = Kimlik.Deger(e.Id),
            ["kategori"] = e.Category?.Name,
            ["ad"] = e.Name,
        };
        // Family instances take their family and type from the symbol; other elements resolve
        // their type id, and the family name is added only when it is non-empty.
        if (e is FamilyInstance fi)
        {
            o["aile"] = fi.Symbol?.FamilyName;
            o["tip"] = fi.Symbol?.Name;
        }
        else
        {
            var tip = e.GetTypeId();
            if (tip != ElementId.InvalidElementId && Doc.GetElement(tip) is ElementType et)
            {
                if (!string.IsNullOrEmpty(et.FamilyName)) o["aile"] = et.FamilyName;
                o["tip"] = et.Name;
            }
        }
        // When no level id is set and the element is itself a Level, its elevation is written as
        // kot in display units instead.
        var lvl = e.LevelId;
        if (lvl != null && lvl != ElementId.InvalidElementId)
            o["seviye"] = Doc.GetElement(lvl)?.Name;
        else if (e is Level lv)
            o["kot"] = Dis(lv.Elevation);

        switch (e.Location)
        {
            case LocationPoint lp:
                o["konum"] = P(lp.Point);
                // Any exception from reading Rotation is swallowed so the summary is still
                // produced; rotations under 1e-9 rad are left out.
                try { if (Math.Abs(lp.Rotation) > 1e-9) o["donus"] = Derece(lp.Rotation); } catch { }
                break;
            // Curve-based elements report both end points and the length; other Location kinds, or
            // none, add no position keys.
            case LocationCurve lc:
                o["baslangic"] = P(lc.Curve.GetEndPoint(0));
                o["bitis"] = P(lc.Curve.GetEndPoint(1));
                o["uzunluk"] = Dis(lc.Curve.Length);
                break;
        }
        return o;
    }

    /// <summary>Elemanın dünya sınırı (AABB) kullanıcı birimiyle: min/max/boyut.</summary>
    public JNesne Kutu(Element e)
    {
        // get_BoundingBox(null) asks for model extents rather than the extents in one view; when
        // Revit has no box for the element, this method returns null.
        var bb = e.get_BoundingBox(null);
        if (bb == null) return null;
        return new JNesne
        {
            ["min"] = P(bb.Min),
            ["max"] = P(bb.Max),
            ["boyut"] = new List<object> { Dis(bb.Max.X - bb.Min.X), Dis(bb.Max.Y - bb.Min.Y), Dis(bb.Max.Z - bb.Min.Z) }
        };
    }

    /// <summary>
    /// Each id is boxed as its long value for JSON lists.
    /// </summary>
    public List<object> IdListesi(IEnumerable<ElementId> idler) => idler.Select(i => (object)Kimlik.Deger(i)).ToList();

    /// <summary>Tipin görünen adı: "Aile: Tip" ya da yalnızca tip adı.</summary>
    internal static string TipAd(ElementType t) =>
        !string.IsNullOrEmpty(t.FamilyName) ? t.FamilyName + ": " + t.Name : t.Name;

    // ---------------- dosya ve proje ----------------

    /// <summary>`aile_yukle` aracının işleyicisi.</summary>
    public object AileYukle()
    {
        // A missing path gives null here; Directory.Exists and File.Exists are then both false,
        // and the error below reports it.
        string yol = Metin("yol");
        List<string> dosyalar = new List<string>();
        if (Directory.Exists(yol))
        {
            // Bir klasördeki tüm .rfa dosyaları KlasordenYukle ile, tek işlemde yüklenir.
            List<object> klasordekiler = Islem("Aile yükle", () => Araclar.KlasordenYukle(this, Directory.GetFiles(yol, "*.rfa").ToList()));
            return new JNesne { ["yuklenen"] = klasordekiler.Count, ["aileler"] = klasordekiler };
        }
        else if (File.Exists(yol))
        {
            dosyalar.Add(yol);
        }
        else
        {
            throw new AracHatasi("Aile dosyası yok: " + yol);
        }
        List<object> yuklenenler = new List<object>();
        // Aile yüklemek belgeyi değiştirir, bu yüzden bir Revit işlemi içinde yapılır.
        Islem("Aile yükle", () =>
        {
            foreach (string dosya in dosyalar)
            {
                // LoadFamily returns false when it does not load the family; such files are
                // reported with a status text and do not fail the transaction.
                if (!Doc.LoadFamily(dosya, out Family aile))
                {
                    yuklenenler.Add(new JNesne { ["dosya"] = dosya, ["durum"] = "zaten yüklü veya uygun değil" });
                    continue;
                }
                yuklenenler.Add(new JNesne
                {
                    ["dosya"] = dosya,
                    ["aile"] = aile.Name,
                    ["tipler"] = aile.GetFamilySymbolIds().Select(id => (ElementType)Doc.GetElement(id))
                        .Where(t => t != null).Select(t => Araclar.TipOzeti(this, t)).ToList()
                });
            }
        });
        // yuklenen counts every attempted file, including those reported as not loaded.
        return new JNesne { ["yuklenen"] = yuklenenler.Count, ["aileler"] = yuklenenler };
    }

    /// <summary>`proje_kaydet` aracının işleyicisi.</summary>
    public object ProjeKaydet()
    {
        string yol = Metin("yol");
        if (string.IsNullOrWhiteSpace(yol))
        {
            // Without a path the document is saved to its current file, and PathName in the reply
            // names that file.
            Doc.Save();
            return new JNesne { ["mesaj"] = "Proje kaydedildi: " + Doc.PathName };
        }
        // A bare file name has an empty directory part, so no folder is created and SaveAs uses
        // the path as given.
        string klasor = Path.GetDirectoryName(yol);
        if (!string.IsNullOrEmpty(klasor))
        {
            Directory.CreateDirectory(klasor);
        }
        SaveAsOptions secenek = new SaveAsOptions();
        // An existing file at yol is replaced without any prompt.
        secenek.OverwriteExistingFile = true;
        Doc.SaveAs(yol, secenek);
        return new JNesne { ["mesaj"] = "Proje kaydedildi: " + yol };
    }

    /// <summary>`proje_ac` aracının işleyicisi.</summary>
    public object ProjeAc()
    {
        // When yeni is true, yol is ignored even if it is given.
        bool yeni = Mantik("yeni");
        string yol = Metin("yol");
        if (string.IsNullOrWhiteSpace(yol) && !yeni)
        {
            throw new AracHatasi("`yol` veya `yeni: true` gerekli.");
        }
        Document acilan;
        if (yeni)
        {
            string sablon = Metin("sablon");
            if (string.IsNullOrEmpty(sablon))
            {
                // Falls back to the application's default template; if that is empty too, a metric
                // project with no template is created.
                sablon = Uyg.Application.DefaultProjectTemplate;
            }
            acilan = string.IsNullOrEmpty(sablon)
                ? Uyg.Application.NewProjectDocument(UnitSystem.Metric)
                : Uyg.Application.NewProjectDocument(sablon);
            if (acilan == null)
            {
                throw new AracHatasi("Yeni proje oluşturulamadı (şablon: " + sablon + ").");
            }
            // Only a document read from a file can be made active, so the new project is first
            // saved under the temp folder.
            string gecici = Path.Combine(Path.GetTempPath(), acilan.Title + "_" + Guid.NewGuid().ToString("N").Substring(0, 8) + ".rvt");
            acilan.SaveAs(gecici, new SaveAsOptions { OverwriteExistingFile = true });
            // acilan is replaced by the reopened temporary copy, so the reply's title comes from
            // that copy.
            acilan = Uyg.OpenAndActivateDocument(gecici).Document;
        }
        else
        {
            if (!File.Exists(yol))
            {
                throw new AracHatasi("Proje dosyası yok: " + yol);
            }
            OpenOptions secenek = new OpenOptions();
            // DoNotDetach keeps workshared files linked to their central model.
            secenek.DetachFromCentralOption = DetachFromCentralOption.DoNotDetach;
            ModelPath mp = ModelPathUtils.ConvertUserVisiblePathToModelPath(yol);
            acilan = Uyg.OpenAndActivateDocument(mp, secenek, false).Document;
        }
        return new JNesne { ["mesaj"] = "Proje açıldı: " + acilan.Title, ["baslik"] = acilan.Title };
    }

    /// <summary>`disa_aktar` aracının işleyicisi.</summary>
    public object DisaAktar()
    {
        // The format is lower-cased, so "PDF" and "pdf" are handled alike.
        string bicim = Metin("bicim").ToLowerInvariant();
        string klasor = Metin("klasor");
        if (string.IsNullOrEmpty(klasor))
        {
            klasor = Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments),
                "Bridedex Astra");
        }
        Directory.CreateDirectory(klasor);
        string ad = Metin("ad");
        if (string.IsNullOrEmpty(ad))
        {
            // The default name is the title followed by the local date and time in yyyyMMdd_HHmmss
            // form.
            ad = Doc.Title + "_" + DateTime.Now.ToString("yyyyMMdd_HHmmss");
        }
        List<ElementId> ids = new List<ElementId>();
        foreach (object o in Liste("gorunusler"))
        {
            Element e;
            // Each entry is tried as an element id first, otherwise as a view name compared
            // without case; ids and names that find nothing are skipped.
            if (long.TryParse(Convert.ToString(o, CultureInfo.InvariantCulture), out long kimlik))
            {
                e = Doc.GetElement(Kimlik.Yap(kimlik));
            }
            else
            {
                string gorunusAdi = Convert.ToString(o, CultureInfo.InvariantCulture);
                e = new FilteredElementCollector(Doc).OfClass(typeof(View)).Cast<View>()
                    .FirstOrDefault(v => string.Equals(v.IsTemplate ? "" : v.Name, gorunusAdi, StringComparison.OrdinalIgnoreCase));
            }
            if (e != null)
            {
                ids.Add(e.Id);
            }
        }
        // When no entry resolved, the active view is exported.
        if (ids.Count == 0)
        {
            View etkinGorunus = UiDoc != null ? UiDoc.ActiveView : null;
            if (etkinGorunus != null)
            {
                ids.Add(etkinGorunus.Id);
            }
        }
        // IFC exports the whole document to klasor/ad.ifc, so the collected view ids do not apply
        // and a missing active view does not stop it.
        if (bicim == "ifc")
        {
            IFCExportOptions secenek = new IFCExportOptions();
            try
            {
                Doc.Export(klasor, ad + ".ifc", secenek);
            }
            catch (InvalidOperationException)
            {
                // Only InvalidOperationException is reported as missing IFC support; other
                // exceptions propagate unchanged.
                throw new AracHatasi("IFC dışa aktarma: Revit'in IFC desteği kurulu değil (Revit kurulumunu onarın).");
            }
            return new JNesne { ["mesaj"] = "IFC hazır", ["dosya"] = Path.Combine(klasor, ad + ".ifc") };
        }
        if (ids.Count == 0)
        {
            throw new AracHatasi("Dışa aktarılacak görünüş yok ve aktif görünüş bulunamadı ('gorunusler' verin).");
        }
        List<string> dosyalar = new List<string>();
        if (bicim == "dwg")
        {
            DWGExportOptions secenek = new DWGExportOptions();
            // The reported DWG names are built as ad_ViewName.dwg for each view and are not read
            // back from the export.
            Doc.Export(klasor, ad, ids, secenek);
            foreach (ElementId id in ids)
            {
                dosyalar.Add(Path.Combine(klasor, ad + "_" + ((View)Doc.GetElement(id)).Name + ".dwg"));
            }
        }
        else if (bicim == "pdf")
        {
            PDFExportOptions secenek = new PDFExportOptions();
            // Combine stays on in both branches; the per-view branch still gets one file per call,
            // because each call passes a single id.
            secenek.Combine = true;
            // tek_dosya defaults to true, so without it all views go into a single ad.pdf at 300
            // DPI.
            if (Mantik("tek_dosya", true))
            {
                secenek.ExportQuality = PDFExportQualityType.DPI300;
                secenek.FileName = ad;
                Doc.Export(klasor, ids, secenek);
                dosyalar.Add(Path.Combine(klasor, ad + ".pdf"));
            }
            else
            {
                foreach (ElementId id in ids)
                {
                    Element e = Doc.GetElement(id);
                    // Sheets are named ad_number_name and other views ad_name; the same options
                    // object is reused, so each pass overwrites FileName before exporting.
                    secenek.FileName = ad + "_" + (e is ViewSheet pafta ? pafta.SheetNumber + "_" + e.Name : e.Name);
                    Doc.Export(klasor, new List<ElementId> { id }, secenek);
                    dosyalar.Add(Path.Combine(klasor, secenek.FileName + ".pdf"));
                }
            }
        }
        else
        {
            throw new AracHatasi("Bilinmeyen biçim: " + bicim);
        }
        return new JNesne { ["mesaj"] = bicim.ToUpperInvariant() + " dışa aktarıldı.", ["dosyalar"] = dosyalar };
    }

    /// <summary>`csharp_calistir` aracının işleyicisi: kod Betik şablonunda derlenip çalıştırılır.</summary>
    public object CSharp() => Betik.Calistir(this, MetinZ("kod"), Mantik("islem", true));
}

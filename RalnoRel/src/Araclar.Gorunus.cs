/*
 * Registers four assistant tools through Kaydet, each with a JSON schema and a handler that reads
 * arguments from the Baglam passed in: create a plan, ceiling plan, 3D or section view; open a
 * view; export a view as a PNG; and create a sheet with views placed side by side. The handlers
 * share lookup helpers that resolve a view from an id or a name, pick a view family type and make
 * a view name unique. Creation work runs inside delegates given to b.Islem, and a view change is
 * requested only after that call returns. The helpers at the end build closed curve loops, lift a
 * room boundary to a height, find the next level up and write built-in parameters.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Architecture;

namespace RalnoRel;

/// <summary>Seviye, görünüş oluşturma/açma ve görüntü araçları.</summary>
public static partial class Araclar
{
    /// <summary>
    /// Resolves a view from argument `ad` in four steps, and the first match wins: a numeric
    /// element id, then an exact name, then a case-insensitive name, then a substring that matches
    /// exactly one view. Template views are left out of the name searches.
    /// </summary>
    private static View GorunusBul(Baglam b, string ad = "gorunus")
    {
        string? deger = b.Metin(ad);
        // With no argument the active view is used, and an error is thrown if there is none.
        if (deger is null) return b.UiDoc.ActiveView ?? throw new AracHatasi("Aktif görünüş yok.");

        // A number that is not the id of a View falls through to the name searches, so a view
        // whose name is all digits can still be found.
        if (long.TryParse(deger, out long sayi) &&
            b.Doc.GetElement(Kimlik.Yap(sayi)) is View vId)
            return vId;

        var gorunusler = new FilteredElementCollector(b.Doc).OfClass(typeof(View)).Cast<View>()
            .Where(x => !x.IsTemplate).ToList();
        var v = gorunusler.FirstOrDefault(x => x.Name == deger)
            ?? gorunusler.FirstOrDefault(x => string.Equals(x.Name, deger, StringComparison.OrdinalIgnoreCase));
        if (v is not null) return v;

        // Partial matching is accepted only when exactly one view matches; zero or several matches
        // both throw, and the message points the caller to the listing tool.
        var yakin = gorunusler.Where(x => x.Name.IndexOf(deger, StringComparison.OrdinalIgnoreCase) >= 0).ToList();
        return yakin.Count == 1 ? yakin[0] : throw new AracHatasi(
            $"Görünüş bulunamadı: \"{deger}\" (`gorunus_listesi` ile bakın).");
    }

    /// <summary>
    /// Returns the first ViewFamilyType of the requested family in collector order. It throws when
    /// the project has none.
    /// </summary>
    private static ViewFamilyType GorunusTipi(Document doc, ViewFamily aile) =>
        new FilteredElementCollector(doc).OfClass(typeof(ViewFamilyType)).Cast<ViewFamilyType>()
            .FirstOrDefault(t => t.ViewFamily == aile)
        ?? throw new AracHatasi($"Projede {aile} görünüş tipi yok.");

    /// <summary>Revit benzersiz ad ister; çakışmayı otomatik düzeltir.</summary>
    private static string BenzersizGorunusAdi(Document doc, string ad)
    {
        // Template views are included here, so a new name cannot clash with a template name
        // either. For example, if "Plan" and "Plan (2)" both exist, the loop below returns "Plan
        // (3)".
        var mevcut = new HashSet<string>(new FilteredElementCollector(doc).OfClass(typeof(View))
            .Cast<View>().Select(v => v.Name));
        if (!mevcut.Contains(ad)) return ad;
        int n = 2;
        while (mevcut.Contains($"{ad} ({n})")) n++;
        return $"{ad} ({n})";
    }

    private static void GorunusAraclari()
    {
        Kaydet("gorunus_olustur", "Görünüş oluştur",
            "Yeni görünüş oluşturur: kat planı, tavan planı, 3B (izometrik veya göz/hedef ile kamera) ya da kesit. "
            + "Kesit `baslangic`→`bitis` çizgisinden alınır ve çizgi yönünün SOLUNA doğru bakar.",
            Ozellik(("tur", Secenek("Görünüş türü", new[] { "plan", "tavan_plani", "3b", "kesit" })),
                    ("ad", T("string", "Görünüş adı")),
                    ("seviye", T("string", "Plan için seviye")),
                    ("goz", new JNesne { ["type"] = "array", ["items"] = T("number"), ["description"] = "3B: göz noktası [x, y, z]" }),
                    ("hedef", new JNesne { ["type"] = "array", ["items"] = T("number"), ["description"] = "3B: hedef noktası [x, y, z]" }),
                    ("perspektif", T("boolean", "3B: perspektif kamera (varsayılan: goz verilirse true)")),
                    ("baslangic", Nokta("Kesit çizgisi başlangıcı [x, y]")),
                    ("bitis", Nokta("Kesit çizgisi bitişi [x, y]")),
                    ("derinlik", T("number", "Kesit görüş derinliği (varsayılan 10 m)")),
                    ("alt_kot", T("number", "Kesit alt sınırı (varsayılan en alt seviye − 1 m)")),
                    ("ust_kot", T("number", "Kesit üst sınırı (varsayılan en üst seviye + 5 m)")),
                    ("olcek", T("integer", "Ölçek paydası (ör. 50 → 1:50)")),
                    ("aktif_yap", T("boolean", "Oluşunca görünüşü aç (varsayılan true)"))),
            new[] { "tur" },
            b =>
            {
                string tur = b.Metin("tur")!;
                var doc = b.Doc;
                // One metre in Revit internal units, used to build the default section limits
                // below.
                double m = UnitUtils.ConvertToInternalUnits(1.0, UnitTypeId.Meters);

                var v = b.Islem("Görünüş oluştur", () =>
                {
                    View olusan = tur switch
                    {
                        "plan" or "tavan_plani" => ViewPlan.Create(doc,
                            GorunusTipi(doc, tur == "plan" ? ViewFamily.FloorPlan : ViewFamily.CeilingPlan).Id,
                            b.Seviye("seviye").Id),

                        "3b" => Goruntu3B(),

                        "kesit" => KesitOlustur(),

                        _ => throw new AracHatasi("`tur` plan, tavan_plani, 3b veya kesit olmalı.")
                    };

                    // ---- 3B görünüşü ----
                    View3D Goruntu3B()
                    {
                        var f3 = GorunusTipi(doc, ViewFamily.ThreeDimensional);
                        // Orientation needs both an eye point and a target. Together they also
                        // make perspective the default; otherwise an isometric view is created
                        // unless `perspektif` is true.
                        bool gozVeHedefVar = b.Var("goz") && b.Var("hedef");

                        var v3 = b.Mantik("perspektif", gozVeHedefVar)
                            ? View3D.CreatePerspective(doc, f3.Id)
                            : View3D.CreateIsometric(doc, f3.Id);

                        if (gozVeHedefVar)
                        {
                            var goz = b.Nokta("goz");
                            var yon = (b.Nokta("hedef") - goz).Normalize();
                            // Crossing the view direction with world Z gives a horizontal vector.
                            // If the direction is vertical this is zero, so world X is used
                            // instead.
                            var yukari = yon.CrossProduct(XYZ.BasisZ);
                            if (yukari.IsZeroLength()) yukari = XYZ.BasisX;
                            yukari = yukari.Normalize();
                            // This is world Z projected perpendicular to the view direction and is
                            // passed as the up vector. For eye (0,0,0) and target (1,0,0):
                            // direction (1,0,0), first cross (0,-1,0), second cross (0,0,1).
                            var sag = yukari.CrossProduct(yon).Normalize();
                            v3.SetOrientation(new ViewOrientation3D(goz, sag, yon));
                        }
                        return v3;
                    }

                    // ---- Kesit görünüşü ----
                    View KesitOlustur()
                    {
                        var sn = b.Nokta("baslangic");
                        var se = b.Nokta("bitis");
                        // Both endpoints are flattened to z = 0, so the box origin lies at
                        // elevation 0 and the local Y limits below act as absolute elevations.
                        var s = new XYZ(sn.X, sn.Y, 0);
                        var e = new XYZ(se.X, se.Y, 0);
                        double genislik = s.DistanceTo(e);
                        // The limit is in internal units; a zero-length line would make Normalize
                        // below meaningless.
                        if (genislik < 0.001) throw new AracHatasi("Kesit çizgisi çok kısa.");

                        var seviyeler = new FilteredElementCollector(doc).OfClass(typeof(Level))
                            .Cast<Level>().Select(l => l.Elevation).DefaultIfEmpty(0).ToList();
                        double altKot = (b.SayiN("alt_kot") is { } ak) ? b.Ic(ak) : seviyeler.Min() - m;
                        double ustKot = (b.SayiN("ust_kot") is { } uk) ? b.Ic(uk) : seviyeler.Max() + 5 * m;
                        double derinlik = (b.SayiN("derinlik") is { } dk) ? b.Ic(dk) : 10 * m;

                        var yon = (e - s).Normalize();
                        var donus = Transform.Identity;
                        donus.Origin = (s + e) / 2;
                        donus.BasisX = yon;
                        donus.BasisY = XYZ.BasisZ;
                        // Local X runs along the line and local Y is world up. Local Z = direction
                        // × Z, so for a line from (0,0) to (10,0) it is (0,-1,0).
                        donus.BasisZ = yon.CrossProduct(XYZ.BasisZ);

                        // Local Z spans -derinlik to 0, so the depth lies opposite BasisZ: toward
                        // +Y in the example above, which is to the left of the line's direction.
                        var dikdortgen = new BoundingBoxXYZ
                        {
                            Transform = donus,
                            Min = new XYZ(-genislik / 2, altKot, -derinlik),
                            Max = new XYZ(genislik / 2, ustKot, 0)
                        };
                        return ViewSection.CreateSection(doc,
                            GorunusTipi(doc, ViewFamily.Section).Id, dikdortgen);
                    }

                    // Naming and scaling happen after creation and apply to any of the view types.
                    // The name passes through BenzersizGorunusAdi, so a clash gets a " (n)" suffix
                    // rather than an error.
                    if (b.Var("ad"))
                        olusan.Name = BenzersizGorunusAdi(doc, b.Metin("ad")!);
                    // Values below 1 are ignored, and fractions are truncated; for example, 50.7
                    // becomes 1:50.
                    if (b.SayiN("olcek") is { } o && o >= 1)
                        olusan.Scale = (int)o;
                    return olusan;
                });

                // Opening is on by default and is requested after the creation delegate has
                // returned the view.
                if (b.Mantik("aktif_yap", true))
                    b.UiDoc.RequestViewChange(v);

                return new JNesne
                {
                    ["id"] = Kimlik.Deger(v.Id), ["ad"] = v.Name, ["tur"] = GorunusTuru(v)
                };
            });

        Kaydet("gorunum_ac", "Görünüş aç",
            "Bir görünüşü veya paftayı Revit'te açar (aktif görünüş yapar).",
            Ozellik(("gorunus", T("string", "Görünüş id veya adı"))),
            new[] { "gorunus" },
            b =>
            {
                // With `gorunus` required, this goes through GorunusBul's id and name lookup
                // instead of falling back to the active view.
                var v = GorunusBul(b)!;
                b.UiDoc.RequestViewChange(v);
                return new JNesne { ["acildi"] = v.Name, ["id"] = Kimlik.Deger(v.Id), ["tur"] = GorunusTuru(v) };
            });

        Kaydet("gorunum_goruntusu", "Görünüş görüntüsü",
            "Bir görünüşün (varsayılan: aktif görünüş) PNG görüntüsünü alır, böylece modeli görebilirsin. "
            + "Varsayılan olarak görünüşün tamamı sığdırılır; `mevcut_pencere: true` Revit penceresinde "
            + "görünen alanı alır.",
            Ozellik(("gorunus", T("string", "Görünüş id veya adı (boşsa aktif görünüş)")),
                    ("genislik", T("integer", "Piksel genişliği (varsayılan 1600, en fazla 4000)")),
                    ("mevcut_pencere", T("boolean", "Aktif pencerede şu an görünen alanı al"))),
            null,
            b =>
            {
                // Without `gorunus` the active view is captured.
                var v = GorunusBul(b)!;
                if (v is ViewSchedule)
                    throw new AracHatasi("Çizelgelerin görüntüsü alınamaz; `metraj_al` kullanın.");
                // Width is clamped to 200–4000 pixels: 100 becomes 200, 5000 becomes 4000, and a
                // missing value gives 1600.
                int genislik = Math.Max(200, Math.Min(4000, b.Tam("genislik", 1600)));

                // Each call gets its own GUID-named folder under the temp path, so the PNG search
                // below and the delete in finally only see this call's output.
                string dizin = Path.Combine(Path.GetTempPath(), "RalnoRel", Guid.NewGuid().ToString("N"));
                Directory.CreateDirectory(dizin);
                try
                {
                    var secenek = new ImageExportOptions
                    {
                        FilePath = Path.Combine(dizin, "gorunum"),
                        HLRandWFViewsFileType = ImageFileType.PNG,
                        ShadowViewsFileType = ImageFileType.PNG,
                        ImageResolution = ImageResolution.DPI_150,
                        ZoomType = ZoomFitType.FitToPage,
                        PixelSize = genislik,
                        FitDirection = FitDirectionType.Horizontal
                    };
                    // The visible region is used only when the requested view is also the active
                    // one; otherwise the view alone is exported, fitted horizontally to the pixel
                    // width.
                    if (b.Mantik("mevcut_pencere", false) && v.Id == b.UiDoc.ActiveView.Id)
                        secenek.ExportRange = ExportRange.VisibleRegionOfCurrentView;
                    else
                    {
                        secenek.ExportRange = ExportRange.SetOfViews;
                        secenek.SetViewsAndSheets(new List<ElementId> { v.Id });
                    }

                    b.Doc.ExportImage(secenek);

                    // ExportImage builds its own file name from FilePath, so the folder is scanned
                    // and the newest PNG is taken.
                    string dosya = new DirectoryInfo(dizin).GetFiles("*.png")
                        .OrderByDescending(f => f.LastWriteTime).Select(f => f.FullName).FirstOrDefault()
                        ?? throw new AracHatasi("Görüntü dosyası oluşmadı.");
                    // The image goes back as base64 in an image content item, followed by a text
                    // item naming the view.
                    string veri = Convert.ToBase64String(File.ReadAllBytes(dosya));

                    return new Icerik
                    {
                        new JNesne { ["type"] = "image", ["data"] = veri, ["mimeType"] = "image/png" },
                        new JNesne { ["type"] = "text",
                            ["text"] = $"Görünüş: {v.Name} ({GorunusTuru(v)}, id {Kimlik.Deger(v.Id)})" }
                    };
                }
                finally
                {
                    // A failed cleanup is swallowed so that it cannot replace the returned image
                    // or an exception already in flight.
                    try { Directory.Delete(dizin, true); } catch { /* geçici dosya silinemese de tamam */ }
                }
            }, saltOkunur: true);

        Kaydet("pafta_olustur", "Pafta oluştur",
            "Yeni pafta (sheet) oluşturur ve verilen görünüşleri yan yana yerleştirir.",
            Ozellik(("numara", T("string", "Pafta numarası (ör. \"A-101\")")),
                    ("ad", T("string", "Pafta adı (ör. \"Zemin Kat Planı\")")),
                    ("antet", T("string", "Antet tipi (boşsa ilk yüklü antet)")),
                    ("gorunusler", new JNesne { ["type"] = "array", ["items"] = T("string"),
                        ["description"] = "Yerleştirilecek görünüş id'leri veya adları" }),
                    ("olcek", T("integer", "Görünüşlere uygulanacak ölçek paydası (ör. 100)")),
                    ("aktif_yap", T("boolean", "Paftayı aç (varsayılan true)"))),
            null,
            b =>
            {
                var doc = b.Doc;
                var gorunusler = b.Liste("gorunusler").Select(o => GorunusCoz(b, o))
                                    .ToList();

                // SayfaOlustur picks the title block (antet or the first loaded one), lays the
                // views side by side inside it and places schedules as schedule instances.
                var p = b.Islem("Pafta oluştur", () => SayfaOlustur(b, doc, gorunusler));

                if (b.Mantik("aktif_yap", true))
                    b.UiDoc.RequestViewChange(doc.GetElement(Kimlik.Yap((long)p["id"])!) as View);

                return p;
            });
    }

    // ------------------------------------------------------------------
    // Yardımcılar
    // ------------------------------------------------------------------

    /// <summary>Kapalı bir kontur halkası oluşturur (çift nokta/aynı uç tolere edilir).</summary>
    private static CurveLoop Dongu(List<XYZ> noktalar, double z)
    {
        // Every point is moved to height z, and a point almost equal to the previous one is
        // dropped.
        var duzlenmis = new List<XYZ>();
        foreach (var p in noktalar.Select(n => new XYZ(n.X, n.Y, z)))
            if (duzlenmis.Count == 0 || !duzlenmis[^1].IsAlmostEqualTo(p)) duzlenmis.Add(p);
        // A closing point equal to the first is removed, because the last segment below wraps back
        // to the start anyway. For example, (0,0),(1,0),(1,0),(1,1),(0,0) reduces to three points
        // and three lines.
        if (duzlenmis.Count > 1 && duzlenmis[0].IsAlmostEqualTo(duzlenmis[^1]))
            duzlenmis.RemoveAt(duzlenmis.Count - 1);
        if (duzlenmis.Count < 3)
            throw new AracHatasi("Kapalı sınır için en az 3 farklı nokta gerekli.");

        var dongu = new CurveLoop();
        for (int i = 0; i < duzlenmis.Count; i++)
            dongu.Append(Line.CreateBound(duzlenmis[i], duzlenmis[(i + 1) % duzlenmis.Count]));
        return dongu;
    }

    /// <summary>Bir odanın dış sınırını z yüksekliğine taşır.</summary>
    private static CurveLoop OdaDongusu(Room oda, double z)
    {
        // Boundaries are measured at the finish faces rather than at wall centres or cores.
        var secenek = new SpatialElementBoundaryOptions
        {
            SpatialElementBoundaryLocation = SpatialElementBoundaryLocation.Finish
        };
        var sinirlar = oda.GetBoundarySegments(secenek);
        if (sinirlar is null || sinirlar.Count == 0)
            throw new AracHatasi($"Oda {Kimlik.Deger(oda.Id)} kapalı bir sınıra sahip değil.");

        var dongu = new CurveLoop();
        // Only the first boundary loop is used. The shift is z minus the Z of that loop's first
        // point: a start point at 3 and z = 0 gives a translation of -3 applied to every segment.
        var donusum = Transform.CreateTranslation(new XYZ(0, 0, z - sinirlar[0][0].GetCurve().GetEndPoint(0).Z));
        foreach (var s in sinirlar[0])
            dongu.Append(s.GetCurve().CreateTransformed(donusum));
        return dongu;
    }

    /// <summary>Bir seviyenin hemen üstündeki seviye.</summary>
    private static Level? UstSeviye(Document doc, Level alt) =>
        new FilteredElementCollector(doc).OfClass(typeof(Level)).Cast<Level>()
            .Where(l => l.Elevation > alt.Elevation + 1e-6)
            .OrderBy(l => l.Elevation).FirstOrDefault();

    /// <summary>BuiltInParameter'e iç birimde değer yazar; parametre yoksa veya salt okunursa sessizce atlar.</summary>
    private static void ParametreYaz(Element e, BuiltInParameter bip, double deger)
    {
        var p = e.get_Parameter(bip);
        // Values are passed in internal units with no conversion. A missing or read-only parameter
        // is skipped without an error.
        if (p is not null && !p.IsReadOnly) p.Set(deger);
    }

    /// <summary>
    /// The same pattern for ElementId-valued parameters; only the value type differs from the
    /// overload above.
    /// </summary>
    private static void ParametreYaz(Element e, BuiltInParameter bip, ElementId deger)
    {
        var p = e.get_Parameter(bip);
        if (p is not null && !p.IsReadOnly) p.Set(deger);
    }
}

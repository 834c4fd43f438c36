/*
 * Registers the modelling tools. Each is registered through Kaydet with a name, a title, a
 * description, a parameter schema built by Ozellik, a list of required parameter names (or null)
 * and a handler that receives the call context b. Every handler reads and checks its arguments
 * through b, and throws AracHatasi for bad input before it touches the model. It then makes all
 * document changes inside a single b.Islem call, whose lambda result becomes the handler's data.
 * Lengths read from arguments go through b.Ic before they are combined with level elevations, and
 * lengths that are reported back go through b.Dis. Each handler returns a JNesne summary of the
 * created elements.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Architecture;
using Autodesk.Revit.DB.Structure;
using Autodesk.Revit.UI;

namespace RalnoRel;

public static partial class Araclar
{
    /// <summary>
    /// Modelleme araçları: duvar, döşeme, çatı, kapı/pencere, aile, kolon,
    /// seviye, aks, oda, çizgi ve yazı.
    /// </summary>
    private static void ModellemeAraclari()
    {
        // The string array after the schema lists the required parameters; here only noktalar is
        // required, so every other argument falls back to a default inside the handler.
        Kaydet("duvar_olustur", "Duvar oluştur",
            "Noktalar boyunca duvar(lar) çizer (her ardışık nokta çifti bir duvar). Noktalar duvar " +
            "EKSENİDİR. Kapalı oda için `kapali: true`. Yükseklik verilmezse ve üst seviye yoksa 3 m.",
            Ozellik(
                ("noktalar", Noktalar("Duvar ekseni noktaları [[x,y], ...], en az 2")),
                ("kapali", T("boolean", "Son noktayı ilk noktaya bağla")),
                ("tip", T("string", "Duvar tipi (\"Basic Wall: Generic - 200mm\" gibi; boşsa varsayılan)")),
                ("seviye", T("string", "Taban seviyesi (boşsa aktif görünüşün seviyesi)")),
                ("ust_seviye", T("string", "Üst bağlantı seviyesi (verilirse yükseklik ona bağlanır)")),
                ("yukseklik", T("number", "Bağlantısız yükseklik (proje birimi)")),
                ("taban_ofseti", T("number", "Seviyeden taban ofseti (proje birimi)")),
                ("tasiyici", T("boolean", "Taşıyıcı duvar"))),
            new[] { "noktalar" }, b =>
            {
                // The base level is resolved first because its elevation is the default z for the
                // points and the reference for the height calculation below.
                var seviye = b.Seviye("seviye");
                var tip = b.Tip(b.Metin("tip"), BuiltInCategory.OST_Walls, typeof(WallType),
                    ElementTypeGroup.WallType);
                // Düşey koordinatları seviyeye sabitle.
                var noktalar = b.Noktalar("noktalar", seviye.Elevation)
                    .Select(p => new XYZ(p.X, p.Y, seviye.Elevation)).ToList();
                // The count is checked after any empty input has been read. Closing is added only
                // afterwards, so the two-point minimum applies to the points as given.
                if (noktalar.Count < 2)
                    throw new AracHatasi("En az 2 nokta gerekli.");
                // Closing needs more than two points. With [A,B] an extra A would only add a wall
                // back over A→B, so it is skipped. With [A,B,C] the list becomes [A,B,C,A] and
                // yields three walls.
                if (b.Mantik("kapali") && noktalar.Count > 2)
                    noktalar.Add(noktalar[0]);
                // ust stays null unless ust_seviye is given, and that null selects the height
                // fallbacks in the next statement.
                var ust = b.Var("ust_seviye") ? b.Seviye("ust_seviye") : null;
                // The height is chosen in order. An explicit yukseklik wins. Without an upper
                // level, 3 m converted to internal units is used. Otherwise the height is the
                // elevation difference. For example, a base at 0 and an upper level at 3.5 m with
                // no yukseklik gives 3.5 m.
                var yukseklik = b.SayiN("yukseklik") is {} dy ? b.Ic(dy)
                    : ust is null ? UnitUtils.ConvertToInternalUnits(3, UnitTypeId.Meters)
                    : ust.Elevation - seviye.Elevation;
                // A missing taban_ofseti defaults to 0 before conversion, so the base offset is
                // always a number.
                var ofset = b.Ic(b.Sayi("taban_ofseti", 0));
                var tasiyici = b.Mantik("tasiyici");

                // All segments are created in one b.Islem call, and the returned id list is what
                // the summary counts.
                var idler = b.Islem("Duvar oluştur", () =>
                {
                    var liste = new List<ElementId>();
                    for (var i = 0; i + 1 < noktalar.Count; i++)
                    {
                        // Consecutive points less than 0.001 internal units apart are skipped, so
                        // a repeated point yields no wall. The created count can therefore be
                        // lower than the number of point pairs.
                        if (noktalar[i].DistanceTo(noktalar[i + 1]) < 0.001) continue;
                        // The arguments are the wall type, the base level, the unconnected height,
                        // the base offset, false for the flip flag and the structural flag. The
                        // height is passed even when an upper level is bound next.
                        var duvar = Wall.Create(b.Doc, Line.CreateBound(noktalar[i], noktalar[i + 1]),
                            tip.Id, seviye.Id, yukseklik, ofset, false, tasiyici);
                        // With an upper level, the wall's top constraint is set to that level, so
                        // its height follows the level rather than the value passed to
                        // Wall.Create.
                        if (ust is not null)
                            ParametreYaz(duvar, BuiltInParameter.WALL_HEIGHT_TYPE, ust.Id);
                        liste.Add(duvar.Id);
                    }
                    return liste;
                });
                // The yukseklik field names the upper level when one is bound. Otherwise it
                // reports the numeric height through b.Dis.
                return new JNesne
                {
                    ["birim"] = b.Birim,
                    ["olusturulan"] = idler.Count,
                    ["idler"] = b.IdListesi(idler),
                    ["tip"] = TipTamAd(tip),
                    ["seviye"] = seviye.Name,
                    ["yukseklik"] = ust is not null ? $"üst seviye: {ust.Name}" : b.Dis(yukseklik),
                };
            });

        // Passing null as the required list leaves every argument optional at schema level; the
        // handler itself demands either oda or at least three sinir points.
        Kaydet("doseme_olustur", "Döşeme / tavan oluştur",
            "Sınır noktalarından ya da bir odanın sınırından döşeme veya tavan oluşturur.",
            Ozellik(
                ("sinir", Noktalar("Kapalı sınır noktaları [[x,y], ...] (son nokta tekrar edilmez)")),
                ("oda", T("integer", "Sınır yerine bu odanın iç sınırını kullan (oda id)")),
                ("tur", Secenek("doseme (varsayılan) veya tavan", "doseme", "tavan")),
                ("tip", T("string", "Döşeme/tavan tipi (boşsa varsayılan)")),
                ("seviye", T("string", "Seviye (boşsa aktif görünüşün seviyesi; oda verilirse odanın seviyesi)")),
                ("ofset", T("number", "Seviyeden yükseklik ofseti (tavanda varsayılan 2.6 m)")),
                ("tasiyici", T("boolean", "Taşıyıcı döşeme"))),
            null, b =>
            {
                // Any tur other than "tavan", including a missing one, produces a floor.
                var tavan = b.Metin("tur") == "tavan";
                var kat = tavan ? BuiltInCategory.OST_Ceilings : BuiltInCategory.OST_Floors;
                var tip = b.Tip(b.Metin("tip"), kat, tavan ? typeof(CeilingType) : typeof(FloorType),
                    tavan ? ElementTypeGroup.CeilingType : ElementTypeGroup.FloorType);
                var tasiyici = b.Mantik("tasiyici");
                // A ceiling with no ofset is raised 2.6 m above its level, while a floor stays at
                // 0. An explicit ofset overrides both.
                var ofset = b.SayiN("ofset") is {} o ? b.Ic(o)
                    : tavan ? UnitUtils.ConvertToInternalUnits(2.6, UnitTypeId.Meters) : 0;

                Level taban;
                var dis = new List<CurveLoop>();
                // When oda is given it takes priority, and sinir and seviye are not read at all.
                if (b.Var("oda"))
                {
                    // This is a direct cast, so an element that is not a Room fails here with a
                    // cast exception rather than with AracHatasi.
                    var oda = (Room)b.ElemanArg("oda");
                    // The level comes from the room, not from the seviye argument. If the LevelId
                    // does not resolve, the cast of null leaves taban null, which is caught below.
                    taban = (Level)b.Doc.GetElement(oda.LevelId);
                    var opt = new SpatialElementBoundaryOptions();
                    // Each inner list of boundary segments becomes one CurveLoop, so a room with
                    // an island yields an outer loop plus inner loops. Floor.Create and
                    // Ceiling.Create then receive all of them.
                    var sinirlar = oda.GetBoundarySegments(opt);
                    if (sinirlar is null || sinirlar.Count == 0)
                        throw new AracHatasi("Odanın sınırı bulunamadı (alanı 0 olabilir).");
                    foreach (var s in sinirlar)
                    {
                        var halka = new CurveLoop();
                        foreach (var seg in s) halka.Append(seg.GetCurve());
                        dis.Add(halka);
                    }
                }
                else
                {
                    taban = b.Seviye("seviye");
                    // Points with no z take the level elevation, so the loop lies in the level's
                    // plane.
                    var noktalar = b.Noktalar("sinir", taban.Elevation);
                    if (noktalar.Count < 3)
                        throw new AracHatasi("En az 3 sınır noktasına ihtiyaç var ya da `oda` verin.");
                    var halka = new CurveLoop();
                    // The modulo index joins the last point back to the first: four points give
                    // edges 0→1, 1→2, 2→3 and 3→0. Edges of 0.001 or less are skipped, so a
                    // repeated first point at the end adds no zero-length line.
                    for (var i = 0; i < noktalar.Count; i++)
                        if (noktalar[i].DistanceTo(noktalar[(i + 1) % noktalar.Count]) > 0.001)
                            halka.Append(Line.CreateBound(noktalar[i], noktalar[(i + 1) % noktalar.Count]));
                    dis.Add(halka);
                }
                // This check matters only on the room path. The point path gets its level from
                // b.Seviye.
                if (taban is null)
                    throw new AracHatasi("Döşeme/tavan için geçerli bir seviye bulunamadı (seviye belirtin).");

                var eleman = b.Islem(tavan ? "Tavan oluştur" : "Döşeme oluştur", () =>
                {
                    // Floor.Create receives the structural flag, null for the slope arrow and a
                    // slope of 0, so floors are always created flat.
                    Element yeni = tavan
                        ? Ceiling.Create(b.Doc, dis, tip.Id, taban.Id)
                        : Floor.Create(b.Doc, dis, tip.Id, taban.Id, tasiyici, null, 0);
                    // The offset is applied after creation through the height-above-level
                    // parameter, which is why ofset is computed in internal units beforehand.
                    ParametreYaz(yeni, tavan ? BuiltInParameter.CEILING_HEIGHTABOVELEVEL_PARAM
                        : BuiltInParameter.FLOOR_HEIGHTABOVELEVEL_PARAM, ofset);
                    return yeni;
                });

                return new JNesne
                {
                    ["birim"] = b.Birim,
                    ["id"] = Kimlik.Deger(eleman.Id),
                    ["tip"] = TipTamAd(tip),
                    ["seviye"] = taban.Name,
                    ["cevre"] = b.Dis(dis.Sum(h => h.GetExactLength())),
                };
            });

        Kaydet("cati_olustur", "Çatı oluştur",
            "Ayak izi (footprint) çatısı oluşturur. `egim` tüm kenarlara uygulanır (0 = düz çatı). " +
            "Beşik çatı için `egimli_kenarlar` ile yalnızca eğimli kenarların sırasını ver (0 = ilk nokta→ikinci nokta).",
            Ozellik(
                ("sinir", Noktalar("Çatı ayak izi noktaları [[x,y], ...] (genelde duvar dış yüzleri + saçak)")),
                ("tip", T("string", "Çatı tipi (boşsa varsayılan)")),
                ("seviye", T("string", "Çatının oturduğu seviye")),
                ("egim", T("number", "Eğim açısı, derece (varsayılan 30; 0 = düz)")),
                ("egimli_kenarlar", new JNesne
                {
                    ["type"] = "array",
                    ["items"] = T("integer"),
                    ["description"] = "Eğim tanımlayan kenar sıraları (boşsa hepsi)",
                }),
                ("ofset", T("number", "Seviyeden taban ofseti (proje birimi)"))),
            new[] { "sinir" }, b =>
            {
                // The level is needed both for the footprint's elevation and as the host level of
                // NewFootPrintRoof.
                var seviye = b.Seviye("seviye");
                // Because of the as RoofType conversion, tip may be null. In that case the default
                // roof type is fetched inside the transaction.
                var tip = b.Tip(b.Metin("tip"), BuiltInCategory.OST_Roofs, typeof(RoofType),
                    ElementTypeGroup.RoofType) as RoofType;
                // The footprint is built from the sinir points at the level's elevation.
                var dongu = Dongu(b.Noktalar("sinir"), seviye.Elevation);
                var egim = b.Sayi("egim", 30);
                // Each edge index is parsed through Baglam.SayiCevir and truncated to int, so 1.7
                // becomes 1. An empty list means every edge may slope.
                var kenarlar = b.Liste("egimli_kenarlar").Select(x => (int)Baglam.SayiCevir(x, "egimli_kenarlar")).ToList();
                // Keeping ofset null when it is absent leaves the roof's level offset parameter
                // untouched, rather than writing 0 to it.
                var ofset = b.SayiN("ofset") is {} d ? b.Ic(d) : (double?)null;

                // The edges get their slopes in OlusturCati, which copies the loop into the CurveArray
                // that NewFootPrintRoof takes; without a type the default roof type is used.
                var roof = b.Islem("Çatı oluştur", () => OlusturCati(b, dongu, seviye,
                    tip ?? (RoofType)b.Doc.GetElement(b.Doc.GetDefaultElementTypeId(ElementTypeGroup.RoofType)),
                    egim, kenarlar, ofset));
                return new JNesne
                {
                    ["birim"] = b.Birim,
                    ["id"] = Kimlik.Deger(roof.Id),
                    ["tip"] = TipTamAd(tip),
                    ["seviye"] = seviye.Name,
                    ["egim_derece"] = egim,
                };
            });

        Kaydet("kapi_pencere_ekle", "Kapı / pencere ekle",
            "Duvara kapı veya pencere yerleştirir. Konum duvar üzerindeki nokta [x,y] ya da duvar " +
            "başlangıcından `mesafe` ile verilir.",
            Ozellik(
                ("duvar", T("integer", "Ev sahibi duvar id")),
                ("tur", Secenek("kapi (varsayılan) veya pencere", "kapi", "pencere")),
                ("tip", T("string", "Kapı/pencere tipi (\"Aile: Tip\"; boşsa ilk yüklü tip)")),
                ("konum", Nokta("Duvar üzerindeki nokta [x, y] (duvara izdüşürülür)")),
                ("mesafe", T("number", "Konum yerine: duvar başlangıcından açıklık merkezine mesafe")),
                ("parapet", T("number", "Pencere parapet (denizlik) yüksekliği")),
                ("yuzu_cevir", T("boolean", "Açılış yönünü (iç/dış) çevir")),
                ("eli_cevir", T("boolean", "Menteşe tarafını (sağ/sol) çevir"))),
            new[] { "duvar" }, b =>
            {
                // The host wall is resolved first because both positioning modes below depend on
                // its location curve.
                var duvar = b.Duvar("duvar");
                bool pencere = b.Metin("tur") == "pencere";
                var kat = pencere ? BuiltInCategory.OST_Windows : BuiltInCategory.OST_Doors;
                // A wall without a LocationCurve cannot carry an opening position, so it is
                // rejected with a message naming its id.
                var duvarCurve = (duvar.Location as LocationCurve)?.Curve
                    ?? throw new AracHatasi($"Id {Kimlik.Deger(duvar.Id)} duvarının konum eğrisi yok; " +
                        "kapı/pencere duvara yerleştirilir.");

                XYZ hedef;
                // konum takes priority over mesafe. The given point is projected onto the wall
                // curve, so a point slightly off the wall still lands on it.
                if (b.Var("konum"))
                    hedef = Projelendir(b.Nokta("konum", 0), duvarCurve);
                else
                {
                    if (!b.Var("mesafe"))
                        throw new AracHatasi("`konum` veya `mesafe` verin.");
                    // Evaluate with normalized set to true expects a 0 to 1 parameter, so the
                    // distance is divided by the curve length. For example, 2 m along a 5 m wall
                    // gives 0.4.
                    hedef = duvarCurve.Evaluate(b.Ic(b.Sayi("mesafe")) / duvarCurve.Length, true);
                }

                FamilyInstance kapiPencere;
                try
                {
                    // The family type is looked up inside the transaction lambda, so a lookup
                    // failure also passes through the catch below.
                    kapiPencere = b.Islem(pencere ? "Pencere ekle" : "Kapı ekle", () =>
                    {
                        var tip = b.AileTipi(b.Metin("tip"), kat);
                        // The hosted overload places the instance in the wall, on the wall's own
                        // level. If that element is not a Level, the as conversion passes null.
                        var yeni = b.Doc.Create.NewFamilyInstance(hedef, tip, duvar,
                            b.Doc.GetElement(duvar.LevelId) as Level, StructuralType.NonStructural);
                        // Flips are applied after creation, so they act on the orientation Revit
                        // chose at placement.
                        if (b.Mantik("yuzu_cevir"))
                            yeni.flipFacing();
                        if (b.Mantik("eli_cevir"))
                            yeni.flipHand();
                        // The sill height is written only for windows and only when parapet is
                        // given; for doors a parapet value is ignored.
                        if (pencere && b.Var("parapet"))
                            ParametreYaz(yeni, BuiltInParameter.INSTANCE_SILL_HEIGHT_PARAM, b.Ic(b.Sayi("parapet")));
                        return yeni;
                    });
                }
                catch (Exception hata) when (hata is not AracHatasi)
                {
                    // Any non-AracHatasi exception, such as a Revit placement error, is rewrapped
                    // with its message. AracHatasi is excluded by the filter and propagates
                    // unchanged.
                    throw new AracHatasi($"Kapı/pencere yerleştirilemedi: " +
                        $"{hata.Message} — yerleşim noktasını/duvarı kontrol et.");
                }

                // When the instance has no LocationPoint, konum is reported as null instead of
                // failing.
                var p = kapiPencere.Location as LocationPoint;
                return new JNesne
                {
                    ["id"] = Kimlik.Deger(kapiPencere.Id),
                    ["tip"] = TipTamAd(kapiPencere.Symbol),
                    ["duvar"] = Kimlik.Deger(duvar.Id),
                    ["konum"] = p is null ? null : new JNesne { ["x"] = b.Dis(p.Point.X), ["y"] = b.Dis(p.Point.Y) },
                    ["genislik"] = b.Dis((kapiPencere.get_Parameter(BuiltInParameter.DOOR_WIDTH) ?? kapiPencere.Symbol.get_Parameter(BuiltInParameter.DOOR_WIDTH))?.AsDouble() ?? 0),
                    ["yukseklik"] = b.Dis((kapiPencere.get_Parameter(BuiltInParameter.DOOR_HEIGHT) ?? kapiPencere.Symbol.get_Parameter(BuiltInParameter.DOOR_HEIGHT))?.AsDouble() ?? 0),
                };
            });

        Kaydet("aile_yerlestir", "Aile yerleştir",
            "Yüklü bir aile tipinden (mobilya, ekipman, genel model, aydınlatma, kiriş...) bir veya " +
            "çok örnek yerleştirir. Çizgi tabanlı ailelerde (kiriş vb.) `bitis` ver. Duvar barındırmalı " +
            "ailelerde `host` ver.",
            Ozellik(
                ("tip", T("string", "Aile tipi: \"Aile: Tip\", tip adı veya id")),
                ("kategori", T("string", "Aramayı daraltmak için kategori (isteğe bağlı)")),
                ("konum", Nokta("Yerleşim noktası [x, y] veya [x, y, z]")),
                ("konumlar", Noktalar("Birden çok örnek için noktalar (konum yerine)")),
                ("bitis", Nokta("Çizgi tabanlı aile için bitiş noktası")),
                ("seviye", T("string", "Seviye (boşsa aktif görünüşün seviyesi)")),
                ("ofset", T("number", "Seviyeden yükseklik")),
                ("donus", T("number", "Düşey eksen etrafında dönüş, derece")),
                ("host", T("integer", "Ev sahibi eleman id (duvar, döşeme...)"))),
            new[] { "tip" }, b =>
            {
                var seviye = b.Seviye("seviye");
                // The category narrows the type search only when given; a null kat leaves
                // b.AileTipi free to match any category.
                var kat = b.Var("kategori") ? KategoriBul(b, b.Metin("kategori")!) : (BuiltInCategory?)null;
                // konumlar, when given, replaces konum. Otherwise a single-element list is built,
                // so the placement loop handles both cases the same way.
                var noktalar = b.Var("konumlar") ? b.Noktalar("konumlar", seviye.Elevation)
                    : new List<XYZ> { b.Nokta("konum", seviye.Elevation) };
                var host = b.Var("host") ? b.ElemanArg("host") : null;
                var donus = b.Sayi("donus");
                var ofset = b.SayiN("ofset") is {} o ? b.Ic(o) : (double?)null;
                // A null bitis means point-based placement; a value switches to line-based
                // placement unless a host is also given.
                var bitis = b.NoktaN("bitis", seviye.Elevation);

                // OlusturOgeleri places each point by the family's placement type (line-based, hosted,
                // work plane or level based) and applies ofset and donus.
                var idler = b.Islem("Aile yerleştir", () =>
                    OlusturOgeleri(b, kat, noktalar, bitis, seviye, host, ofset, donus));
                return new JNesne
                {
                    ["birim"] = b.Birim,
                    ["olusturulan"] = idler.Count,
                    ["idler"] = b.IdListesi(idler),
                    ["elemanlar"] = idler.Take(20).Select(id =>
                    {
                        var e = b.Doc.GetElement(id);
                        var p = e.Location as LocationPoint;
                        return (object)new JNesne
                        {
                            ["id"] = Kimlik.Deger(id),
                            ["aile"] = (e as FamilyInstance)?.Symbol.Family.Name,
                            ["x"] = p is null ? null : b.Dis(p.Point.X),
                            ["y"] = p is null ? null : b.Dis(p.Point.Y),
                        };
                    }).ToList(),
                };
            });

        Kaydet("kolon_olustur", "Kolon oluştur",
            "Noktalara mimari veya taşıyıcı kolon yerleştirir. Üst seviye verilmezse bir üst seviyeye, " +
            "o da yoksa `yukseklik` kadar uzanır.",
            Ozellik(
                ("noktalar", Noktalar("Kolon merkezleri [[x,y], ...]")),
                ("tip", T("string", "Kolon tipi (boşsa ilk yüklü kolon tipi)")),
                ("tasiyici", T("boolean", "Taşıyıcı kolon (Structural Columns). Varsayılan false: mimari kolon")),
                ("seviye", T("string", "Taban seviyesi")),
                ("ust_seviye", T("string", "Üst seviye")),
                ("yukseklik", T("number", "Üst seviye yoksa kolon yüksekliği (varsayılan 3 m)")),
                ("donus", T("number", "Dönüş, derece"))),
            new[] { "noktalar" }, b =>
            {
                var seviye = b.Seviye("seviye");
                var tasiyici = b.Mantik("tasiyici");
                var kat = tasiyici ? BuiltInCategory.OST_StructuralColumns : BuiltInCategory.OST_Columns;
                // The top is chosen in order. An explicit ust_seviye is used first. If there is
                // none and yukseklik is given, ust is null and the fixed height applies. Otherwise
                // UstSeviye looks up the next level, and if that returns null the column also
                // falls back to a fixed height.
                var ust = b.Var("ust_seviye") ? b.Seviye("ust_seviye")
                    : b.Var("yukseklik") ? null : UstSeviye(b.Doc, seviye);
                // This height is used only when ust is null: with no upper level found and no
                // yukseklik, columns are 3 m tall.
                var yukseklik = b.SayiN("yukseklik") is {} d ? b.Ic(d)
                    : UnitUtils.ConvertToInternalUnits(3, UnitTypeId.Meters);
                var donus = b.Sayi("donus");
                // All points are forced onto the base level's elevation, whatever z values were
                // supplied.
                var noktalar = b.Noktalar("noktalar", seviye.Elevation)
                    .Select(p => new XYZ(p.X, p.Y, seviye.Elevation)).ToList();

                var idler = b.Islem("Kolon oluştur", () =>
                {
                    var tip = b.AileTipi(b.Metin("tip"), kat);
                    var liste = new List<ElementId>();
                    foreach (var nokta in noktalar)
                    {
                        // Structural columns are placed with StructuralType.Column and
                        // architectural ones with NonStructural, matching the category chosen
                        // above.
                        var kolon = b.Doc.Create.NewFamilyInstance(nokta, tip, seviye,
                            tasiyici ? StructuralType.Column : StructuralType.NonStructural);
                        // The base level and a zero base offset are written explicitly, so the
                        // column's bottom sits exactly on seviye.
                        ParametreYaz(kolon, BuiltInParameter.FAMILY_BASE_LEVEL_PARAM, seviye.Id);
                        ParametreYaz(kolon, BuiltInParameter.FAMILY_BASE_LEVEL_OFFSET_PARAM, 0.0);
                        if (ust is not null)
                        {
                            ParametreYaz(kolon, BuiltInParameter.FAMILY_TOP_LEVEL_PARAM, ust.Id);
                            ParametreYaz(kolon, BuiltInParameter.FAMILY_TOP_LEVEL_OFFSET_PARAM, 0.0);
                        }
                        else
                        {
                            // Without an upper level, the top is bound to the base level itself,
                            // raised by yukseklik. For example, 3 m gives a top 3 m above the
                            // base.
                            ParametreYaz(kolon, BuiltInParameter.FAMILY_TOP_LEVEL_PARAM, seviye.Id);
                            ParametreYaz(kolon, BuiltInParameter.FAMILY_TOP_LEVEL_OFFSET_PARAM, yukseklik);
                        }
                        if (Math.Abs(donus) > 1e-9)
                            ElementTransformUtils.RotateElement(b.Doc, kolon.Id,
                                Line.CreateBound(nokta, nokta + XYZ.BasisZ), Baglam.Rad(donus));
                        liste.Add(kolon.Id);
                    }
                    return liste;
                });
                return new JNesne
                {
                    ["birim"] = b.Birim,
                    ["olusturulan"] = idler.Count,
                    ["idler"] = b.IdListesi(idler),
                    ["seviye"] = seviye.Name,
                    ["ust"] = ust is not null ? ust.Name : "+" + b.Dis(yukseklik),
                };
            });

        Kaydet("seviye_olustur", "Seviye oluştur",
            "Yeni seviye (kat) oluşturur ve istenirse kat planı görünüşünü de açar.",
            Ozellik(
                ("ad", T("string", "Seviye adı (ör. \"1. Kat\")")),
                ("kot", T("number", "Kot (proje birimi)")),
                ("plan_olustur", T("boolean", "Kat planı görünüşü oluştur (varsayılan true)")),
                ("tavan_plani_olustur", T("boolean", "Tavan planı görünüşü oluştur (varsayılan false)"))),
            new[] { "kot" }, b =>
            {
                // SayiZ is used here, so kot, the only required argument, must be present.
                var kot = b.Ic(b.SayiZ("kot"));
                var ad = b.Metin("ad");
                var sonuc = b.Islem("Seviye oluştur", () =>
                {
                    var seviye = Level.Create(b.Doc, kot);
                    // The name is set only when ad is given; otherwise the level keeps the name
                    // Revit assigned.
                    if (ad is not null) seviye.Name = ad;
                    var cikti = new JNesne
                    {
                        ["id"] = Kimlik.Deger(seviye.Id),
                        ["ad"] = seviye.Name,
                        ["kot"] = b.Dis(kot),
                    };
                    // View family types are collected once and searched for both the floor plan
                    // and the ceiling plan.
                    var viewTypeler = new FilteredElementCollector(b.Doc)
                        .OfClass(typeof(ViewFamilyType)).Cast<ViewFamilyType>().ToList();
                    // Floor plans are created by default, ceiling plans only on request. If no
                    // matching view family type exists, that view is skipped silently and its key
                    // is absent from the output.
                    if (b.Mantik("plan_olustur", true) &&
                        viewTypeler.FirstOrDefault(t => t.ViewFamily == ViewFamily.FloorPlan) is {} plan)
                        cikti["plan"] = Kimlik.Deger(ViewPlan.Create(b.Doc, plan.Id, seviye.Id).Id);
                    if (b.Mantik("tavan_plani_olustur") &&
                        viewTypeler.FirstOrDefault(t => t.ViewFamily == ViewFamily.CeilingPlan) is {} tavan)
                        cikti["tavan_plani"] = Kimlik.Deger(ViewPlan.Create(b.Doc, tavan.Id, seviye.Id).Id);
                    return cikti;
                });
                // birim is added after the transaction because the object is built inside the
                // lambda.
                sonuc["birim"] = b.Birim;
                return sonuc;
            });

        Kaydet("aks_olustur", "Aks oluştur",
            "Aks (grid) çizgileri oluşturur. Ya `cizgiler` ile tek tek ya da `x_konumlari` / " +
            "`y_konumlari` ile düzenli aks sistemi verilir (x akslarına 1,2,3..., y akslarına A,B,C... " +
            "adı verilir).",
            Ozellik(
                ("cizgiler", new JNesne
                {
                    ["type"] = "array",
                    ["items"] = new JNesne
                    {
                        ["type"] = "object",
                        ["properties"] = Ozellik(("baslangic", Nokta()), ("bitis", Nokta()), ("ad", T("string"))),
                    },
                    ["description"] = "[{baslangic, bitis, ad}, ...]",
                }),
                ("x_konumlari", new JNesne
                {
                    ["type"] = "array", ["items"] = T("number"),
                    ["description"] = "Düşey aksların x değerleri",
                }),
                ("y_konumlari", new JNesne
                {
                    ["type"] = "array", ["items"] = T("number"),
                    ["description"] = "Yatay aksların y değerleri",
                }),
                ("tasma", T("number", "Aksların uç akslardan taşma payı (varsayılan 2 m)"))),
            null, b =>
            {
                // Explicit lines are collected first, and the regular grid system is appended
                // after them, so both inputs can be combined in one call.
                var cizgiler = new List<(XYZ A, XYZ B, string? Ad)>();
                foreach (var oge in b.Liste("cizgiler"))
                {
                    var j = oge as JNesne ?? throw new AracHatasi("`cizgiler` öğeleri {baslangic, bitis, ad} olmalı.");
                    // Points are read with 0 as the default z, and ad is kept only when it is a
                    // string.
                    cizgiler.Add((b.NoktaCevir(j["baslangic"], 0), b.NoktaCevir(j["bitis"], 0),
                        j.TryGetValue("ad", out var a) ? a as string : null));
                }
                var xs = b.Liste("x_konumlari").Select(x => b.Ic(Baglam.SayiCevir(x, "x_konumlari"))).ToList();
                var ys = b.Liste("y_konumlari").Select(x => b.Ic(Baglam.SayiCevir(x, "y_konumlari"))).ToList();
                var tasma = b.SayiN("tasma") is {} d ? b.Ic(d) : UnitUtils.ConvertToInternalUnits(2, UnitTypeId.Meters);
                if (xs.Count > 0 || ys.Count > 0)
                {
                    // Each grid spans the full range of the other direction plus tasma. For
                    // example, xs [0,6] and ys [0,4] in metres with a 2 m tasma make x grids run
                    // from y -2 to 6 and y grids from x -2 to 8. If one list is empty, its range
                    // collapses to 0 ± tasma.
                    var minX = (xs.Count > 0 ? xs.Min() : 0) - tasma;
                    var maxX = (xs.Count > 0 ? xs.Max() : 0) + tasma;
                    var minY = (ys.Count > 0 ? ys.Min() : 0) - tasma;
                    var maxY = (ys.Count > 0 ? ys.Max() : 0) + tasma;
                    for (var i = 0; i < xs.Count; i++)
                        cizgiler.Add((new XYZ(xs[i], minY, 0), new XYZ(xs[i], maxY, 0), (i + 1).ToString()));
                    for (var i = 0; i < ys.Count; i++)
                        cizgiler.Add((new XYZ(minX, ys[i], 0), new XYZ(maxX, ys[i], 0), HarfAdi(i)));
                }
                if (cizgiler.Count == 0)
                    throw new AracHatasi("`cizgiler` veya `x_konumlari` / `y_konumlari` gerekli.");

                var akslar = b.Islem("Aks oluştur", () =>
                {
                    var liste = new List<object>();
                    foreach (var (A, B, ad) in cizgiler)
                    {
                        // Both ends are flattened to z 0 before the grid line is created.
                        var grid = Grid.Create(b.Doc, Line.CreateBound(
                            new XYZ(A.X, A.Y, 0), new XYZ(B.X, B.Y, 0)));
                        if (ad is not null)
                        {
                            // If the name cannot be set, for example because it is already taken,
                            // the grid is kept under its automatic name and a warning records the
                            // name it got.
                            try { grid.Name = ad; }
                            catch { b.Uyarilar.Add($"\"{ad}\" adı kullanılıyor; aks {grid.Name} adıyla oluşturuldu."); }
                        }
                        liste.Add(new JNesne { ["id"] = Kimlik.Deger(grid.Id), ["ad"] = grid.Name });
                    }
                    return liste;
                });
                // No birim is returned because the result contains only ids and names.
                return new JNesne { ["olusturulan"] = akslar.Count, ["akslar"] = akslar };
            });

        Kaydet("oda_olustur", "Oda oluştur",
            "Kapalı duvarlar içindeki noktaya oda yerleştirir ya da `otomatik: true` ile seviyedeki tüm " +
            "kapalı alanlara oda koyar. İstenirse plan görünüşünde oda etiketi ekler.",
            Ozellik(
                ("seviye", T("string", "Seviye (boşsa aktif görünüşün seviyesi)")),
                ("nokta", Nokta("Oda içindeki bir nokta [x, y]")),
                ("otomatik", T("boolean", "Seviyedeki tüm kapalı alanlara oda yerleştir")),
                ("ad", T("string", "Oda adı (ör. \"Salon\")")),
                ("numara", T("string", "Oda numarası")),
                ("etiketle", T("boolean", "Plan görünüşünde oda etiketi ekle (varsayılan true)"))),
            null, b =>
            {
                var seviye = b.Seviye("seviye");
                var otomatik = b.Mantik("otomatik");
                // Without otomatik a point is mandatory; the check runs before any transaction.
                if (!otomatik && !b.Var("nokta"))
                    throw new AracHatasi("`nokta` veya `otomatik: true` gerekli.");
                // The active view is reused only if it is a floor plan of the same level.
                // Otherwise the first non-template floor plan of that level is searched for, and
                // this may be null.
                var aktifPlan = b.UiDoc.ActiveView as ViewPlan;
                ViewPlan plan = aktifPlan?.GenLevel?.Id == seviye.Id
                    && aktifPlan.ViewType == ViewType.FloorPlan
                    ? aktifPlan
                    : new FilteredElementCollector(b.Doc).OfClass(typeof(ViewPlan)).Cast<ViewPlan>()
                        .FirstOrDefault(v => !v.IsTemplate && v.ViewType == ViewType.FloorPlan
                            && v.GenLevel?.Id == seviye.Id);
                // Tagging requires a plan view, so when none is found tags are skipped without an
                // error.
                bool etiketle = b.Mantik("etiketle", true) && plan is not null;

                var odalar = b.Islem("Oda oluştur", () =>
                {
                    var liste = new List<Room>();
                    if (otomatik)
                    {
                        // NewRooms2 fills the level's enclosed regions. ad and numara are not
                        // applied in this branch.
                        foreach (var id in b.Doc.Create.NewRooms2(seviye))
                            if (b.Doc.GetElement(id) is Room r) liste.Add(r);
                    }
                    else
                    {
                        var p = b.Nokta("nokta");
                        var room = b.Doc.Create.NewRoom(seviye, new UV(p.X, p.Y));
                        if (b.Var("ad")) room.Name = b.Metin("ad")!;
                        if (b.Var("numara")) room.Number = b.Metin("numara")!;
                        liste.Add(room);
                    }
                    // Regenerating makes the new rooms' Area and Location reflect their boundaries
                    // before the tagging and the summary read them.
                    b.Doc.Regenerate();
                    if (etiketle)
                        foreach (var room in liste)
                            if (room.Location is LocationPoint lp && room.Area > 0)
                                b.Doc.Create.NewRoomTag(new LinkElementId(room.Id),
                                    new UV(lp.Point.X, lp.Point.Y), plan!.Id);
                    return liste;
                });
                var sonuclar = odalar.Select(r => (object)new JNesne
                {
                    ["id"] = Kimlik.Deger(r.Id),
                    ["ad"] = r.Name,
                    ["numara"] = r.Number,
                    ["alan"] = b.AlanDis(r.Area),
                    ["kapali"] = r.Area > 0,
                }).ToList();
                // One warning covers every unenclosed room, in both the single and the automatic
                // mode.
                if (odalar.Any(r => r.Area <= 0))
                    b.Uyarilar.Add("Alanı 0 olan oda(lar) kapalı bir bölgede değil; duvarların birleştiğini kontrol edin.");
                return new JNesne
                {
                    ["birim"] = b.Birim,
                    ["alan_birimi"] = Birimler.Sembol(b.AlanBirimi),
                    ["olusturulan"] = sonuclar.Count,
                    ["odalar"] = sonuclar,
                    ["etiket_gorunusu"] = etiketle ? plan!.Name : null,
                };
            });

        Kaydet("cizgi_ciz", "Çizgi çiz",
            "Model çizgisi (3B, seviyede) veya detay çizgisi (yalnızca bir görünüşte) çizer.",
            Ozellik(
                ("noktalar", Noktalar("Noktalar [[x,y], ...] (en az 2)")),
                ("kapali", T("boolean", "Son noktayı ilk noktaya bağla")),
                ("tur", Secenek("model (varsayılan) veya detay", "model", "detay")),
                ("seviye", T("string", "Model çizgisi için seviye")),
                ("gorunus", T("integer", "Detay çizgisi için görünüş id (boşsa aktif görünüş)"))),
            new[] { "noktalar" }, b =>
            {
                // The points start at z 0. For model lines they are moved to the level's elevation
                // inside the transaction.
                var noktalar = b.Noktalar("noktalar", 0);
                if (noktalar.Count < 2)
                    throw new AracHatasi("En az 2 nokta gerekli.");
                // Unlike duvar_olustur, closing is applied for any count here; with two points the
                // extra point adds a segment back over the first.
                if (b.Mantik("kapali"))
                    noktalar.Add(noktalar[0]);
                bool detay = b.Metin("tur") == "detay";

                var idler = b.Islem("Çizgi çiz", () =>
                {
                    View? gorunus = null;
                    if (detay)
                    {
                        // A gorunus id that is not a View becomes null through the as conversion
                        // and fails the type check that follows.
                        gorunus = b.Var("gorunus") ? b.ElemanArg("gorunus") as View : b.UiDoc.ActiveView;
                        // The type pattern also rejects null, so a missing view and an unsupported
                        // view give the same message.
                        if (gorunus is not (ViewPlan or ViewSection or ViewSheet or ViewDrafting))
                            throw new AracHatasi("Detay çizgisi bir plan, kesit, görünüş ya da pafta gerektirir.");
                    }
                    SketchPlane? sk = null;
                    if (!detay)
                    {
                        // The level is resolved inside the transaction, and all points are moved
                        // to its elevation. A horizontal sketch plane at that height is created on
                        // each call.
                        var seviye = b.Seviye("seviye");
                        var z = seviye.Elevation;
                        noktalar = noktalar.Select(p => new XYZ(p.X, p.Y, z)).ToList();
                        sk = SketchPlane.Create(b.Doc, Plane.CreateByNormalAndOrigin(XYZ.BasisZ, new XYZ(0, 0, z)));
                    }
                    var liste = new List<ElementId>();
                    for (var i = 0; i + 1 < noktalar.Count; i++)
                    {
                        var cizgi = Line.CreateBound(noktalar[i], noktalar[i + 1]);
                        // gorunus is set whenever detay is true, and sk whenever it is false, so
                        // the null-forgiving operators match the branch taken.
                        CurveElement eleman = detay
                            ? b.Doc.Create.NewDetailCurve(gorunus!, cizgi)
                            : b.Doc.Create.NewModelCurve(cizgi, sk!);
                        liste.Add(eleman.Id);
                    }
                    return liste;
                });
                return new JNesne { ["olusturulan"] = idler.Count, ["idler"] = b.IdListesi(idler), ["tur"] = detay ? "detay" : "model" };
            });

        Kaydet("yazi_ekle", "Yazı ekle",
            "Görünüşe metin notu (TextNote) ekler. 3B görünüşlerde çalışmaz.",
            Ozellik(
                ("metin", T("string", "Yazı")),
                ("konum", Nokta("[x, y]")),
                ("gorunus", T("integer", "Görünüş id (boşsa aktif görünüş)")),
                ("tip", T("string", "Yazı tipi adı (boşsa varsayılan)"))),
            new[] { "metin", "konum" }, b =>
            {
                // With no gorunus argument, the active view is used.
                var gorunus = b.Var("gorunus") ? b.ElemanArg("gorunus") as View : b.UiDoc.ActiveView;
                // A null view and a 3D view are both rejected; other view types are passed to
                // TextNote.Create.
                if (gorunus is null || gorunus is View3D)
                    throw new AracHatasi("Yazı için plan, kesit, görünüş veya pafta gerekli (3B olmaz).");
                // A point with no z takes the view's associated level elevation, or 0 when the
                // view has none, such as a sheet.
                var p = b.Nokta("konum", gorunus.GenLevel?.Elevation ?? 0);
                // A null category lets b.Tip search text note types without a category filter; an
                // empty tip falls back to the default TextNoteType group.
                var tip = b.Tip(b.Metin("tip"), null, typeof(TextNoteType), ElementTypeGroup.TextNoteType);
                // metin is read with MetinZ inside the transaction, as required text.
                var not_ = b.Islem("Yazı ekle", () =>
                    TextNote.Create(b.Doc, gorunus.Id, p, b.MetinZ("metin"), tip.Id));
                return new JNesne { ["id"] = Kimlik.Deger(not_.Id), ["gorunus"] = gorunus.Name };
            });
    }

    /// <summary>Noktayı eğriye izdüşürür (kapı/pencere konumu duvar ekseni üzerine gelir).</summary>
    private static XYZ Projelendir(XYZ nokta, Curve egri) => egri.Project(nokta).XYZPoint;
}

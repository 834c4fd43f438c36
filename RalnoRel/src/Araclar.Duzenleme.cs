/*
 * Registers the editing tools of `Araclar`, each through one `Kaydet` call that supplies a key, a
 * title, a description, a property schema built with `Ozellik`, an optional list of required keys
 * and a handler lambda. Every handler reads its arguments from `b`, makes its document changes
 * inside a `b.Islem` call named for the operation, and returns a `JNesne` summary. The tools move,
 * rotate, mirror, copy, delete and select elements, set parameters, change or duplicate types,
 * assign materials and change per-view visibility and graphics. `geri_al` changes nothing itself
 * and only posts Revit's Undo or Redo command.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Events;

namespace RalnoRel
{
    public static partial class Araclar
    {
        /// <summary>
        /// Only registers the tools; no handler body runs until a tool is invoked with its `b`
        /// argument object.
        /// </summary>
        private static void DuzenlemeAraclari()
        {
            Kaydet("eleman_donustur", "Eleman taşı / döndür / aynala",
                "Elemanları taşır, düşey eksen etrafında döndürür ve/veya aynalar. " +
                "Birden çok işlem verilirse sırayla uygulanır: taşı → döndür → aynala.",
                Ozellik(("idler", Idler()), ("tasi", new JNesne
                {
                    ["type"] = "array",
                    ["items"] = T("number"),
                    ["description"] = "Öteleme [dx, dy] veya [dx, dy, dz]"
                }), ("dondur", T("number", "Dönüş açısı, derece (saat yönünün tersi pozitif)")),
                ("merkez", Nokta("Dönüş merkezi [x, y] (boşsa elemanların ortası)")),
                ("ayna", Secenek("Aynalama ekseni: x (x eksenine paralel çizgiye göre) veya y", "x", "y")),
                ("ayna_konumu", T("number", "Ayna çizgisinin konumu: ayna=x ise y değeri, ayna=y ise x değeri (boşsa elemanların ortası)"))), null, b =>
                {
                    // The element list is kept alongside the ids because `Merkez` takes elements,
                    // not ids.
                    var elemanlar = b.Elemanlar("idler");
                    var idler = elemanlar.Select(e => e.Id).ToList();
                    // The steps run in a fixed order: move, then rotate, then mirror.
                    // `Merkez(elemanlar)` is evaluated after the move has already run, so the
                    // default rotation and mirror centres are read at that point.
                    b.Islem("Dönüştür", () =>
                    {
                        // `tasi` may have two or three components per the schema, and `Vektor`
                        // turns it into the offset.
                        if (b.Var("tasi")) ElementTransformUtils.MoveElements(b.Doc, idler, Vektor(b, "tasi"));
                        // A missing or near-zero angle (|a| ≤ 1e-9) skips rotation entirely. The
                        // axis is a vertical line through the centre, and the degrees are
                        // converted by `Baglam.Rad`.
                        if (b.SayiN("dondur") is double a && Math.Abs(a) > 1e-9)
                        {
                            // An explicit `merkez` wins; otherwise the centre comes from
                            // `Merkez(elemanlar)`.
                            var merkez = b.Var("merkez") ? b.Nokta("merkez") : Merkez(elemanlar);
                            ElementTransformUtils.RotateElements(b.Doc, idler,
                                Line.CreateBound(merkez, merkez + XYZ.BasisZ), Baglam.Rad(a));
                        }
                        if (b.Var("ayna"))
                        {
                            var merkez = Merkez(elemanlar);
                            // Any value other than "x" takes the y branch.
                            var x = b.Metin("ayna") == "x";
                            // An explicit `ayna_konumu` goes through `b.Ic`. Otherwise the Y of
                            // the centre is used for ayna=x and the X for ayna=y.
                            double konum = b.SayiN("ayna_konumu") is double k ? b.Ic(k) : (x ? merkez.Y : merkez.X);
                            // ayna=x gives a plane with normal Y through y=konum, which mirrors
                            // across a line parallel to the X axis. With konum 5, a point at y=8
                            // lands at y=2 and its x is unchanged.
                            var duzlem = x
                                ? Plane.CreateByNormalAndOrigin(XYZ.BasisY, new XYZ(0, konum, 0))
                                : Plane.CreateByNormalAndOrigin(XYZ.BasisX, new XYZ(konum, 0, 0));
                            // The `false` argument mirrors the elements in place instead of
                            // leaving mirrored copies.
                            ElementTransformUtils.MirrorElements(b.Doc, idler, duzlem, false);
                        }
                    });
                    // Only the first 30 elements are summarised, together with `b.Birim`.
                    return new JNesne { ["birim"] = b.Birim, ["elemanlar"] = elemanlar.Take(30).Select(e => (object)b.Ozet(e)).ToList() };
                });

            // `oteleme` is required. `adet` defaults to 1.
            Kaydet("eleman_kopyala", "Eleman kopyala",
                "Elemanları öteleme vektörüyle kopyalar. `adet` > 1 ise dizi oluşturur (her kopya bir öncekinden `oteleme` kadar uzakta). " +
                "Başka kata kopyalamak için dz = kat farkı ver.",
                Ozellik(("idler", Idler()), ("oteleme", new JNesne
                {
                    ["type"] = "array",
                    ["items"] = T("number"),
                    ["description"] = "[dx, dy] veya [dx, dy, dz]"
                }), ("adet", T("integer", "Kopya sayısı (varsayılan 1)"))), new[] { "oteleme" }, b =>
                {
                    var idler = b.Elemanlar("idler").Select(e => e.Id).ToList();
                    var o = Vektor(b, "oteleme");
                    // Zero or negative counts are raised to 1, so at least one copy is always
                    // made.
                    int adet = Math.Max(1, b.Tam("adet", 1));
                    var yeni = b.Islem("Kopyala", () =>
                    {
                        var sonuc = new List<ElementId>();
                        // Copy i is offset by o*i from the originals, not from the previous copy.
                        // With o=(2,0,0) and adet=3, the copies sit at +2, +4 and +6 in x.
                        for (int i = 1; i <= adet; i++) sonuc.AddRange(ElementTransformUtils.CopyElements(b.Doc, idler, o * i));
                        return sonuc;
                    });
                    // Reports every id returned by `CopyElements` across all rounds.
                    return new JNesne { ["olusturulan"] = yeni.Count, ["idler"] = b.IdListesi(yeni) };
                });

            Kaydet("eleman_sil", "Eleman sil",
                "Elemanları siler. Revit bağlı elemanları da (ör. duvardaki kapılar) siler; silinen tüm id'ler döner.",
                Ozellik(("idler", Idler())), null, b =>
                {
                    // Deletion is marked with `yikici: true` at registration.
                    var idler = b.Elemanlar("idler").Select(e => e.Id).ToList();
                    // `Document.Delete` returns the ids of everything it removed, including
                    // dependent elements, so the count can exceed the number of ids given.
                    var silinen = b.Islem("Sil", () => b.Doc.Delete(idler));
                    return new JNesne { ["silinen"] = silinen.Count, ["idler"] = b.IdListesi(silinen) };
                }, yikici: true);

            Kaydet("eleman_sec", "Eleman seç",
                "Revit'te elemanları seçer ve istenirse görünüşü onlara yaklaştırır. Boş liste seçimi temizler.",
                Ozellik(("idler", new JNesne { ["type"] = "array", ["items"] = T("integer"), ["description"] = "Seçilecek id'ler (boş = seçimi temizle)" }),
                    ("yakinlas", T("boolean", "Görünüşü seçime yaklaştır (varsayılan true)"))), null, b =>
                {
                    // Each raw value is turned into a long and then an id. Ids with no element in
                    // the document are dropped silently, so an empty or wholly invalid list clears
                    // the selection.
                    var idler = b.Liste("idler").Select(x => Kimlik.Yap((long)Baglam.SayiCevir(x, "idler"))).Where(i => b.Doc.GetElement(i) != null).ToList();
                    b.UiDoc.Selection.SetElementIds(idler);
                    // Zooming happens only when something was selected and `yakinlas` is not
                    // false. A failure in `ShowElements` is swallowed, so the selection still
                    // stands.
                    if (idler.Count > 0 && b.Mantik("yakinlas", true))
                        try { b.UiDoc.ShowElements(idler); } catch { /* görünümde olmayabilir */ }
                    return new JNesne { ["secili"] = idler.Count };
                });

            Kaydet("parametre_ayarla", "Parametre ayarla",
                "Elemanların (veya tiplerinin) parametrelerini ayarlar. Sayılar parametrenin proje birimindedir (uzunluk → proje uzunluk birimi). " +
                "Metin değer Revit'in kendi biçimiyle de verilebilir (ör. \"2.4 m\"). Malzeme/seviye/tip parametrelerine ad yazılabilir.",
                Ozellik(("idler", Idler()), ("degerler", T("object", "{\"Parametre adı\": değer, ...} ör. {\"Comments\": \"A blok\", \"Sill Height\": 900}")),
                    ("tip_parametresi", T("boolean", "Elemanın kendisi yerine tipini değiştir (aynı tipteki tüm elemanları etkiler)"))), new[] { "degerler" }, b =>
                {
                    var elemanlar = b.Elemanlar("idler");
                    var degerler = b.Nesne("degerler");
                    // An empty `degerler` is rejected before any change is made.
                    if (degerler.Count == 0) throw new AracHatasi("`degerler` boş.");
                    bool tipMi = b.Mantik("tip_parametresi");
                    // In type mode each element is replaced by its type. Elements without a type
                    // are dropped, and types are de-duplicated by id, so a type shared by many
                    // elements is set once.
                    var hedefler = tipMi
                        ? elemanlar.Select(e => b.Doc.GetElement(e.GetTypeId())).Where(t => t != null).GroupBy(t => Kimlik.Deger(t.Id)).Select(g => g.First()).ToList()
                        : elemanlar;
                    var sonuc = b.Islem("Parametre ayarla", () =>
                    {
                        var liste = new List<object>();
                        foreach (var el in hedefler)
                        {
                            var satir = new JNesne { ["id"] = Kimlik.Deger(el.Id), ["ad"] = el.Name };
                            // Each result row maps every requested parameter name to what
                            // `ParametreAyarla` returned for this element.
                            foreach (var kv in degerler) satir[kv.Key] = ParametreAyarla(b, ParametreBul(el, kv.Key), kv.Value);
                            liste.Add(satir);
                        }
                        return liste;
                    });
                    return new JNesne { ["guncellenen"] = sonuc };
                });

            Kaydet("tip_degistir", "Tip değiştir",
                "Elemanların tipini değiştirir (ör. duvarı başka duvar tipine, kapıyı başka kapı tipine).",
                Ozellik(("idler", Idler()), ("tip", T("string", "Yeni tip: \"Aile: Tip\", tip adı veya id"))), new[] { "tip" }, b =>
                {
                    var elemanlar = b.Elemanlar("idler");
                    var sonuc = b.Islem("Tip değiştir", () =>
                    {
                        var liste = new List<object>();
                        foreach (var el in elemanlar)
                        {
                            // The type is resolved again for each element, restricted to that
                            // element's category. The same `tip` text can therefore resolve to
                            // different types for elements of different categories.
                            var tip = b.Tip(b.Metin("tip"), Kimlik.Kategori(el.Category));
                            // A family symbol must be active before instances can use it.
                            if (tip is FamilySymbol f && !f.IsActive) f.Activate();
                            el.ChangeTypeId(tip.Id);
                            liste.Add(new JNesne { ["id"] = Kimlik.Deger(el.Id), ["tip"] = TipTamAd(tip) });
                        }
                        return liste;
                    });
                    return new JNesne { ["degisen"] = sonuc };
                });

            Kaydet("tip_kopyala", "Yeni tip oluştur",
                "Var olan bir tipi yeni adla çoğaltır ve ayarlar. Duvar/döşeme/çatı/tavan tiplerinde `kalinlik` toplam kalınlığı (taşıyıcı/en kalın katmanı değiştirerek) ayarlar, " +
                "`malzeme` o katmanın malzemesini değiştirir. Diğer parametreler `degerler` ile.",
                Ozellik(("kaynak", T("string", "Kaynak tip: \"Aile: Tip\", tip adı veya id")), ("kategori", T("string", "Kaynak tipi aramak için kategori (ör. duvar)")),
                    ("yeni_ad", T("string", "Yeni tip adı")), ("kalinlik", T("number", "Toplam kalınlık (katmanlı tiplerde)")),
                    ("malzeme", T("string", "Taşıyıcı/en kalın katmanın malzemesi (yoksa oluşturulur)")),
                    ("degerler", T("object", "Tip parametreleri {\"Width\": 900, ...}"))), new[] { "kaynak", "yeni_ad" }, b =>
                {
                    // `kategori` is optional and only narrows the search for the source type.
                    var kaynak = b.Tip(b.Metin("kaynak"), b.Var("kategori") ? (BuiltInCategory?)KategoriBul(b, b.Metin("kategori")) : null);
                    string ad = b.MetinZ("yeni_ad");
                    var yeni = b.Islem("Tip oluştur", () =>
                    {
                        // The duplicate is a new type, and the source is not modified.
                        var t = kaynak.Duplicate(ad);
                        if (b.Var("kalinlik") || b.Var("malzeme"))
                        {
                            // Types without a layered structure silently skip `kalinlik` and
                            // `malzeme`. A layered type whose compound structure is null throws
                            // instead.
                            if (t is HostObjAttributes hat)
                            {
                                var cs = hat.GetCompoundStructure() ?? throw new AracHatasi("Bu tipin katman yapısı yok.");
                                // `StructuralMaterialIndex` is negative when no layer is
                                // structural. The loop then picks the thickest layer, and on ties
                                // the first one wins because the comparison is strict.
                                int katman = cs.StructuralMaterialIndex;
                                if (katman < 0)
                                {
                                    double enKalin = -1;
                                    for (int i = 0; i < cs.LayerCount; i++) if (cs.GetLayerWidth(i) > enKalin) { enKalin = cs.GetLayerWidth(i); katman = i; }
                                }
                                if (b.SayiN("kalinlik") is double k)
                                {
                                    // Only the chosen layer absorbs the difference. With layers
                                    // 20+200+20 (total 240) and a requested total of 300, the 200
                                    // layer becomes 260.
                                    double yeniKalin = cs.GetLayerWidth(katman) + (b.Ic(k) - cs.GetWidth());
                                    // A request below the sum of the other layers would leave the
                                    // chosen layer at zero or below, so it is refused.
                                    if (yeniKalin <= 0) throw new AracHatasi("İstenen kalınlık diğer katmanların toplamından küçük.");
                                    cs.SetLayerWidth(katman, yeniKalin);
                                }
                                // The list passed to `MalzemeBulVeyaOlustur` is created here and
                                // not kept afterwards.
                                if (b.Var("malzeme")) cs.SetMaterialId(katman, MalzemeBulVeyaOlustur(b, b.Metin("malzeme"), new List<object>()).Id);
                                // Edits to `cs` reach the type only through this call.
                                hat.SetCompoundStructure(cs);
                            }
                        }
                        // Generic parameter values are applied after the layer changes, on the new
                        // type.
                        foreach (var kv in b.Nesne("degerler")) ParametreAyarla(b, ParametreBul(t, kv.Key), kv.Value);
                        return t;
                    });
                    var sonuc = new JNesne { ["birim"] = b.Birim, ["id"] = Kimlik.Deger(yeni.Id), ["tam_ad"] = TipTamAd(yeni) };
                    // The resulting total thickness is reported through `b.Dis`, and only for
                    // layered types.
                    if (yeni is HostObjAttributes h2 && h2.GetCompoundStructure() is CompoundStructure cs2) sonuc["kalinlik"] = b.Dis(cs2.GetWidth());
                    return sonuc;
                });

            Kaydet("malzeme_ata", "Malzeme ata",
                "Elemanlara malzeme verir (malzeme yoksa verilen renk/şeffaflıkla oluşturulur). Duvar, döşeme gibi elemanların yüzeyleri boyanır; aile örneklerinde malzeme parametresi ayarlanır (örnekte yoksa tipte; bu durumda aynı tipteki tümü etkilenir).",
                Ozellik(("idler", Idler()), ("malzeme", T("string", "Malzeme adı")), ("renk", Renk()),
                    ("seffaflik", T("number", "Şeffaflık 0-100"))), new[] { "malzeme" }, b =>
                {
                    // Malzeme_Ata paints the faces of host elements and otherwise sets material
                    // parameters, on the instance or else on its type.
                    var elemanlar = b.Elemanlar("idler");
                    // The whole assignment runs inside one `b.Islem` call, and its result is
                    // returned unchanged.
                    return b.Islem("Malzeme ata", () => Malzeme_Ata(b, elemanlar));
                });

            Kaydet("gorunumde_duzenle", "Görünüşte gizle / renklendir",
                "Bir görünüşte elemanların görünürlüğünü ve grafiğini değiştirir: gizle, goster, izole (geçici), renklendir, yari_ton, sifirla.",
                Ozellik(("idler", Idler()), ("eylem", Secenek("Yapılacak işlem", "gizle", "goster", "izole", "renklendir", "yari_ton", "sifirla")),
                    ("renk", Renk()), ("seffaflik", T("number", "Yüzey şeffaflığı 0-100 (renklendir)")),
                    ("gorunus", T("integer", "Görünüş id (boşsa aktif görünüş)"))), new[] { "eylem" }, b =>
                {
                    // If the `gorunus` id is not a view, `as View` yields null and the error below
                    // is thrown.
                    var view = b.Var("gorunus") ? b.ElemanArg("gorunus") as View : b.UiDoc.ActiveView;
                    if (view == null) throw new AracHatasi("Geçerli görünüş yok.");
                    string eylem = b.Metin("eylem");
                    // boşken "goster" → görünüşte gizli olanları geri getir (geçici gizlemeyi de kapatır)
                    var idler = eylem == "goster" && !b.Var("idler") && b.UiDoc.Selection.GetElementIds().Count == 0
                        ? new FilteredElementCollector(b.Doc).WhereElementIsNotElementType().Where(e => e.IsHidden(view)).Select(e => e.Id).ToList()
                        : b.Elemanlar("idler").Select(e => e.Id).ToList();
                    b.Islem("Görünüş: " + eylem, () =>
                    {
                        switch (eylem)
                        {
                            case "gizle": view.HideElements(idler); break;
                            case "goster":
                                view.UnhideElements(idler);
                                // "goster" also ends any temporary hide or isolate mode, so
                                // elements hidden that way come back too.
                                if (view.IsTemporaryHideIsolateActive()) view.DisableTemporaryViewMode(TemporaryViewMode.TemporaryHideIsolate);
                                break;
                            case "izole": view.IsolateElementsTemporary(idler); break;
                            case "renklendir":
                                var rgb = b.Liste("renk");
                                // Exactly three components are required.
                                if (rgb.Count != 3) throw new AracHatasi("`renk` [R, G, B] gerekli.");
                                var renk = new Color((byte)Baglam.SayiCevir(rgb[0], "renk"), (byte)Baglam.SayiCevir(rgb[1], "renk"), (byte)Baglam.SayiCevir(rgb[2], "renk"));
                                // A solid fill pattern is used so the surface and cut colours
                                // appear as fills, not only as lines.
                                var dolgu = SolidDolguDeseni(b.Doc);
                                var og = new OverrideGraphicSettings().SetProjectionLineColor(renk)
                                    .SetSurfaceForegroundPatternId(dolgu).SetSurfaceForegroundPatternColor(renk)
                                    .SetCutForegroundPatternId(dolgu).SetCutForegroundPatternColor(renk);
                                // Transparency is truncated to an int and clamped to 0..100. For
                                // example, 150 becomes 100 and -5 becomes 0.
                                if (b.SayiN("seffaflik") is double s) og.SetSurfaceTransparency(Math.Max(0, Math.Min(100, (int)s)));
                                foreach (var id in idler) view.SetElementOverrides(id, og);
                                break;
                            case "yari_ton":
                                // A fresh `OverrideGraphicSettings` is applied, so this replaces
                                // any earlier colour override on these elements with halftone
                                // alone.
                                foreach (var id in idler) view.SetElementOverrides(id, new OverrideGraphicSettings().SetHalftone(true));
                                break;
                            case "sifirla":
                                // Default settings remove all per-element overrides in this view.
                                // Any temporary hide or isolate mode is ended as well.
                                foreach (var id in idler) view.SetElementOverrides(id, new OverrideGraphicSettings());
                                if (view.IsTemporaryHideIsolateActive()) view.DisableTemporaryViewMode(TemporaryViewMode.TemporaryHideIsolate);
                                break;
                            default:
                                // An unknown action throws inside `b.Islem`, after the target ids
                                // have already been collected.
                                throw new AracHatasi($"Bilinmeyen eylem: {eylem}");
                        }
                    });
                    // `eleman_sayisi` is the number of ids targeted, not the number actually
                    // changed.
                    return new JNesne { ["gorunus"] = view.Name, ["eylem"] = eylem, ["eleman_sayisi"] = idler.Count };
                });

            Kaydet("geri_al", "Geri al",
                "Revit'te son işlemi geri alır (Undo) veya yineler (Redo). Komut, bu araç döndükten hemen sonra Revit tarafından uygulanır.",
                Ozellik(("yon", Secenek("geri (varsayılan) veya ileri", "geri", "ileri"))), null, b =>
                {
                    // Only "ileri" selects Redo; any other value, including a missing one, means
                    // Undo.
                    bool ileri = b.Metin("yon", "geri") == "ileri";
                    // Revit runs a posted command only after this handler returns, so the reply
                    // can only say the command was sent.
                    b.Uyg.PostCommand(ileri ? RevitCommandId.LookupPostableCommandId(PostableCommand.Redo) : RevitCommandId.LookupPostableCommandId(PostableCommand.Undo));
                    return new JNesne { ["durum"] = ileri ? "Yinele (Redo) komutu gönderildi." : "Geri al (Undo) komutu gönderildi." };
                });
        }
    }
}

/*
 * Runs the add-in's tools end to end through the shared fixture: each test sends tool calls over
 * the bridge connection and checks the parsed results. All tests in the "eklenti" collection share
 * one document and one connection, so elements, levels, loaded families and the active view carry
 * over from test to test. Kutu builds a closed four-wall box and returns the wall ids, and each
 * test gives it a different x offset so the boxes stay apart. Basarili fails the test on any error
 * result; Arac is used where an error is the expected outcome.
 */
using System.Text.Json.Nodes;
using Xunit;

namespace RalnoRel.Tests;

/// <summary>
/// Sharing the collection means the fixture's constructor runs once, and this class reuses the
/// add-in, document and TCP connection it set up.
/// </summary>
[Collection("eklenti")]
public class AracTestleri(Eklenti e)
{
    /// <summary>Four walls of a 5 m × 4 m box on Level 1, returning their ids.</summary>
    private List<long> Kutu(double x0 = 0)
    {
        // The points go counter-clockwise from (x0, 0), in millimetres, and kapali asks for a
        // closing wall from the last point back to the first. That closing wall makes four walls
        // from four points, as the next assertion expects.
        var s = e.Basarili("duvar_olustur", new { noktalar = new[] { new[] { x0, 0 }, new[] { x0 + 5000, 0 }, new[] { x0 + 5000, 4000 }, new[] { x0, 4000 } }, kapali = true });
        Assert.Equal(4, s.Sonuc["olusturulan"].GetValue<int>());
        return s.Sonuc["idler"].AsArray().Select(i => i.GetValue<long>()).ToList();
    }

    [Fact]
    public void Modelleme_araclari_modeli_kurar()
    {
        // A call with no points must come back as a tool error rather than throw, so this one goes
        // through Arac and not Basarili.
        Assert.True(e.Arac("duvar_olustur", new { }).Hata);
        e.Basarili("seviye_olustur", new { kot = 6000, ad = "Cati" });
        e.Basarili("aks_olustur", new { x_konumlari = new[] { 0, 5000 } });
        var duvarlar = Kutu(20000);
        var oda = e.Basarili("oda_olustur", new { nokta = new[] { 22500, 2000 } });
        // 18.24 m² is 4.8 × 3.8: the 5 m × 4 m box less 200 mm in each direction. This matches
        // walls of that thickness centred on the points, with the room bounded by their inner
        // faces.
        Assert.Equal(18.24, oda.Sonuc["odalar"][0]["alan"].GetValue<double>(), 2);
        e.Basarili("doseme_olustur", new { sinir = new[] { new[] { 20000, 0 }, new[] { 25000, 0 }, new[] { 25000, 4000 }, new[] { 20000, 4000 } } });
        e.Basarili("cati_olustur", new { sinir = new[] { new[] { 20000, 0 }, new[] { 25000, 0 }, new[] { 25000, 4000 }, new[] { 20000, 4000 } }, seviye = "Level 2", egim = 30 });
        // duvarlar[0] is the 5 m wall from (20000, 0) to (25000, 0). With no tur given, the tool's
        // default kind is placed 2000 along it.
        e.Basarili("kapi_pencere_ekle", new { duvar = duvarlar[0], mesafe = 2000 });
        e.Basarili("kapi_pencere_ekle", new { duvar = duvarlar[1], tur = "pencere", mesafe = 1000, parapet = 900 });
        e.Basarili("kolon_olustur", new { noktalar = new[] { new[] { 20000, 0 } } });
        e.Basarili("cizgi_ciz", new { noktalar = new[] { new[] { 0, -1000 }, new[] { 3000, -1000 } } });
        // The plan view's id is kept so the text note can name its view by id rather than by name.
        long plan = e.Basarili("gorunum_ac", new { gorunus = "Level 1" }).Sonuc["id"].GetValue<long>();
        e.Basarili("yazi_ekle", new { metin = "Not", konum = new[] { 100, 100 }, gorunus = plan });
        e.Basarili("aile_yerlestir", new { tip = "Desk", konum = new[] { 21000, 1000 } });
        string panel = Path.Combine(e.Klasor, "Panel.rfa");
        // The family is written to disk as plain key=value text, and loading it has to succeed for
        // the Panel type to be placeable.
        File.WriteAllText(panel, "category=OST_GenericModel\nplacement=Adaptive\ntype=Panel;Width=1000\n");
        e.Basarili("aile_yukle", new { yol = panel });
        // Placing the adaptive Panel at (3000, 2000) must report x = 3000, so the placed element
        // is expected at the requested point.
        Assert.Equal(3000, e.Basarili("aile_yerlestir", new { tip = "Panel", konum = new[] { 3000, 2000 } }).Sonuc["elemanlar"][0]["x"].GetValue<double>());
    }

    [Fact]
    public void Gorunus_araclari_gorunus_ve_pafta_uretir()
    {
        // The 3D view is created under a name so that later calls can find it by that name.
        var plan = e.Basarili("gorunus_olustur", new { tur = "3b", ad = "Test 3B" });
        e.Basarili("gorunum_ac", new { gorunus = "Test 3B" });
        long cizelge = e.Basarili("cizelge_olustur", new { kategori = "kapi" }).Sonuc["id"].GetValue<long>();
        // gorunusler mixes a view name with a schedule id. yerlesen must then hold 2 entries,
        // which shows that both forms resolve.
        var pafta = e.Basarili("pafta_olustur", new { numara = "T-101", ad = "Test", gorunusler = new object[] { "Test 3B", cizelge } });
        Assert.Equal("T-101", pafta.Sonuc["numara"].GetValue<string>());
        Assert.Equal(2, pafta.Sonuc["yerlesen"].AsArray().Count);
        // Arac is used here so that, on failure, the tool's own message becomes the assertion
        // text.
        var goruntu = e.Arac("gorunum_goruntusu", new { gorunus = "Test 3B", genislik = 300 });
        Assert.False(goruntu.Hata, goruntu.Metin);
        // Level 1 is made active again so later tests do not inherit the 3D view.
        e.Basarili("gorunum_ac", new { gorunus = "Level 1" });
    }

    [Fact]
    public void Tanima_ve_duzenleme_araclari_secim_ve_degisiklik_yapar()
    {
        // Each step below works on its own wall of this box, so a type change, a move and a delete
        // do not interfere with each other.
        var idler = Kutu(40000);
        e.Basarili("proje_bilgisi");
        Assert.Contains("Generic - 200mm", e.Basarili("tip_listesi", new { kategori = "duvar" }).Metin);
        e.Basarili("eleman_bul", new { kategori = "duvar" });
        e.Basarili("eleman_bilgisi", new { idler = new[] { idler[0] } });
        // Passing the whole id list selects all four walls, and the selection listing must then
        // include the first id.
        e.Basarili("eleman_sec", new { idler });
        Assert.Contains(idler[0].ToString(), e.Basarili("secili_elemanlar").Metin);
        e.Basarili("parametre_ayarla", new { idler = new[] { idler[0] }, degerler = new Dictionary<string, object> { ["Comments"] = "kuzey" } });
        // Reading Comments back checks that parametre_ayarla really wrote the value, not just that
        // the call returned without error.
        Assert.Contains("kuzey", e.Basarili("parametre_oku", new { idler = new[] { idler[0] }, parametreler = new[] { "Comments" } }).Metin);
        // The 250 mm type is copied from the 200 mm one and then given to the second wall only.
        e.Basarili("tip_kopyala", new { kaynak = "Generic - 200mm", kategori = "duvar", yeni_ad = "Test 250", kalinlik = 250 });
        e.Basarili("tip_degistir", new { idler = new[] { idler[1] }, tip = "Test 250" });
        e.Basarili("eleman_donustur", new { idler = new[] { idler[2] }, tasi = new[] { 0, 100 } });
        var kopya = e.Basarili("eleman_kopyala", new { idler = new[] { idler[3] }, oteleme = new[] { 10000, 0 } });
        // The fourth wall is deleted after it is copied, so the copy 10 m away is what remains of
        // it.
        e.Basarili("eleman_sil", new { idler = new[] { idler[3] } });
        e.Basarili("uyarilari_listele");
        e.Basarili("gorunus_listesi");
        e.Basarili("malzeme_ata", new { idler = new[] { idler[0] }, malzeme = "Tugla", renk = new[] { 200, 80, 60 } });
        e.Basarili("gorunumde_duzenle", new { idler = new[] { idler[0] }, eylem = "gizle" });
        // geri_al runs last, so it undoes only the final change, the hiding.
        e.Basarili("geri_al");
    }

    [Fact]
    public void Veri_araclari_metraj_ve_cizelge()
    {
        Kutu(60000);
        // limit is set high so that no rows are cut off, and the group totals can be checked
        // against the row sums.
        var metraj = e.Basarili("metraj_al", new { kategori = "duvar", limit = 10000 }).Sonuc;
        var grup = metraj["gruplar"].AsArray().Single(g => g["grup"].GetValue<string>() == "Basic Wall: Generic - 200mm");
        var satirlar = metraj["satirlar"].AsArray().Where(r => r["tip"].GetValue<string>() == "Generic - 200mm").ToList();
        Assert.Equal(satirlar.Count, grup["adet"].GetValue<int>());
        // Group totals must equal the sums over their rows; comparing to three decimals allows for
        // rounding.
        Assert.Equal(satirlar.Sum(r => r["uzunluk"].GetValue<double>()), grup["toplam_uzunluk"].GetValue<double>(), 3);
        Assert.Equal(satirlar.Sum(r => r["alan"].GetValue<double>()), grup["toplam_alan"].GetValue<double>(), 3);
        // One of the rows must be a 5000 mm wall with an area of 15 m², which means a wall height
        // of 3 m.
        Assert.Contains(satirlar, r => r["uzunluk"].GetValue<double>() == 5000 && r["alan"].GetValue<double>() == 15);
        var cizelge = e.Basarili("cizelge_olustur", new { kategori = "duvar", alanlar = new[] { "Length", "Yok Boyle" } }).Sonuc;
        // The unknown field "Yok Boyle" is dropped from the schedule's field list and reported in
        // the warnings instead.
        Assert.Equal("[\"Length\"]", cizelge["alanlar"].ToJsonString());
        Assert.Contains("Yok Boyle", cizelge["revit_uyarilari"][0].GetValue<string>());
        Assert.True(e.Arac("metraj_al", new { kategori = "uzay_gemisi" }).Hata);
    }

    [Fact]
    public void Dosya_araclari_diske_yazar_ve_derler()
    {
        string klasor = Path.Combine(e.Klasor, "dosya");
        Directory.CreateDirectory(klasor);
        string rfa = Path.Combine(klasor, "Sandalye.rfa");
        File.WriteAllText(rfa, "category=OST_Furniture\nplacement=OneLevelBased\ntype=450mm;Width=450;Depth=500;Height=900\n");
        // The loaded type's name must appear in the reply, so the type line was read from the
        // file.
        Assert.Contains("450mm", e.Basarili("aile_yukle", new { yol = rfa }).Metin);
        Assert.True(e.Arac("aile_yukle", new { yol = Path.Combine(klasor, "yok.rfa") }).Hata);
        File.WriteAllText(Path.Combine(klasor, "Masa.rfa"), "category=OST_Furniture\nplacement=OneLevelBased\ntype=1200 x 600mm;Width=1200;Depth=600;Height=750\n");
        // Passing a folder loads every family file in it, including Sandalye, which was already
        // loaded once.
        var klasorden = e.Basarili("aile_yukle", new { yol = klasor }).Metin;
        Assert.Contains("1200 x 600mm", klasorden);
        Assert.Contains("Sandalye", klasorden);
        // The folder "alt" is never created here, so saving must create it.
        string rvt = Path.Combine(klasor, "alt", "proje.rvt");
        e.Basarili("proje_kaydet", new { yol = rvt });
        Assert.True(File.Exists(rvt));
        e.Basarili("proje_ac", new { yol = rvt });
        // proje_ac with neither yol nor yeni is an error.
        Assert.True(e.Arac("proje_ac", new { }).Hata);
        e.Basarili("proje_ac", new { yeni = true });
        // A new project's name must differ from the saved file's name, so this checks that the
        // document really changed.
        Assert.NotEqual("proje", e.Basarili("proje_bilgisi").Sonuc["ad"].GetValue<string>());
        e.Basarili("disa_aktar", new { bicim = "ifc", klasor, ad = "model" });
        Assert.True(File.Exists(Path.Combine(klasor, "model.ifc")));
        e.Basarili("disa_aktar", new { bicim = "pdf", klasor, ad = "plan" });
        Assert.True(File.Exists(Path.Combine(klasor, "plan.pdf")));
        e.Basarili("disa_aktar", new { bicim = "dwg", klasor, ad = "cizim" });
        // The DWG is matched with a wildcard because the exported file name may carry a suffix
        // after "cizim".
        Assert.NotEmpty(Directory.GetFiles(klasor, "cizim*.dwg"));
        Assert.True(e.Arac("disa_aktar", new { bicim = "xyz", klasor }).Hata);
        e.Basarili("proje_ac", new { yol = rvt });
        // After reopening, the reported name is the file name without its extension.
        Assert.Equal("proje", e.Basarili("proje_bilgisi").Sonuc["ad"].GetValue<string>());
        // The snippet writes the document title with yaz and returns 42, and the reply text must
        // include the return value.
        var kod = e.Basarili("csharp_calistir", new { kod = "yaz(doc.Title); return 6*7;" });
        Assert.Contains("42", kod.Metin);
        // The source does not compile, so the reply text must report a compile error ("Derleme")
        // instead of a result.
        Assert.Contains("Derleme", e.Arac("csharp_calistir", new { kod = "return 6*;" }).Metin);
    }
}

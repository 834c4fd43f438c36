using System.Net.Sockets;
using System.Text.Json.Nodes;
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace RalnoRel.Tests;

/// <summary>Starts the add-in once as the host example does, with HOME and the data folder in a temporary folder.</summary>
public sealed class Eklenti : IDisposable
{
    public readonly string Klasor = Directory.CreateTempSubdirectory("ralnorel").FullName;
    public readonly UIApplication Ui;
    public readonly UIControlledApplication Kontrollu;
    private readonly Uygulama eklenti = new();
    private readonly TcpClient istemci;
    private readonly StreamReader okuyucu;
    private readonly StreamWriter yazici;
    private int sira;

    public Eklenti()
    {
        Environment.SetEnvironmentVariable("HOME", Klasor);
        Environment.SetEnvironmentVariable("XDG_DATA_HOME", Path.Combine(Klasor, "veri"));
        Environment.SetEnvironmentVariable("CODEX_HOME", Path.Combine(Klasor, "codex"));
        Environment.SetEnvironmentVariable("BRIDEDEX_ASTRA_KAYIT_YOK", "1");
        var app = new Application();
        Ui = new UIApplication(app);
        ExternalEvent.Baslat(Ui);
        Kontrollu = new UIControlledApplication(Ui);
        ExternalEvent.ApiIleCalistir(() => eklenti.OnStartup(Kontrollu));
        ExternalEvent.ApiIleCalistir(() => Ui.ActiveUIDocument = new UIDocument(app.NewProjectDocument(UnitSystem.Metric)));
        istemci = new TcpClient("127.0.0.1", Kopru.Ornek.Port);
        okuyucu = new StreamReader(istemci.GetStream());
        yazici = new StreamWriter(istemci.GetStream()) { AutoFlush = true };
    }

    public string Satir(string satir)
    {
        yazici.WriteLine(satir);
        return okuyucu.ReadLine();
    }

    public JsonNode Istek(string yontem, JsonObject parametreler = null) =>
        JsonNode.Parse(Satir(new JsonObject { ["jsonrpc"] = "2.0", ["id"] = ++sira, ["method"] = yontem, ["params"] = parametreler ?? new JsonObject() }.ToJsonString()));

    /// <summary>tools/call: the result's content and whether it is an error.</summary>
    public (JsonNode Sonuc, bool Hata, string Metin) Arac(string ad, object argumanlar = null)
    {
        var cevap = Istek("tools/call", new JsonObject { ["name"] = ad, ["arguments"] = JsonNode.Parse(System.Text.Json.JsonSerializer.Serialize(argumanlar ?? new { })) });
        var sonuc = cevap["result"];
        string metin = sonuc["content"][0]["text"]?.GetValue<string>();
        JsonNode json = null;
        try { json = JsonNode.Parse(metin); } catch { }
        return (json, sonuc["isError"].GetValue<bool>(), metin);
    }

    public (JsonNode Sonuc, bool Hata, string Metin) Basarili(string ad, object argumanlar = null)
    {
        var s = Arac(ad, argumanlar);
        Assert.False(s.Hata, ad + ": " + s.Metin);
        return s;
    }

    public void Dispose() { istemci.Dispose(); ExternalEvent.ApiIleCalistir(() => eklenti.OnShutdown(Kontrollu)); }
}

[CollectionDefinition("eklenti")]
public class EklentiKoleksiyonu : ICollectionFixture<Eklenti> { }

[Collection("eklenti")]
public class BaslangicTestleri(Eklenti e)
{
    [Fact]
    public void Baslangic_dosyalari_ve_durum_yazilir()
    {
        string veri = Kurulum.VeriKlasoru;
        foreach (var ad in new[] { "astra_mcp_proxy.ps1", "araclar.json", "talimatlar.json", "durum.json" })
            Assert.True(File.Exists(Path.Combine(veri, ad)), ad);
        var durum = JsonNode.Parse(File.ReadAllText(Path.Combine(veri, "durum.json")));
        Assert.Equal(Kopru.Ornek.Port, durum["port"].GetValue<int>());
        Assert.InRange(Kopru.Ornek.Port, 47900, 47919);
    }

    [Fact]
    public void Kopru_json_rpc_kurallari()
    {
        Assert.NotNull(e.Istek("ping")["result"]);
        Assert.Equal(-32601, e.Istek("yok/boyle")["error"]["code"].GetValue<int>());
        Assert.Equal(-32700, JsonNode.Parse(e.Satir("bu json degil"))["error"]["code"].GetValue<int>());
        Assert.True(e.Arac("olmayan_arac").Hata);
        Assert.Equal("bağlı", e.Basarili("baglanti_testi").Sonuc["durum"].GetValue<string>());
    }
}

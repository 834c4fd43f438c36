/*
 * Provides the shared fixture that starts the add-in against a project document and talks to its
 * bridge over one TCP connection, one JSON line per request and per response. The constructor
 * points HOME, the data and temp folders at a fresh temporary folder before anything starts, then
 * runs startup and document creation through ExternalEvent.ApiIleCalistir. Istek sends JSON-RPC
 * requests with a rising id, and Arac wraps tools/call. BaslangicTestleri checks the startup
 * files, shutdown, the dockable pane, the setting that turns off automatic start, the pwsh proxy,
 * client registration and the JSON-RPC rules. Tests that stop the bridge restart it and call
 * Baglan, because the old connection is gone.
 */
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
    /// <summary>
    /// A new temporary folder per run, so files written by the add-in do not mix with earlier runs.
    /// </summary>
    public readonly string Klasor = Directory.CreateTempSubdirectory("ralnorel").FullName;
    public readonly UIApplication Ui;
    public readonly UIControlledApplication Kontrollu;
    private readonly Uygulama eklenti = new();
    private TcpClient istemci;
    private StreamReader okuyucu;
    private StreamWriter yazici;
    /// <summary>
    /// The running JSON-RPC request id; it only ever goes up, so each request gets its own id.
    /// </summary>
    private int sira;

    public Eklenti()
    {
        // These variables must be set before the add-in starts, so that its data folder and any
        // client configs resolve inside Klasor.
        Environment.SetEnvironmentVariable("HOME", Klasor);
        Environment.SetEnvironmentVariable("XDG_DATA_HOME", Path.Combine(Klasor, "veri"));
        Environment.SetEnvironmentVariable("CODEX_HOME", Path.Combine(Klasor, "codex"));
        // With this set, registration with clients is off during startup; the registration test
        // clears it only for its own run.
        Environment.SetEnvironmentVariable("BRIDEDEX_ASTRA_KAYIT_YOK", "1");
        Environment.SetEnvironmentVariable("TMPDIR", Klasor);
        var app = new Application();
        Ui = new UIApplication(app);
        // ExternalEvent is started with the UI application before any ApiIleCalistir call, since
        // startup and document creation both go through it.
        ExternalEvent.Baslat(Ui);
        Kontrollu = new UIControlledApplication(Ui);
        ExternalEvent.ApiIleCalistir(() => eklenti.OnStartup(Kontrollu));
        ExternalEvent.ApiIleCalistir(() => Ui.ActiveUIDocument = new UIDocument(app.NewProjectDocument(UnitSystem.Metric)));
        // The connection is opened only after OnStartup, because that is what brings up the bridge
        // and sets Kopru.Ornek.Port.
        Baglan();
    }

    public void Baglan()
    {
        // The old client is disposed first, so reconnecting after a bridge restart does not leak
        // the stale socket.
        istemci?.Dispose();
        istemci = new TcpClient("127.0.0.1", Kopru.Ornek.Port);
        okuyucu = new StreamReader(istemci.GetStream());
        yazici = new StreamWriter(istemci.GetStream()) { AutoFlush = true };
    }

    public void Kapat() => ExternalEvent.ApiIleCalistir(() => eklenti.OnShutdown(Kontrollu));

    /// <summary>
    /// One line is written and one line is read back, so this works only while the bridge answers
    /// every request line with exactly one line.
    /// </summary>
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
        // The arguments are serialized and parsed back to turn an anonymous object into a
        // JsonNode. A null argument becomes an empty object.
        var cevap = Istek("tools/call", new JsonObject { ["name"] = ad, ["arguments"] = JsonNode.Parse(System.Text.Json.JsonSerializer.Serialize(argumanlar ?? new { })) });
        var sonuc = cevap["result"];
        string metin = sonuc["content"][0]["text"]?.GetValue<string>();
        JsonNode json = null;
        // Not every tool replies with JSON text, so a parse failure is ignored and Sonuc stays
        // null while Metin keeps the raw text.
        try { json = JsonNode.Parse(metin); } catch { }
        // An unknown tool must come back as a result with isError set; a JSON-RPC error would
        // leave result null and make this line throw.
        return (json, sonuc["isError"].GetValue<bool>(), metin);
    }

    public (JsonNode Sonuc, bool Hata, string Metin) Basarili(string ad, object argumanlar = null)
    {
        var s = Arac(ad, argumanlar);
        Assert.False(s.Hata, ad + ": " + s.Metin);
        return s;
    }

    /// <summary>
    /// The socket is closed before shutdown.
    /// </summary>
    public void Dispose() { istemci.Dispose(); Kapat(); }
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
        // The port must be from the fixed range 47900–47919, and durum.json must record the same
        // port the bridge uses.
        Assert.InRange(Kopru.Ornek.Port, 47900, 47919);
        // Where WPF cannot load, the ribbon fails, is logged, and start goes on.
        Assert.True(e.Kontrollu.Sekmeler.Contains(Uygulama.Sekme) || Gunluk.Gecmis().Any(k => k.Mesaj.StartsWith("Şerit oluşturulamadı")));
    }

    [Fact]
    public void Kapanis_kopruyu_durdurur_baska_surecin_durumuna_dokunmaz()
    {
        string yol = Path.Combine(Kurulum.VeriKlasoru, "durum.json");
        try
        {
            // The first shutdown stops the bridge and must mark calisiyor false in the status file
            // it wrote.
            e.Kapat();
            Assert.False(Kopru.Ornek.Calisiyor);
            Assert.False(JsonNode.Parse(File.ReadAllText(yol))["calisiyor"].GetValue<bool>());
            Kopru.Ornek.Baslat();
            // The status is overwritten to look like another process's (a different pid, still
            // running). The second shutdown must leave it byte for byte as it was.
            const string baskasi = "{\"calisiyor\":true,\"port\":47919,\"pid\":1}";
            File.WriteAllText(yol, baskasi);
            e.Kapat();
            Assert.Equal(baskasi, File.ReadAllText(yol));
        }
        finally { Kopru.Ornek.Baslat(); e.Baglan(); }
    }

    /// <summary>
    /// An empty provider, used only so the pane id can be registered when it is not registered
    /// already.
    /// </summary>
    private sealed class BosBolme : IDockablePaneProvider { public void SetupDockablePane(DockablePaneProviderData d) { } }

    [Fact]
    public void Revit_hazir_olunca_bolme_bir_kez_gosterilir()
    {
        // Registration fails if the pane id is already registered, so that exception is ignored.
        try { e.Kontrollu.RegisterDockablePane(Uygulama.PanelId, "Astra MCP", new BosBolme()); }
        catch (Autodesk.Revit.Exceptions.InvalidOperationException) { }
        var bolme = e.Ui.GetDockablePane(Uygulama.PanelId);
        bolme.Hide();
        Ayarlar.Yaz("hosgeldin", false);
        // The ready event is raised through ApiIleCalistir, and the pane must become visible
        // within five seconds.
        ExternalEvent.ApiIleCalistir(() => e.Kontrollu.ControlledApplication.RaiseApplicationInitialized(e.Ui));
        Assert.True(SpinWait.SpinUntil(bolme.IsShown, 5000));
        bolme.Hide();
        ExternalEvent.ApiIleCalistir(() => e.Kontrollu.ControlledApplication.RaiseApplicationInitialized(e.Ui));
        // An empty action is run so that any work queued by the second event has finished before
        // visibility is checked.
        ExternalEvent.ApiIleCalistir(() => { });
        // A second ready event must not show the pane again.
        Assert.False(SpinWait.SpinUntil(bolme.IsShown, 500));
    }

    [Fact]
    public void Otomatik_kapaliysa_kopru_olusur_ama_baslamaz()
    {
        var eski = Kopru.Ornek;
        Ayarlar.Yaz("otomatik", false);
        try
        {
            // A second add-in instance is started with automatic start off. It must replace
            // Kopru.Ornek with a new bridge that is not running.
            ExternalEvent.ApiIleCalistir(() => new Uygulama().OnStartup(new UIControlledApplication(e.Ui)));
            Assert.NotSame(eski, Kopru.Ornek);
            Assert.False(Kopru.Ornek.Calisiyor);
        }
        finally { Ayarlar.Yaz("otomatik", true); eski.Durdur(); Kopru.Ornek.Baslat(); e.Baglan(); }
    }

    [Fact]
    public void Proxy_pwsh_altinda_yanitlar_ve_kopruye_iletir()
    {
        string kok = AppContext.BaseDirectory;
        while (!File.Exists(Path.Combine(kok, "RalnoRel.sln"))) kok = Path.GetDirectoryName(kok);
        var bilgi = new System.Diagnostics.ProcessStartInfo(Path.Combine(kok, ".tools", "pwsh"), "-NoProfile -File \"" + Kurulum.ProxyYolu + "\"")
            { RedirectStandardInput = true, RedirectStandardOutput = true };
        using var surec = System.Diagnostics.Process.Start(bilgi);
        surec.StandardInput.WriteLine("{\"jsonrpc\":\"2.0\",\"id\":1,\"method\":\"initialize\",\"params\":{}}");
        // The notification has no id and gets no reply, so four input lines give three output
        // lines.
        surec.StandardInput.WriteLine("{\"jsonrpc\":\"2.0\",\"method\":\"notifications/initialized\"}");
        surec.StandardInput.WriteLine("{\"jsonrpc\":\"2.0\",\"id\":2,\"method\":\"tools/list\"}");
        surec.StandardInput.WriteLine("{\"jsonrpc\":\"2.0\",\"id\":3,\"method\":\"tools/call\",\"params\":{\"name\":\"baglanti_testi\",\"arguments\":{}}}");
        // Closing stdin ends the proxy's input, so ReadToEnd returns once every reply has been
        // written.
        surec.StandardInput.Close();
        var satirlar = surec.StandardOutput.ReadToEnd().Split('\n', StringSplitOptions.RemoveEmptyEntries).Select(x => JsonNode.Parse(x)).ToList();
        surec.WaitForExit();
        Assert.Equal(3, satirlar.Count);
        Assert.Contains("Bridedex Astra MCP", satirlar[0]["result"]["instructions"].GetValue<string>());
        // tools/list sent through the proxy must return as many tools as Araclar.Tanimlar defines.
        Assert.Equal(Araclar.Tanimlar().Count, satirlar[1]["result"]["tools"].AsArray().Count);
        Assert.Contains("bağlı", satirlar[2]["result"]["content"][0]["text"].GetValue<string>());
    }

    [Fact]
    public void Kayit_uc_uygulamaya_bir_kez_yazar_ve_yedek_alir()
    {
        string ayar = Path.Combine(e.Klasor, "ayar");
        string claude = Path.Combine(ayar, "Claude", "claude_desktop_config.json");
        string cursor = Path.Combine(e.Klasor, ".cursor", "mcp.json");
        string codex = Path.Combine(e.Klasor, "codex", "config.toml");
        Directory.CreateDirectory(Path.GetDirectoryName(claude));
        Directory.CreateDirectory(Path.GetDirectoryName(cursor));
        Directory.CreateDirectory(Path.GetDirectoryName(codex));
        // The configs are seeded with an existing server entry and a model line, so the test can
        // check that registration keeps other content.
        File.WriteAllText(claude, "{\"mcpServers\":{\"diger\":{\"command\":\"x\"}}}");
        File.WriteAllText(codex, "model = \"o3\"\n");
        // XDG_CONFIG_HOME directs the first config path into Klasor. Clearing the opt-out variable
        // turns registration on for this test only.
        Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", ayar);
        Environment.SetEnvironmentVariable("BRIDEDEX_ASTRA_KAYIT_YOK", null);
        try
        {
            Kayit.Kaydet();
            Assert.All(Kayit.Sonuclar, s => Assert.Equal("guncellendi", s.Value));
            // The second run must report every client as already registered ("kayitli"), so
            // registering twice does not write twice.
            Kayit.Kaydet();
            Assert.All(Kayit.Sonuclar, s => Assert.Equal("kayitli", s.Value));
        }
        finally
        {
            Environment.SetEnvironmentVariable("BRIDEDEX_ASTRA_KAYIT_YOK", "1");
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", null);
        }
        var sunucular = JsonNode.Parse(File.ReadAllText(claude))["mcpServers"].AsObject();
        Assert.True(sunucular.ContainsKey("diger"));
        Assert.Contains(Kurulum.ProxyYolu, sunucular["ralnorel"]["args"].ToJsonString());
        // The pre-existing JSON config must have a backup with the .astra-yedek suffix.
        Assert.True(File.Exists(claude + ".astra-yedek"));
        Assert.NotNull(JsonNode.Parse(File.ReadAllText(cursor))["mcpServers"]["ralnorel"]);
        string toml = File.ReadAllText(codex);
        Assert.StartsWith("model = \"o3\"", toml);
        // Exactly one ralnorel section in the TOML confirms that the two runs did not append
        // twice.
        Assert.Single(System.Text.RegularExpressions.Regex.Matches(toml, @"\[mcp_servers\.ralnorel\]"));
    }

    [Fact]
    public void Kopru_json_rpc_kurallari()
    {
        Assert.NotNull(e.Istek("ping")["result"]);
        // -32601 is JSON-RPC's "method not found" code.
        Assert.Equal(-32601, e.Istek("yok/boyle")["error"]["code"].GetValue<int>());
        // Satir is used so that non-JSON text reaches the bridge, which must reply with -32700,
        // JSON-RPC's parse error.
        Assert.Equal(-32700, JsonNode.Parse(e.Satir("bu json degil"))["error"]["code"].GetValue<int>());
        Assert.True(e.Arac("olmayan_arac").Hata);
        Assert.Equal("bağlı", e.Basarili("baglanti_testi").Sonuc["durum"].GetValue<string>());
    }
}

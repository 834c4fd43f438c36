/*
 * Registers this add-in's MCP server entry in the configuration files of three AI client
 * applications. Kaydet runs one registration function per client and turns each outcome or
 * exception into a status string: yok, kayitli, guncellendi or hata. It logs each status through
 * Gunluk and stores the list in Sonuclar. CodexKaydet edits a TOML file by cutting out and
 * re-appending one table, and JsonKaydet edits an mcpServers object through Json. Both write only
 * when the stored entry differs, and GuvenliYaz performs each write via a temporary file with a
 * one-time backup.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace RalnoRel
{
    /// <summary>MCP sunucu kaydını AI uygulamalarının (ChatGPT/Codex, Claude, Cursor) yapılandırma
    /// dosyalarına yazar. Var olan dosyanın ilk yazmadan önce .astra-yedek kopyası alınır.</summary>
    public static class Kayit
    {
        /// <summary>
        /// Table and object key under which the server entry is registered in both file formats.
        /// </summary>
        public const string Anahtar = "ralnorel";
        /// <summary>
        /// Per-client status from the last Kaydet run. It is replaced as a whole and left empty
        /// when registration is skipped.
        /// </summary>
        public static List<KeyValuePair<string, string>> Sonuclar { get; private set; }
            = new List<KeyValuePair<string, string>>();

        /// <summary>
        /// Path to Windows PowerShell under SystemRoot, falling back to C:\Windows when the
        /// variable is unset. It is written as the server command in both file formats.
        /// </summary>
        private static string Komut
        {
            get
            {
                var sistem = Environment.GetEnvironmentVariable("SystemRoot") ?? @"C:\Windows";
                return Path.Combine(sistem, "System32", "WindowsPowerShell", "v1.0", "powershell.exe");
            }
        }
        /// <summary>
        /// Arguments that run the proxy script at Kurulum.ProxyYolu without a profile or prompts.
        /// The same array is written to the config files and compared against existing entries.
        /// </summary>
        private static string[] Argumanlar
        {
            get { return new[] { "-NoProfile", "-NonInteractive", "-ExecutionPolicy", "Bypass", "-File", Kurulum.ProxyYolu }; }
        }

        public static void Kaydet()
        {
            // A non-empty value in this environment variable skips all registration and clears
            // Sonuclar.
            if (!string.IsNullOrEmpty(Environment.GetEnvironmentVariable("BRIDEDEX_ASTRA_KAYIT_YOK")))
            {
                Gunluk.Yaz("uyari", "AI uygulaması kaydı atlandı (test modu).");
                Sonuclar = new List<KeyValuePair<string, string>>();
                return;
            }

            var ev = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);
            var appdata = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
            var hedefler = new List<KeyValuePair<string, Func<string>>>
            {
                new KeyValuePair<string, Func<string>>("ChatGPT", CodexKaydet),
                new KeyValuePair<string, Func<string>>("Claude", () => JsonKaydet(
                    Path.Combine(appdata, "Claude", "claude_desktop_config.json"))),
                new KeyValuePair<string, Func<string>>("Cursor", () => JsonKaydet(
                    Path.Combine(ev, ".cursor", "mcp.json"))),
            };
            var sonuc = new List<KeyValuePair<string, string>>();
            foreach (var h in hedefler)
            {
                string s;
                // A registration that throws is recorded as "hata: " plus the message, so one
                // failing client does not stop the others. Substring(6) below strips that
                // six-character prefix when logging.
                try { s = h.Value(); }
                catch (Exception ex) { s = "hata: " + ex.Message; }
                if (s == "guncellendi")
                    Gunluk.Yaz("basarili", h.Key + " uygulamasına kaydedildi. Görünmesi için " + h.Key + "'i kapatıp yeniden açın.");
                else if (s == "kayitli")
                    Gunluk.Yaz("basarili", h.Key + " bağlantı kaydı hazır.");
                else if (s.StartsWith("hata"))
                    Gunluk.Yaz("hata", h.Key + " kaydı yapılamadı: " + s.Substring(6));
                sonuc.Add(new KeyValuePair<string, string>(h.Key, s));
            }
            Sonuclar = sonuc;
            // This warning fires only when every client reported yok, that is, when none of their
            // config folders exists.
            if (sonuc.All(x => x.Value == "yok"))
                Gunluk.Yaz("uyari", "ChatGPT uygulaması bulunamadı. Kurduktan sonra paneldeki AI uygulamaları kartına tıklayın.");
        }

        private static string CodexKaydet()
        {
            // CODEX_HOME overrides the default .codex folder in the user profile. If the folder
            // does not exist, the client counts as not installed and nothing is written.
            var kok = Environment.GetEnvironmentVariable("CODEX_HOME");
            if (string.IsNullOrEmpty(kok))
                kok = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".codex");
            if (!Directory.Exists(kok)) return "yok";

            string yol = Path.Combine(kok, "config.toml");
            // Line endings are normalized to \n so the split and the block comparison work on
            // files with Windows line endings; the rewritten file uses \n.
            string metin = File.Exists(yol) ? File.ReadAllText(yol, Encoding.UTF8).Replace("\r\n", "\n") : "";
            const string baslik = "mcp_servers." + Anahtar;
            // command and args values are quoted with Json.Yaz, whose quoting and backslash
            // escaping also form valid TOML basic strings for these paths.
            string blok = string.Join("\n", new[]
            {
                "[" + baslik + "]",
                "command = " + Json.Yaz(Komut),
                "args = [" + string.Join(", ", Argumanlar.Select(x => Json.Yaz(x))) + "]",
                "startup_timeout_sec = 30",
                "tool_timeout_sec = 600",
            });

            TomlAyir(metin, baslik, out string kalan, out string cikan);
            // TomlAyir drops blank lines from the extracted table, so a table with identical lines
            // counts as already registered and the file is left untouched.
            if (cikan == blok) return "kayitli";
            kalan = kalan.TrimEnd();
            // Otherwise the old table is removed and the fresh block is appended after a blank
            // line, or written alone when nothing else remains.
            GuvenliYaz(yol, (kalan.Length == 0 ? "" : kalan + "\n\n") + blok + "\n");
            return "guncellendi";
        }

        /// <summary>Bir TOML tablosunu (ve altındaki alt tabloları) metinden ayırır.</summary>
        private static void TomlAyir(string metin, string baslik, out string kalan, out string cikan)
        {
            // Each single-bracket header switches state. Lines from a header whose name equals
            // baslik after trimming and quote removal go to cikan until the next single-bracket
            // header, so [mcp_servers."ralnorel"] matches. [[...]] headers leave the state
            // unchanged. Text before any header stays in kalan.
            var kalanSatirlar = new List<string>();
            var cikanSatirlar = new List<string>();
            bool icinde = false;
            foreach (var satir in metin.Split('\n'))
            {
                string kirp = satir.Trim();
                if (kirp.StartsWith("[") && !kirp.StartsWith("[["))
                {
                    int p = kirp.IndexOf(']');
                    string ad = (p > 0 ? kirp.Substring(1, p - 1) : kirp.Substring(1)).Trim().Replace("\"", "").Replace("'", "");
                    icinde = ad == baslik;
                }
                (icinde ? cikanSatirlar : kalanSatirlar).Add(satir);
            }
            kalan = string.Join("\n", kalanSatirlar);
            cikan = string.Join("\n", cikanSatirlar.Where(x => x.Trim().Length > 0));
        }

        private static string JsonKaydet(string yol)
        {
            var klasor = Path.GetDirectoryName(yol);
            // A missing config folder means the client is not installed, so yok is returned
            // without creating anything.
            if (!Directory.Exists(klasor)) return "yok";

            var kok = new JNesne();
            if (File.Exists(yol))
            {
                string metin = File.ReadAllText(yol, Encoding.UTF8).Trim();
                if (metin.Length > 0)
                {
                    // A parse failure, or a top-level value other than an object, is reported as
                    // hata without touching the file. A blank file starts from an empty object.
                    try { kok = Json.Oku(metin) as JNesne; }
                    catch { return "hata: " + Path.GetFileName(yol) + " okunamadı"; }
                    if (kok == null) return "hata: " + Path.GetFileName(yol) + " beklenen biçimde değil";
                }
            }

            object sunucular;
            JNesne sunucuHaritasi;
            // A missing mcpServers key, or one holding a non-object, is replaced by a new empty
            // object attached to the root.
            if (kok.TryGetValue("mcpServers", out sunucular) && (sunucuHaritasi = sunucular as JNesne) != null) { }
            else { sunucuHaritasi = new JNesne(); kok["mcpServers"] = sunucuHaritasi; }

            if (sunucuHaritasi.TryGetValue(Anahtar, out object mevcut) && mevcut is JNesne m)
            {
                // The entry counts as registered only if command matches exactly and args is a
                // list whose items equal Argumanlar in order.
                if (m.TryGetValue("command", out object cmd) && (cmd as string) == Komut && m.TryGetValue("args", out object args))
                {
                    if (args is List<object> ldiz && ldiz.Select(x => x as string).SequenceEqual(Argumanlar))
                        return "kayitli";
                }
            }
            // The entry is replaced whole, so extra keys in an older entry are dropped. Other
            // servers and root keys are kept and rewritten with indentation, and their integers
            // keep their integer form through SayiYaz.
            sunucuHaritasi[Anahtar] = new JNesne { { "command", Komut }, { "args", Argumanlar.Cast<object>().ToList() } };
            GuvenliYaz(yol, Json.Yaz(kok, true) + "\n");
            return "guncellendi";
        }

        /// <summary>
        /// UTF-8 without a byte order mark.
        /// </summary>
        private static readonly UTF8Encoding utf8 = new UTF8Encoding(false);

        private static void GuvenliYaz(string yol, string metin)
        {
            string yedek = yol + ".astra-yedek";
            // The backup is made only once, so it holds the file as it was before the first write
            // and later writes never overwrite it.
            if (File.Exists(yol) && !File.Exists(yedek)) File.Copy(yol, yedek);
            string gecici = yol + ".astra-gecici";
            // The text goes first to a sibling temporary file, which File.Replace then swaps in,
            // or File.Move places when the config is new. This keeps a partly written text from
            // replacing the config.
            File.WriteAllText(gecici, metin, utf8);
            if (File.Exists(yol)) File.Replace(gecici, yol, null);
            else File.Move(gecici, yol);
        }
    }
}

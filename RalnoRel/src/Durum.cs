/*
 * Keeps a capped in-memory message history with a change event, a lazily loaded store of bool
 * settings saved as ayarlar.json, and the files in the RalnoRel folder under local application
 * data. Kurulum writes the embedded script and two JSON strings only when their bytes differ. It
 * also records listener status with the current process id in durum.json. Failures while reading
 * or writing settings are swallowed, while a failed status write is reported through Gunluk.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace RalnoRel
{
    public class GunlukKaydi
    {
        public string Zaman;
        public string Tur; // "istek", "basarili", "uyari", "hata"
        public string Mesaj;
    }

    /// <summary>Bellekte tutulan son günlük kayıtları.</summary>
    public static class Gunluk
    {
        /// <summary>
        /// Shared across threads, so every access goes through kilit.
        /// </summary>
        private static readonly List<GunlukKaydi> gecmis = new List<GunlukKaydi>();
        private static readonly object kilit = new object();

        public static event Action<GunlukKaydi> Eklendi;

        public static List<GunlukKaydi> Gecmis()
        {
            // Returns a copy so callers can enumerate it without holding the lock.
            lock (kilit) return new List<GunlukKaydi>(gecmis);
        }

        public static void Yaz(string tur, string mesaj)
        {
            var k = new GunlukKaydi { Zaman = DateTime.Now.ToString("HH:mm:ss"), Tur = tur, Mesaj = mesaj ?? "" };
            lock (kilit)
            {
                // Adding the 401st entry removes index 0, so only the newest 400 remain.
                gecmis.Add(k);
                while (gecmis.Count > 400) gecmis.RemoveAt(0);
            }
            // The event is raised outside the lock from a local copy of the delegate, and handler
            // exceptions are discarded so logging never fails the caller.
            try { var h = Eklendi; if (h != null) h(k); } catch { }
        }
    }

    /// <summary>ayarlar.json dosyasında tutulan kullanıcı ayarları.</summary>
    public static class Ayarlar
    {
        /// <summary>
        /// Cached after the first load, so later edits to the file on disk are not reread.
        /// </summary>
        private static JNesne veri;
        private static string Yol { get { return Path.Combine(Kurulum.VeriKlasoru, "ayarlar.json"); } }

        private static JNesne Veri()
        {
            if (veri != null) return veri;
            // A missing or unreadable file, or JSON whose root is not an object, falls back to an
            // empty object.
            try { veri = Json.Oku(File.ReadAllText(Yol, Encoding.UTF8)) as JNesne; }
            catch { }
            return veri ?? (veri = new JNesne());
        }

        public static bool Oku(string ad, bool varsayilan)
        {
            // A missing key or a value that is not a bool yields varsayilan.
            return Veri().TryGetValue(ad, out var d) && d is bool b ? b : varsayilan;
        }

        public static void Yaz(string ad, bool deger)
        {
            // The cache changes first, so if saving fails the new value still holds until restart.
            Veri()[ad] = deger;
            try
            {
                Directory.CreateDirectory(Kurulum.VeriKlasoru);
                File.WriteAllText(Yol, Json.Yaz(veri, true), new UTF8Encoding(false));
            }
            catch { }
        }
    }

    /// <summary>%LOCALAPPDATA%\RalnoRel altındaki dosyalar.</summary>
    public static class Kurulum
    {
        private static readonly UTF8Encoding utf8 = new UTF8Encoding(false);

        public static string VeriKlasoru
        {
            get
            {
                return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                    "RalnoRel");
            }
        }

        public static string ProxyYolu { get { return Path.Combine(VeriKlasoru, "astra_mcp_proxy.ps1"); } }
        private static string DurumYolu { get { return Path.Combine(VeriKlasoru, "durum.json"); } }

        public static void DosyalariHazirla(string araclarJson, string talimatlarJson)
        {
            Directory.CreateDirectory(VeriKlasoru);
            // Each file is rewritten only when its bytes differ, leaving unchanged files
            // untouched.
            Guncelle(ProxyYolu, Kaynak("astra_mcp_proxy.ps1"));
            Guncelle(Path.Combine(VeriKlasoru, "araclar.json"), utf8.GetBytes(araclarJson));
            Guncelle(Path.Combine(VeriKlasoru, "talimatlar.json"), utf8.GetBytes(talimatlarJson));
        }

        public static byte[] Kaynak(string ad)
        {
            // A missing resource throws rather than yielding empty bytes.
            using (var akim = typeof(Kurulum).Assembly.GetManifestResourceStream(ad))
            {
                if (akim == null) throw new FileNotFoundException("Gömülü kaynak bulunamadı: " + ad);
                var bellek = new MemoryStream(); akim.CopyTo(bellek); return bellek.ToArray();
            }
        }

        private static void Guncelle(string yol, byte[] icerik)
        {
            if (File.Exists(yol))
            {
                var mevcut = File.ReadAllBytes(yol);
                // Lengths are compared first because Esit walks only the length of a.
                if (mevcut.Length == icerik.Length && Esit(mevcut, icerik)) return;
            }
            File.WriteAllBytes(yol, icerik);
        }

        private static bool Esit(byte[] a, byte[] b)
        {
            for (int i = 0; i < a.Length; i++)
                if (a[i] != b[i]) return false;
            return true;
        }

        // --- Proxy'nin okuduğu durum dosyası -----------------------------------

        public static void DurumYaz(bool calisiyor, int port, string revitSurumu)
        {
            var d = new JNesne
            {
                ["calisiyor"] = calisiyor,
                ["port"] = port,
                ["surum"] = Sabitler.Surum,
                ["revit"] = revitSurumu,
                ["pid"] = System.Diagnostics.Process.GetCurrentProcess().Id
            };
            try
            {
                Directory.CreateDirectory(VeriKlasoru);
                // Failures are logged instead of thrown, so starting or stopping the listener
                // carries on.
                File.WriteAllText(DurumYolu, Json.Yaz(d, false), utf8);
            }
            catch (Exception ex) { Gunluk.Yaz("hata", "durum.json yazılamadı: " + ex.Message); }
        }

        public static void KapanisDurumu(int port, string revitSurumu)
        {
            // Eski bir Revit penceresi kapanırken yenisi çalışıyorsa durum dosyasına dokunma.
            try
            {
                // Skips writing when durum.json names another process, e.g. pid 4120 while this
                // one is 3388; a missing file, bad JSON or a pid not read back as a double all
                // fall through to writing the stopped state.
                if (File.Exists(DurumYolu) &&
                    Json.Oku(File.ReadAllText(DurumYolu, Encoding.UTF8)) is JNesne d &&
                    d.TryGetValue("pid", out var p) && p is double pd &&
                    (int)pd != System.Diagnostics.Process.GetCurrentProcess().Id)
                    return;
            }
            catch { }
            DurumYaz(false, port, revitSurumu);
        }
    }
}

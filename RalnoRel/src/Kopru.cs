/*
 * Accepts loopback TCP connections on the first free port of a fixed range and reads
 * newline-delimited JSON-RPC requests, with one thread per connection. A tools/call request is
 * queued as an Is and an ExternalEvent is raised. The connection thread then blocks until Execute
 * dequeues the job, runs Araclar.Cagir and signals it. Durdur closes the listener and every client
 * and fails whatever is still queued.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using Autodesk.Revit.UI;

namespace RalnoRel
{
    /// <summary>
    /// Yerel TCP köprüsü üzerinden gelen JSON-RPC isteklerini taşır. İstekler
    /// ExternalEvent üzerinden yalnızca Revit'in ana iş parçacığında yürütülür.
    /// </summary>
    public class Kopru : IExternalEventHandler
    {
        private class Is
        {
            public string Ad;
            public JNesne Argumanlar;
            public JNesne Sonuc;
            /// <summary>
            /// Set by the connection thread on timeout and read by Execute, hence volatile; a job
            /// already running still completes but nobody reads its result.
            /// </summary>
            public volatile bool Iptal;
            /// <summary>
            /// Set by whichever of Execute or Durdur dequeued the job, after Sonuc is assigned;
            /// cancelled jobs that Execute skips are never set.
            /// </summary>
            public readonly ManualResetEventSlim Bitti = new ManualResetEventSlim(false);
        }

        public static Kopru Ornek { get; private set; }

        public int Port { get; private set; }
        public bool Calisiyor { get { return dinleyici != null; } }
        public int IstekSayisi { get; private set; }
        public DateTime? SonIstek { get; private set; }

        private readonly ExternalEvent olay;
        private readonly IntPtr anaPencere;
        private readonly string revitSurumu;
        private readonly ConcurrentQueue<Is> kuyruk = new ConcurrentQueue<Is>();
        private readonly List<TcpClient> istemciler = new List<TcpClient>();

        private TcpListener dinleyici;
        private Thread dinlemeIsi;

        private const int WM_NULL = 0x0000;

        [DllImport("user32.dll")]
        private static extern bool PostMessage(IntPtr hWnd, int msg, IntPtr wParam, IntPtr lParam);

        public static void Olustur(IntPtr anaPencere, string revitSurumu)
        {
            Ornek = new Kopru(anaPencere, revitSurumu);
        }

        private Kopru(IntPtr anaPencere, string revitSurumu)
        {
            this.anaPencere = anaPencere;
            this.revitSurumu = revitSurumu;
            this.olay = ExternalEvent.Create(this);
        }

        public string GetName() { return "Bridedex Astra MCP köprüsü"; }

        // --- Dinleme başlangıcı ------------------------------------------------

        public bool Baslat()
        {
            if (Calisiyor) return true;
            // Önce 47900, olmazsa 47901-47919.
            for (int port = Sabitler.IlkPort; port < Sabitler.IlkPort + Sabitler.PortSayisi; port++)
            {
                try
                {
                    var d = new TcpListener(IPAddress.Loopback, port);
                    d.Start();
                    // The first port whose Start succeeds is kept; a SocketException means it is
                    // taken and the next port is tried.
                    dinleyici = d; Port = port;
                    break;
                }
                catch (SocketException)
                {
                    // Bu port dolu; sonrakini dene.
                }
            }
            if (dinleyici == null)
            {
                Gunluk.Yaz("hata", "Boş port bulunamadı (47900-47919).");
                return false;
            }
            // The thread keeps its own reference because Durdur nulls the field; Dinle runs until
            // Stop makes AcceptTcpClient throw.
            var yerelDinleyici = dinleyici;
            dinlemeIsi = new Thread(delegate() { Dinle(yerelDinleyici); })
                { IsBackground = true, Name = "Astra köprüsü" };
            dinlemeIsi.Start();
            Kurulum.DurumYaz(true, Port, revitSurumu);
            Gunluk.Yaz("basarili", "Yerel MCP köprüsü dinlemede: 127.0.0.1:" + Port);
            return true;
        }

        public void Durdur(bool kapanis = false)
        {
            if (!Calisiyor) return;
            // Stopping the listener ends the loop in Dinle; closing each client makes its pending
            // ReadLine fail so Baglanti exits.
            try { dinleyici.Stop(); } catch { }
            dinleyici = null;
            lock (istemciler)
            {
                foreach (var ist in istemciler) { try { ist.Close(); } catch { } }
                istemciler.Clear();
            }
            // Bekleyen tüm isteklere anlamlı bir hata dön.
            while (kuyruk.TryDequeue(out Is bekleyen))
            {
                // Queued jobs get an error result and are signalled, so blocked connection threads
                // return instead of waiting out the timeout.
                bekleyen.Sonuc = Araclar.HataSonucu("Köprü durduruldu.");
                bekleyen.Bitti.Set();
            }
            if (kapanis)
                Kurulum.KapanisDurumu(Port, revitSurumu);
            else
            {
                // On a normal stop the stopped state is written unconditionally, whereas at
                // shutdown KapanisDurumu leaves a file owned by another process alone.
                Kurulum.DurumYaz(false, Port, revitSurumu);
                Gunluk.Yaz("uyari", "Köprü durduruldu. ChatGPT artık Revit'e erişemez.");
            }
        }

        private void Dinle(TcpListener d)
        {
            while (true)
            {
                TcpClient istemci;
                try { istemci = d.AcceptTcpClient(); }
                catch { break; } // Durdur() çağrıldı.
                lock (istemciler) istemciler.Add(istemci);
                var t = new Thread(delegate() { Baglanti(istemci); })
                    { IsBackground = true, Name = "Astra bağlantısı" };
                t.Start();
            }
        }

        private void Baglanti(TcpClient istemci)
        {
            var utf8 = new UTF8Encoding(false);
            try
            {
                using (var akim = istemci.GetStream())
                using (var okuyucu = new StreamReader(akim, utf8))
                using (var yazici = new StreamWriter(akim, utf8) { NewLine = "\n", AutoFlush = true })
                {
                    string satir;
                    // Lines are handled in order and Isle blocks until the tool call finishes, so
                    // a connection never has two requests in flight; notifications return null and
                    // write nothing.
                    while ((satir = okuyucu.ReadLine()) != null)
                    {
                        if (satir.Trim().Length == 0) continue;
                        string cevap = Isle(satir);
                        if (cevap != null) yazici.WriteLine(cevap);
                    }
                }
            }
            catch (IOException) { } // İstemci koptu — sessizce
            catch (ObjectDisposedException) { }
            catch (Exception ex) { Gunluk.Yaz("hata", "Köprü hatası: " + ex.Message); }
            finally
            {
                lock (istemciler) istemciler.Remove(istemci);
                try { istemci.Close(); } catch { }
            }
        }

        // --- JSON-RPC (MCP) işlemcisi ------------------------------------------

        private string Isle(string satir)
        {
            JNesne istek;
            try { istek = Json.Oku(satir) as JNesne; }
            catch
            {
                // The id is null because the request could not be parsed far enough to read one.
                return Json.Yaz(new JNesne
                {
                    ["jsonrpc"] = "2.0",
                    ["id"] = null,
                    ["error"] = new JNesne { ["code"] = -32700, ["message"] = "Geçersiz JSON" }
                }, false);
            }
            // A line that is not an object, or lacks a non-null id, counts as a notification and
            // gets no reply.
            if (istek == null || !istek.TryGetValue("id", out object idObj) || idObj == null)
                return null; // Bildirim (cevap gerekmiyor)

            // Example: {"id":3,"method":"ping"} gets id 3 with an empty result object, while any
            // method other than ping or tools/call gets error -32601 with the same id.
            string yontem = istek.TryGetValue("method", out var yObj) ? yObj as string : null;
            JNesne sonuc;
            if (yontem == "ping")
                sonuc = new JNesne();
            else if (yontem == "tools/call")
            {
                var p = istek.TryGetValue("params", out var pObj) ? pObj as JNesne : null;
                sonuc = AracCagir(p ?? new JNesne());
            }
            else
                return Json.Yaz(new JNesne
                {
                    ["jsonrpc"] = "2.0",
                    ["id"] = idObj,
                    ["error"] = new JNesne { ["code"] = -32601, ["message"] = "Desteklenmeyen yöntem: " + yontem }
                }, false);
            return Json.Yaz(new JNesne { ["jsonrpc"] = "2.0", ["id"] = idObj, ["result"] = sonuc }, false);
        }

        private JNesne AracCagir(JNesne p)
        {
            // A missing name becomes an empty string and missing or non-object arguments an empty
            // object, so Araclar.Cagir never gets null.
            var is_ = new Is
            {
                Ad = p.TryGetValue("name", out var ad) ? Convert.ToString(ad) : "",
                Argumanlar = (p.TryGetValue("arguments", out var arg) ? arg as JNesne : null) ?? new JNesne()
            };
            // Enqueued before Raise so the handler finds the job; one Execute may serve several
            // raises since it drains the whole queue.
            kuyruk.Enqueue(is_);
            olay.Raise();
            // Posting an empty WM_NULL message nudges the message loop of Revit's main window.
            if (anaPencere != IntPtr.Zero)
                PostMessage(anaPencere, WM_NULL, IntPtr.Zero, IntPtr.Zero);

            // After 590 seconds the job is marked cancelled, so Execute skips it if it is still
            // queued, and the caller gets an error result.
            if (!is_.Bitti.Wait(TimeSpan.FromSeconds(590)))
            {
                is_.Iptal = true;
                return Araclar.HataSonucu("Revit 10 dakika içinde yanıt vermedi. Revit'te açık bir pencere, düzenleme modu (ör. eskiz) veya uzun süren bir işlem olabilir; bitirip tekrar deneyin.");
            }
            return is_.Sonuc;
        }

        // --- Ana iş parçacığında yürütme ---------------------------------------

        public void Execute(UIApplication uygulama)
        {
            // Loops until the queue is empty, so jobs enqueued after the event was raised are
            // still handled in this pass.
            while (kuyruk.TryDequeue(out Is is_))
            {
                if (is_.Iptal) continue;
                var sayac = Stopwatch.StartNew();
                try
                {
                    is_.Sonuc = Araclar.Cagir(uygulama, is_.Ad, is_.Argumanlar);
                }
                catch (Exception ex)
                {
                    is_.Sonuc = Araclar.HataSonucu(ex.GetType().Name + ": " + ex.Message);
                }
                finally
                {
                    // Counts failed calls too, but not skipped cancelled jobs.
                    IstekSayisi++;
                    SonIstek = DateTime.Now;
                    // Signalled in finally so the waiting connection thread is released even if
                    // building the result throws; logging happens after release.
                    is_.Bitti.Set();
                }
                // Errors are logged with only the first line of the text in the first content
                // block.
                if (is_.Sonuc.TryGetValue("isError", out var h) && h is true)
                {
                    string hata = "";
                    var icerik = is_.Sonuc["content"] as List<object>;
                    if (icerik != null && icerik.Count > 0)
                    {
                        var b = icerik[0] as JNesne;
                        if (b != null && b.TryGetValue("text", out var yazi))
                            hata = (Convert.ToString(yazi) ?? "").Split('\n')[0].Trim();
                    }
                    Gunluk.Yaz("hata", Ozet(is_.Ad, is_.Argumanlar) + " → " + hata);
                }
                else
                    Gunluk.Yaz("istek", Ozet(is_.Ad, is_.Argumanlar) + "  (" + sayac.ElapsedMilliseconds + " ms)");
            }
        }

        private static string Ozet(string ad, JNesne arg)
        {
            if (arg.TryGetValue("kod", out var k) && k is string s)
            {
                // The kod argument is summarised by its first line after trimming, cut to 70
                // characters without an ellipsis.
                string ilk = s.Trim().Split('\n')[0].Trim();
                return ad + " · " + (ilk.Length > 70 ? ilk.Substring(0, 70) : ilk);
            }
            string j = Json.Yaz(arg, false);
            // Other arguments appear as JSON, and a string of 90 characters or more is cut to 87
            // plus "...", so a 120-character string becomes 90.
            return ad + " · " + (j.Length < 90 ? j : j.Substring(0, 87) + "...");
        }
    }
}

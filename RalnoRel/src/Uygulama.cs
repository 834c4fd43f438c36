/*
 * Runs as a Revit add-in that, on startup, prepares files, creates the MCP bridge and starts it if
 * the "otomatik" setting allows, registers with AI clients, and adds a ribbon button and a
 * dockable pane. Panel work that needs the Revit API is queued through ApiIsi and run by an
 * external event, so ApiIsi.Olustur runs before the handlers that call Calistir are attached.
 * While the panel is visible, the Idling handler rewrites the static ProjeAdi, ProjeYolu and
 * ProjeAyrinti fields. The ribbon button either toggles the pane or opens a separate window.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Windows.Media.Imaging;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Events;
using Autodesk.Revit.Exceptions;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Events;

namespace RalnoRel
{
    public class Uygulama : IExternalApplication
    {
        public const string Sekme = "Bridedex";

        /// <summary>Panelin pencere kimliği.</summary>
        public static readonly DockablePaneId PanelId = new DockablePaneId(new Guid("6E2B1C4A-8F3D-4B7E-9A51-3C7D2E8F1A90"));

        public static string RevitSurumu { get; private set; } = "";

        /// <summary>
        /// These start as "no project" values and are changed only by Bosta.
        /// </summary>
        public static string ProjeAdi = "Proje yok";
        public static string ProjeYolu = "";
        public static string ProjeAyrinti = "";
        /// <summary>
        /// Time of the last Bosta refresh; MinValue lets the first idle call through.
        /// </summary>
        private static DateTime sonOzet = DateTime.MinValue;
        /// <summary>
        /// A value of -1 means no element count has been taken yet, so the next refresh counts
        /// right away.
        /// </summary>
        private static int sonSayim = -1;
        private static DateTime sonSayimZamani = DateTime.MinValue;

        /// <summary>
        /// File preparation, AI registration and ribbon creation each have their own catch, so a
        /// failure is only logged and the later steps still run; bridge creation and ApiIsi.Olustur
        /// have none.
        /// </summary>
        public Result OnStartup(UIControlledApplication a)
        {
            RevitSurumu = a.ControlledApplication.VersionNumber;
            Gunluk.Yaz("sistem", Sabitler.Ad + " " + Sabitler.Surum + " hizmetleri başlatılıyor (Revit " + RevitSurumu + ")");

            try
            {
                Kurulum.DosyalariHazirla(Json.Yaz(Araclar.Tanimlar(), false), Json.Yaz(Araclar.Talimatlar, false));
            }
            catch (Exception ex) { Gunluk.Yaz("hata", "Dosyalar hazırlanamadı: " + ex.Message); }

            ApiIsi.Olustur();

            // MCP köprüsü
            Kopru.Olustur(a.MainWindowHandle, RevitSurumu);
            if (Ayarlar.Oku("otomatik", true))
            {
                Kopru.Ornek.Baslat();
            }
            else
            {
                Gunluk.Yaz("uyari", "Köprü kapalı başlatıldı (\"Revit açılınca başlat\" kapalı).");
            }

            // AI client'lara kendiliğinden göründür
            try { Kayit.Kaydet(); }
            catch (Exception ex)
            {
                Gunluk.Yaz("hata", "AI uygulaması kaydı: " + ex.Message);
            }

            // Şerit sekmesi + dock paneli
            try { ArayuzuOlustur(a); }
            catch (Exception ex) { Gunluk.Yaz("hata", "Şerit oluşturulamadı: " + ex.Message); }

            a.Idling += Bosta;
            a.ControlledApplication.ApplicationInitialized += Hazir;
            return Result.Succeeded;
        }

        public Result OnShutdown(UIControlledApplication a)
        {
            a.Idling -= Bosta;
            // Errors while stopping the bridge are swallowed, so shutdown always returns
            // Succeeded.
            try { Kopru.Ornek?.Durdur(true); } catch { }
            return Result.Succeeded;
        }

        // -------------------------------------------------------- ARAYÜZ
        private static void ArayuzuOlustur(UIControlledApplication a)
        {
            // Revit throws ArgumentException when a tab with this name already exists; ignoring it
            // lets the panel be added to that tab.
            try { a.CreateRibbonTab(Sekme); } catch (Autodesk.Revit.Exceptions.ArgumentException) { }
            RibbonPanel panel = a.CreateRibbonPanel(Sekme, "Astra MCP");
            string dosya = typeof(Uygulama).Assembly.Location;

            var dugme = new PushButtonData("BridedexAstraPanel", "Astra\nMCP", dosya, typeof(PanelKomutu).FullName)
            {
                ToolTip = "Bridedex Astra MCP panelini aç / kapat",
                LongDescription = "ChatGPT, Claude ve Cursor'un Revit'i kontrol etmesini sağlayan yerel MCP köprüsünün durum paneli.",
                LargeImage = Gorsel("ikon_32.png"),
                Image = Gorsel("ikon_16.png"),
                AvailabilityClassName = typeof(HerZaman).FullName
            };
            panel.AddItem(dugme);

            // Revit accepts dockable pane registration only during startup, so it cannot be moved
            // to a later event.
            a.RegisterDockablePane(PanelId, Sabitler.Ad, new Panel());
        }

        /// <summary>
        /// Builds an image from the bytes Kurulum.Kaynak returns; OnLoad reads the stream fully
        /// during EndInit, and Freeze makes the image read-only and usable from other threads.
        /// </summary>
        public static BitmapImage Gorsel(string ad)
        {
            var gorsel = new BitmapImage();
            gorsel.BeginInit();
            gorsel.StreamSource = new MemoryStream(Kurulum.Kaynak(ad));
            gorsel.CacheOption = BitmapCacheOption.OnLoad;
            gorsel.EndInit();
            gorsel.Freeze();
            return gorsel;
        }

        /// <summary>Revit tamamen açıldıktan sonra paneli ilk seferde bir kez kendiliğinden gösterir.</summary>
        private static void Hazir(object gonderen, ApplicationInitializedEventArgs e)
        {
            // The flag is written before the pane is shown, so a failed Show is not retried on a
            // later launch.
            if (Ayarlar.Oku("hosgeldin", false)) return; // bir kez göster, sonra kullanıcı kararına bırak
            Ayarlar.Yaz("hosgeldin", true);
            // Showing the pane is queued through ApiIsi, so it runs in the external event with a
            // UIApplication.
            ApiIsi.Calistir(uiapp =>
            {
                try { uiapp.GetDockablePane(PanelId).Show(); } catch { }
            });
        }

        /// <summary>Panel görünürken Revit boştayken proje bilgisini tazele (1,5 saniyede en fazla bir kez).</summary>
        private static void Bosta(object gonderen, IdlingEventArgs e)
        {
            // Throttle example: if the last refresh was at 10.0 s, a call at 11.2 s returns at
            // once and a call at 11.6 s goes on.
            if (!Panel.Gorunur || (DateTime.Now - sonOzet).TotalSeconds < 1.5) return;
            sonOzet = DateTime.Now;
            try
            {
                UIDocument arayuz = (gonderen as UIApplication)?.ActiveUIDocument;
                Document belge = arayuz?.Document;
                if (belge == null)
                {
                    ProjeAdi = "Proje yok"; ProjeYolu = ""; ProjeAyrinti = "Revit'te bir proje açın";
                    return;
                }
                // Counting elements is slower than the other steps, so the count is redone at most
                // every 6 seconds, while name, path and selection update on each refresh.
                if (sonSayim < 0 || (DateTime.Now - sonSayimZamani).TotalSeconds > 6)
                {
                    sonSayim = new FilteredElementCollector(belge).WhereElementIsNotElementType().GetElementCount();
                    sonSayimZamani = DateTime.Now;
                }
                ProjeAdi = Path.GetFileNameWithoutExtension(belge.Title);
                ProjeYolu = belge.PathName;
                // N0 groups thousands by the current culture, so 12345 can show as "12,345" or
                // "12.345".
                ProjeAyrinti = $"{sonSayim:N0} öğe · {arayuz.Selection.GetElementIds().Count} seçili";
            }
            catch { }
        }
    }

    /// <summary>Şerit butonu: paneli aç / kapat.</summary>
    [Transaction(TransactionMode.Manual)]
    public class PanelKomutu : IExternalCommand
    {
        public Result Execute(ExternalCommandData veri, ref string mesaj, ElementSet elemanlar)
        {
            DockablePane pane = null;
            try { pane = veri.Application.GetDockablePane(Uygulama.PanelId); }
            catch (Autodesk.Revit.Exceptions.InvalidOperationException) { }
            catch (Autodesk.Revit.Exceptions.ArgumentException) { }

            // If the pane cannot be found, the method falls back to a separate window owned by
            // Revit's main window; otherwise each click shows or hides the pane.
            if (pane == null) Panel.PencereAc(veri.Application.MainWindowHandle);
            else if (pane.IsShown()) pane.Hide();
            else pane.Show();
            return Result.Succeeded;
        }
    }

    public class HerZaman : IExternalCommandAvailability
    {
        /// <summary>
        /// Returning true keeps the button enabled even when no document is open.
        /// </summary>
        public bool IsCommandAvailable(UIApplication a, CategorySet c) => true;
    }

    /// <summary>
    /// Panel işlerini Revit'in dış olayıyla ana iş parçacığında yürütür.
    /// </summary>
    public class ApiIsi : IExternalEventHandler
    {
        /// <summary>
        /// There is one handler instance and one ExternalEvent, created together by Olustur.
        /// </summary>
        private static ApiIsi ornek;
        private static ExternalEvent olay;
        private readonly ConcurrentQueue<Action<UIApplication>> kuyruk = new ConcurrentQueue<Action<UIApplication>>();

        public static void Olustur()
        {
            ornek = new ApiIsi();
            olay = ExternalEvent.Create(ornek);
        }

        /// <summary>İşi kuyruğa alır ve Revit'in izin verdiği ilk anda çalıştırır.</summary>
        public static void Calistir(Action<UIApplication> is_)
        {
            // Work passed in before Olustur has run is dropped without a log entry.
            if (ornek == null) return;
            ornek.kuyruk.Enqueue(is_);
            // Several Raise calls before Revit runs the event are handled by a single Execute,
            // because Execute empties the whole queue.
            olay.Raise();
        }

        public void Execute(UIApplication app)
        {
            while (kuyruk.TryDequeue(out Action<UIApplication> is_))
            {
                // A failing job is logged and the loop goes on to the jobs queued after it.
                try { is_(app); }
                catch (Exception ex) { Gunluk.Yaz("hata", ex.Message); }
            }
        }

        public string GetName() => "Bridedex Astra panel işleri";
    }

    public static class Sabitler
    {
        public const string Ad = "Bridedex Astra MCP";
        public const string Surum = "1.0.0";
        public const string WebSitesi = "https://vendor.example";
        /// <summary>
        /// The first of PortSayisi consecutive ports, 47900 through 47919.
        /// </summary>
        public const int IlkPort = 47900;
        /// <summary>
        /// Used with IlkPort: ports from IlkPort to IlkPort + PortSayisi - 1.
        /// </summary>
        public const int PortSayisi = 20;
    }
}

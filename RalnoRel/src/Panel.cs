/*
 * Builds the dark WPF page shown inside Revit, either as a dockable pane on the right or in a
 * separate owned window. It shows four status cards (bridge, AI registrations, project, requests),
 * a live operation log and action buttons. Log rows arrive through the Gunluk.Eklendi event and
 * are marshalled onto the page's dispatcher. A one-second DispatcherTimer runs only while the page
 * is visible and rebuilds the cards from Kopru.Ornek, Kayit.Sonuclar, Uygulama and Ayarlar. The
 * static window field allows at most one standalone window; the docked instance is handed to Revit
 * through SetupDockablePane.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Effects;
using System.Windows.Threading;
using Autodesk.Revit.UI;

namespace RalnoRel
{
    /// <summary>Koyu temalı sağ taraf paneli: köprü durumu, AI kaydı, işlem günlüğü.</summary>
    public class Panel : Page, IDockablePaneProvider
    {
        /// <summary>
        /// Static brushes are shared by every Panel instance, docked or windowed; Firca freezes
        /// each one so that sharing cannot mutate it.
        /// </summary>
        private static readonly Brush Zemin = Firca("#121216");
        private static readonly Brush Kart = Firca("#1B1B21");
        private static readonly Brush Kenar = Firca("#2A2A33");
        private static readonly Brush Yazi = Firca("#ECECF1");
        private static readonly Brush Soluk = Firca("#8A8A99");
        private static readonly Brush Turuncu = Firca("#F08A3C");
        private static readonly Brush Yesil = Firca("#4ADE80");
        private static readonly Brush Kirmizi = Firca("#F87171");
        private static readonly Brush Hover = Firca("#22222A");
        /// <summary>
        /// Two-stop gradient at a 30 degree angle, used for the header card and for primary
        /// buttons; unlike the solid brushes it is not frozen.
        /// </summary>
        private static readonly LinearGradientBrush Gecis = new LinearGradientBrush(
            (Color)ColorConverter.ConvertFromString("#C2367A"),
            (Color)ColorConverter.ConvertFromString("#F08A3C"), 30);

        // günlük türü → (etiket, renk)
        private static readonly (string Etiket, string Renk)[] Etiketler =
        {
            ("SİSTEM", "#A78BFA"), ("TAMAM", "#4ADE80"), ("İSTEK", "#60A5FA"),
            ("UYARI", "#FBBF24"), ("HATA", "#F87171"),
        };

        /// <summary>
        /// For each card pair, the first field receives the card's large value line and the second
        /// the smaller line beneath it, as filled by KartOlustur's out parameters.
        /// </summary>
        private TextBlock kopruD, kopruA, aiD, aiA, projeD, projeA, istekD, istekA, surumT;
        private StackPanel gunluk;
        private ScrollViewer gunlukKaydir;
        private CheckBox otomatik;
        private readonly DispatcherTimer zamanlayici;
        /// <summary>
        /// Kept in a field so the window's Closed handler can unsubscribe exactly this delegate
        /// from Gunluk.Eklendi.
        /// </summary>
        private readonly Action<GunlukKaydi> eklendi;
        /// <summary>
        /// Written by whichever panel last changed visibility, and reset to false when the
        /// standalone window closes.
        /// </summary>
        public static bool Gorunur { get; private set; }
        /// <summary>
        /// Holds the single standalone window; null means none is open.
        /// </summary>
        private static Window pencere;

        /// <summary>
        /// Parses a hex colour into a solid brush and freezes it, making it immutable and usable
        /// from any thread.
        /// </summary>
        private static SolidColorBrush Firca(string hex)
        {
            var firca = (SolidColorBrush)new BrushConverter().ConvertFromString(hex);
            firca.Freeze();
            return firca;
        }

        public Panel()
        {
            // Theme values are set on the page itself so child controls inherit font and
            // foreground unless they override them.
            Background = Zemin;
            FontFamily = new FontFamily("Segoe UI");
            FontSize = 12.5;
            Foreground = Yazi;
            Content = Olustur();

            // Log events can be raised from any thread, so each row is marshalled onto this page's
            // dispatcher before it touches the UI. The standalone window's panel is unsubscribed
            // when its window closes; the docked pane's stays for the session.
            eklendi = k => Dispatcher.BeginInvoke((Action)(() => SatirEkle(k)));
            Gunluk.Eklendi += eklendi;
            // Replays earlier log entries so that a panel opened later still shows rows written
            // before it existed.
            foreach (var k in Gunluk.Gecmis()) SatirEkle(k);

            // The timer refreshes the cards only while the page is visible; hiding it stops the
            // polling.
            zamanlayici = new DispatcherTimer { Interval = TimeSpan.FromSeconds(1) };
            zamanlayici.Tick += (s, e) => DurumGuncelle();
            IsVisibleChanged += (s, e) =>
            {
                Gorunur = IsVisible;
                if (IsVisible) { DurumGuncelle(); zamanlayici.Start(); }
                else zamanlayici.Stop();
            };
        }

        /// <summary>
        /// Opens the standalone window, or if one already exists restores it from minimized and
        /// brings it forward instead of creating a second one.
        /// </summary>
        public static void PencereAc(IntPtr sahip)
        {
            if (pencere != null)
            {
                if (pencere.WindowState == WindowState.Minimized)
                    pencere.WindowState = WindowState.Normal;
                pencere.Activate();
                return;
            }
            pencere = new Window
            {
                Title = Sabitler.Ad + " " + Sabitler.Surum,
                Content = new Panel(),
                Width = 440, Height = 720,
                MinWidth = 340, MinHeight = 480,
                Background = Zemin,
                WindowStartupLocation = WindowStartupLocation.CenterOwner,
                Icon = Uygulama.Gorsel("ikon_32.png"),
            };
            // Sets the native owner handle passed in by the caller, which keeps the window above
            // its owner and lets CenterOwner position it.
            new WindowInteropHelper(pencere).Owner = sahip;
            // Clearing the static reference on close lets the next PencereAc build a new window
            // rather than reuse a closed one; the closed window's panel stops taking log rows.
            pencere.Closed += (s, e) => { Gunluk.Eklendi -= ((Panel)pencere.Content).eklendi; pencere = null; Gorunur = false; };
            pencere.Show();
        }

        /// <summary>Panel bağımsız pencerede açıksa o pencereyi kapatır; değilse
        ///   Revit'e yerleşik paneli gizler</summary>
        private void Gizle()
        {
            // Checks whether this instance is the standalone window's content; the docked instance
            // falls through to hiding the Revit pane through ApiIsi.Calistir.
            if (pencere != null && pencere.Content == this) { pencere.Close(); return; }
            ApiIsi.Calistir(u => u.GetDockablePane(Uygulama.PanelId).Hide());
        }

        /// <summary>
        /// Revit calls this on the registered provider; it hands this page over as the pane content
        /// and docks it on the right initially.
        /// </summary>
        public void SetupDockablePane(DockablePaneProviderData veri)
        {
            veri.FrameworkElement = this;
            veri.InitialState = new DockablePaneState { DockPosition = DockPosition.Right };
        }

        // ---------------- kurulum ----------------

        private UIElement Olustur()
        {
            // Six rows: header, status cards, log header, log (the only star row, never below 120
            // px), actions, footer.
            var dis = new Grid { Margin = new Thickness(12) };
            dis.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            dis.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            dis.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            dis.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star), MinHeight = 120 });
            dis.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            dis.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

            // ---------- başlık kartı (gradient + ikon) ----------
            var baslikKart = new Border
            {
                Background = Gecis,
                CornerRadius = new CornerRadius(10),
                Padding = new Thickness(10, 8, 12, 8),
                Effect = new DropShadowEffect
                {
                    Color = (Color)ColorConverter.ConvertFromString("#C2367A"),
                    BlurRadius = 18, ShadowDepth = 2, Opacity = 0.35,
                },
            };
            var baslik = new DockPanel();
            var ikon = new Image
            {
                Source = Uygulama.Gorsel("ikon.png"),
                Width = 46, Height = 46,
                Margin = new Thickness(0, 0, 10, 0),
            };
            DockPanel.SetDock(ikon, Dock.Left);
            baslik.Children.Add(ikon);

            // Transparent-style header button that opens the site through Ac.
            var webDugmesi = Dugme("bridedex.com ↗", () => Ac("https://bridedex.com"),
                false, false, true);
            webDugmesi.VerticalAlignment = VerticalAlignment.Center;
            DockPanel.SetDock(webDugmesi, Dock.Right);
            baslik.Children.Add(webDugmesi);

            var yazilar = new StackPanel { VerticalAlignment = VerticalAlignment.Center };
            yazilar.Children.Add(new TextBlock
            {
                Text = "BRIDEDEX", FontSize = 20,
                FontWeight = FontWeights.ExtraBold, Foreground = Brushes.White,
            });
            surumT = new TextBlock
            {
                Text = "ASTRA MCP · AI ↔ Revit · v" + Sabitler.Surum,
                FontSize = 10.5, FontWeight = FontWeights.SemiBold,
                Foreground = new SolidColorBrush(Color.FromArgb(225, 255, 255, 255)),
                TextTrimming = TextTrimming.CharacterEllipsis,
            };
            yazilar.Children.Add(surumT);
            baslik.Children.Add(yazilar);
            baslikKart.Child = baslik;
            Grid.SetRow(baslikKart, 0);
            dis.Children.Add(baslikKart);

            // ---------- durum kartları (2×2) ----------
            var kartlar = new System.Windows.Controls.Primitives.UniformGrid { Columns = 2, Margin = new Thickness(-4, 8, -4, 0) };
            kartlar.Children.Add(KartOlustur("KÖPRÜ", out kopruD, out kopruA));
            // Only this card is clickable: it re-runs registration through Kayit.Kaydet and then
            // redraws the cards at once rather than waiting for the next tick.
            kartlar.Children.Add(KartOlustur("AI UYGULAMALARI", out aiD, out aiA,
                "Tıkla: ChatGPT, Claude ve Cursor kayıtlarını yeniden kontrol et",
                () => { Kayit.Kaydet(); DurumGuncelle(); }));
            kartlar.Children.Add(KartOlustur("PROJE", out projeD, out projeA));
            kartlar.Children.Add(KartOlustur("İSTEKLER", out istekD, out istekA));
            Grid.SetRow(kartlar, 1);
            dis.Children.Add(kartlar);

            // ---------- günlük ----------
            var gunlukBas = new DockPanel { Margin = new Thickness(0, 12, 0, 6) };
            // Clears only the rows in this panel; the entries in Gunluk are left alone.
            var temizle = Dugme("Temizle", () => gunluk.Children.Clear(), false, true);
            DockPanel.SetDock(temizle, Dock.Right);
            gunlukBas.Children.Add(temizle);
            gunlukBas.Children.Add(new TextBlock
            {
                Text = "İŞLEM GÜNLÜĞÜ", Foreground = Soluk,
                FontSize = 10, FontWeight = FontWeights.Bold,
                VerticalAlignment = VerticalAlignment.Center,
            });
            Grid.SetRow(gunlukBas, 2);
            dis.Children.Add(gunlukBas);

            // The log rows live in a StackPanel inside a ScrollViewer; SatirEkle reads the
            // viewer's offset to decide whether to follow new rows.
            gunluk = new StackPanel();
            gunlukKaydir = new ScrollViewer
            {
                Content = gunluk,
                VerticalScrollBarVisibility = ScrollBarVisibility.Auto,
                HorizontalScrollBarVisibility = ScrollBarVisibility.Disabled,
            };
            var gunlukKart = new Border
            {
                Background = Kart, BorderBrush = Kenar, BorderThickness = new Thickness(1),
                CornerRadius = new CornerRadius(10), Padding = new Thickness(10, 8, 6, 8),
                Child = gunlukKaydir,
            };
            Grid.SetRow(gunlukKart, 3);
            dis.Children.Add(gunlukKart);

            // ---------- alt eylemler ----------
            var eylem = new WrapPanel { Margin = new Thickness(0, 10, 0, 0) };
            // Reconnect stops the bridge, starts it again, re-registers with the AI apps and
            // refreshes the cards, in that order.
            eylem.Children.Add(Dugme("⟳  Yeniden bağlan", () =>
            {
                Kopru.Ornek.Durdur(false);
                Kopru.Ornek.Baslat();
                Kayit.Kaydet();
                DurumGuncelle();
            }, birincil: true));
            eylem.Children.Add(Dugme("Durdur", () => { Kopru.Ornek.Durdur(false); DurumGuncelle(); }));
            eylem.Children.Add(Dugme("Klasör", () => Ac(Kurulum.VeriKlasoru)));
            eylem.Children.Add(Dugme("Gizle", Gizle));
            // Initial check state comes from the "otomatik" setting, defaulting to true when it is
            // absent.
            otomatik = new CheckBox
            {
                Content = "Revit açılınca başlat",
                Foreground = Soluk, VerticalAlignment = VerticalAlignment.Center,
                Margin = new Thickness(4, 6, 0, 6),
                IsChecked = Ayarlar.Oku("otomatik", true),
                Cursor = Cursors.Hand,
            };
            // Click fires only on user interaction, so the setting is written and logged only when
            // the user toggles the box, not when DurumGuncelle resets IsChecked.
            otomatik.Click += (s, e) =>
            {
                var acik = otomatik.IsChecked == true;
                Ayarlar.Yaz("otomatik", acik);
                Gunluk.Yaz("sistem", "Revit açılışında köprüyü başlatma " + (acik ? "AÇIK." : "KAPALI."));
            };
            eylem.Children.Add(otomatik);
            Grid.SetRow(eylem, 4);
            dis.Children.Add(eylem);

            // ---------- alt not ----------
            var alt = new TextBlock
            {
                HorizontalAlignment = HorizontalAlignment.Center,
                Foreground = Soluk, FontSize = 11,
                Margin = new Thickness(0, 8, 0, 0),
            };
            alt.Inlines.Add("© Bridedex · ");
            var link = new Hyperlink(new Run("bridedex.com"))
            { Foreground = Turuncu, TextDecorations = null };
            link.Click += (s, e) => Ac("https://bridedex.com");
            alt.Inlines.Add(link);
            Grid.SetRow(alt, 5);
            dis.Children.Add(alt);

            // Both scroll bars are disabled, so the outer viewer never scrolls; only the inner log
            // viewer does.
            return new ScrollViewer
            {
                Content = dis,
                VerticalScrollBarVisibility = ScrollBarVisibility.Disabled,
                HorizontalScrollBarVisibility = ScrollBarVisibility.Disabled,
            };
        }

        /// <summary>
        /// Builds one status card and returns its value and sub-line TextBlocks through out
        /// parameters so DurumGuncelle can update them later. A card gets a hand cursor, tooltip,
        /// orange hover border and click handler only when tik is given; ipucu is ignored
        /// otherwise.
        /// </summary>
        private Border KartOlustur(string baslik, out TextBlock deger, out TextBlock alt,
                                   string ipucu = null, Action tik = null)
        {
            var sut = new StackPanel();
            sut.Children.Add(new TextBlock
            {
                Text = baslik, Foreground = Soluk, FontSize = 9.5,
                FontWeight = FontWeights.Bold,
            });
            // The dash is what the card shows until the first DurumGuncelle runs.
            deger = new TextBlock
            {
                Text = "—", FontSize = 14, FontWeight = FontWeights.Bold,
                Margin = new Thickness(0, 3, 0, 0),
                TextTrimming = TextTrimming.CharacterEllipsis,
            };
            alt = new TextBlock
            {
                Text = "", Foreground = Soluk, FontSize = 11,
                Margin = new Thickness(0, 2, 0, 0),
                TextTrimming = TextTrimming.CharacterEllipsis,
            };
            sut.Children.Add(deger);
            sut.Children.Add(alt);
            var kart = new Border
            {
                Background = Kart, BorderBrush = Kenar, BorderThickness = new Thickness(1),
                CornerRadius = new CornerRadius(10), Padding = new Thickness(12, 9, 12, 9),
                Margin = new Thickness(4), Child = sut,
            };
            if (tik != null)
            {
                kart.Cursor = Cursors.Hand;
                kart.ToolTip = ipucu;
                kart.MouseEnter += (s, e) => kart.BorderBrush = Turuncu;
                kart.MouseLeave += (s, e) => kart.BorderBrush = Kenar;
                kart.MouseLeftButtonUp += (s, e) => tik();
            }
            return kart;
        }

        /// <summary>
        /// Creates a button with a code-built template: a Border whose background, border,
        /// thickness and padding are bound to the button's own properties, so changing those on the
        /// button in the hover handlers repaints the border. Three styles: birincil (gradient),
        /// seffaf (translucent, white border) and kucuk (small, muted text); the plain style is
        /// used when none is set.
        /// </summary>
        private Button Dugme(string metin, Action tik, bool birincil = false,
                             bool kucuk = false, bool seffaf = false)
        {
            var tema = new ControlTemplate(typeof(Button));
            var kutu = new FrameworkElementFactory(typeof(Border));
            kutu.Name = "k";
            // Corner radius checks seffaf first, then kucuk: 14, 6, otherwise 8.
            kutu.SetValue(Border.CornerRadiusProperty, new CornerRadius(seffaf ? 14 : kucuk ? 6 : 8));
            kutu.SetBinding(Border.BackgroundProperty, new System.Windows.Data.Binding("Background")
            { RelativeSource = System.Windows.Data.RelativeSource.TemplatedParent });
            kutu.SetBinding(Border.BorderBrushProperty, new System.Windows.Data.Binding("BorderBrush")
            { RelativeSource = System.Windows.Data.RelativeSource.TemplatedParent });
            kutu.SetBinding(Border.BorderThicknessProperty, new System.Windows.Data.Binding("BorderThickness")
            { RelativeSource = System.Windows.Data.RelativeSource.TemplatedParent });
            kutu.SetBinding(Border.PaddingProperty, new System.Windows.Data.Binding("Padding")
            { RelativeSource = System.Windows.Data.RelativeSource.TemplatedParent });
            var icerik = new FrameworkElementFactory(typeof(ContentPresenter));
            icerik.SetValue(HorizontalAlignmentProperty, HorizontalAlignment.Center);
            icerik.SetValue(VerticalAlignmentProperty, VerticalAlignment.Center);
            kutu.AppendChild(icerik);
            tema.VisualTree = kutu;

            // birincil wins over seffaf for background and border when both are true.
            Brush normal = birincil ? Gecis : seffaf ? new SolidColorBrush(Color.FromArgb(64, 0, 0, 0)) : Kart;
            Brush normalKenar = birincil ? Brushes.Transparent
                                 : seffaf ? new SolidColorBrush(Color.FromArgb(115, 255, 255, 255)) : Kenar;

            var dugme = new Button
            {
                Content = metin,
                Template = tema,
                Cursor = Cursors.Hand,
                Background = normal, BorderBrush = normalKenar,
                BorderThickness = new Thickness(1),
                Foreground = (birincil || seffaf) ? Brushes.White
                           : kucuk ? Soluk : Yazi,
                FontWeight = FontWeights.SemiBold,
                FontSize = kucuk ? 11 : 12.5,
                Padding = kucuk ? new Thickness(10, 3, 10, 3)
                        : seffaf ? new Thickness(12, 5, 12, 5)
                        : new Thickness(14, 7, 14, 7),
                Margin = (kucuk || seffaf) ? new Thickness(0) : new Thickness(0, 0, 8, 6),
            };
            // Hover effect per style: primary fades to 0.88 opacity, transparent gets a white
            // border, others get an orange border plus either the hover background (normal size)
            // or brighter text (small).
            dugme.MouseEnter += (s, e) =>
            {
                if (birincil) dugme.Opacity = 0.88;
                else if (seffaf) dugme.BorderBrush = Brushes.White;
                else { dugme.BorderBrush = Turuncu; if (!kucuk) dugme.Background = Hover; else dugme.Foreground = Yazi; }
            };
            // Leave restores every property any hover branch may have changed, whatever the style.
            dugme.MouseLeave += (s, e) =>
            {
                dugme.Opacity = 1;
                dugme.BorderBrush = normalKenar;
                dugme.Background = normal;
                if (kucuk) dugme.Foreground = Soluk;
            };
            // Exceptions from the action are caught and written to the log as "hata" so a failing
            // button does not propagate the exception out of the click handler.
            dugme.Click += (s, e) =>
            {
                try { tik(); }
                catch (Exception hata) { Gunluk.Yaz("hata", hata.Message); }
            };
            return dugme;
        }

        /// <summary>
        /// UseShellExecute lets the shell choose the default handler, so both web addresses and
        /// folder paths open; failures are logged instead of thrown.
        /// </summary>
        private static void Ac(string hedef)
        {
            try { Process.Start(new ProcessStartInfo(hedef) { UseShellExecute = true }); }
            catch (Exception hata) { Gunluk.Yaz("hata", "Açılamadı: " + hata.Message); }
        }

        /// <summary>
        /// Appends one log row of time, coloured label and message. Tur maps to an index into
        /// Etiketler: "basarili" 1, "istek" 2, "uyari" 3, "hata" 4, anything else 0. For example
        /// "uyari" gives 3, so the label reads UYARI in amber.
        /// </summary>
        private void SatirEkle(GunlukKaydi k)
        {
            var tur = k.Tur == "basarili" ? 1 : k.Tur == "istek" ? 2
                    : k.Tur == "uyari" ? 3 : k.Tur == "hata" ? 4 : 0;
            var satir = new Grid { Margin = new Thickness(0, 1, 0, 1) };
            // Fixed widths for time and label keep messages aligned; the message takes the
            // remaining width. The time cell stays in column 0 by default.
            satir.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(58) });
            satir.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(52) });
            satir.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            var mono = new FontFamily("Consolas");
            var zaman = new TextBlock
            { Text = k.Zaman, Foreground = Soluk, FontFamily = mono, FontSize = 11.5 };
            var etiket = new TextBlock
            {
                Text = Etiketler[tur].Etiket, Foreground = Firca(Etiketler[tur].Renk),
                FontFamily = mono, FontSize = 11.5, FontWeight = FontWeights.Bold,
            };
            // salt-okunur TextBox kopyalanabilir; satır çok uzasa kaydırarak sığdır
            var mesaj = new TextBox
            {
                Text = k.Mesaj,
                Foreground = tur == 4 ? Kirmizi : Yazi,
                FontFamily = mono, FontSize = 11.5,
                TextWrapping = TextWrapping.Wrap,
                IsReadOnly = true,
                Background = Brushes.Transparent,
                BorderThickness = new Thickness(0),
                Padding = new Thickness(0),
            };
            // Only error rows (index 4) get red message text; all others use the normal text
            // colour.
            Grid.SetColumn(etiket, 1);
            Grid.SetColumn(mesaj, 2);
            satir.Children.Add(zaman);
            satir.Children.Add(etiket);
            satir.Children.Add(mesaj);

            // Follows the tail only if the user was within 30 px of the bottom before the row was
            // added; someone scrolled up to read older rows is not pulled down.
            bool sonda = gunlukKaydir.VerticalOffset >= gunlukKaydir.ScrollableHeight - 30;
            // Rows beyond 500 are dropped from the top, oldest first.
            gunluk.Children.Add(satir);
            while (gunluk.Children.Count > 500) gunluk.Children.RemoveAt(0);
            if (sonda) gunlukKaydir.ScrollToEnd();
        }

        // ---------------- durum ----------------

        private void DurumGuncelle()
        {
            // Rebuilds every card from current state; called each second by the timer and directly
            // after actions that change state.
            var k = Kopru.Ornek;
            // A missing bridge instance and a stopped one both show as closed.
            if (k != null && k.Calisiyor)
            {
                Durum(kopruD, Yesil, "● ", "Çalışıyor");
                kopruA.Text = "127.0.0.1:" + k.Port;
            }
            else
            {
                Durum(kopruD, Kirmizi, "● ", "Kapalı");
                kopruA.Text = "AI erişemez";
            }

            var sonuc = Kayit.Sonuclar;
            // Sonuclar maps an app key to a status string: "kayitli" or "guncellendi" count as
            // success, anything starting with "hata" as failure, and other values are ignored.
            var tamam = sonuc.Where(x => x.Value == "kayitli" || x.Value == "guncellendi").Select(x => x.Key).ToList();
            var basarisiz = sonuc.Where(x => x.Value.StartsWith("hata")).Select(x => x.Key).ToList();
            // The first successful key becomes the value line and the rest follow on the sub line.
            // With successes A, B, C the card shows A and "+ B, C"; with only A it shows A and
            // "kayıtlı".
            if (tamam.Count > 0)
            {
                Durum(aiD, Yesil, "✓ ", tamam[0]);
                aiA.Text = tamam.Count > 1
                    ? "+ " + string.Join(", ", tamam.Skip(1))
                    : "kayıtlı";
            }
            else
            {
                Durum(aiD, Kirmizi, "● ", "Bulunamadı");
                aiA.Text = "tıkla ve yeniden dene";
            }
            // Failures are appended after either branch's text, so successes and failures can
            // appear together.
            if (basarisiz.Count > 0) aiA.Text += "  ✗ " + string.Join(", ", basarisiz);

            projeD.Text = Uygulama.ProjeAdi;
            projeD.ToolTip = string.IsNullOrEmpty(Uygulama.ProjeYolu) ? null : Uygulama.ProjeYolu;
            projeA.Text = Uygulama.ProjeAyrinti;

            // Shows 0 when no bridge instance exists.
            istekD.Text = (k?.IstekSayisi ?? 0).ToString();
            var son = k?.SonIstek;
            if (son.HasValue)
            {
                // Elapsed whole seconds since the last request: under 5 reads as just now, under
                // 60 as seconds, otherwise whole minutes by integer division, so 125 s shows "2 dk
                // önce".
                var s = (int)(DateTime.Now - son.Value).TotalSeconds;
                istekA.Text = "son: " + (s < 5 ? "az önce"
                              : s < 60 ? s + " sn önce" : (s / 60) + " dk önce");
            }
            else istekA.Text = "henüz istek yok";

            // Re-reading the setting each refresh keeps this checkbox in line with the one in the
            // other panel instance.
            otomatik.IsChecked = Ayarlar.Oku("otomatik", true);
        }

        /// <summary>
        /// Replaces the text with a coloured marker run followed by plain text in the inherited
        /// foreground.
        /// </summary>
        private static void Durum(TextBlock t, Brush renk, string isaret, string metin)
        {
            t.Inlines.Clear();
            t.Inlines.Add(new Run(isaret) { Foreground = renk });
            t.Inlines.Add(new Run(metin));
        }
    }
}

/*
 * Registers the Revit tools of the partial class Araclar as JSON-schema tool descriptors and runs
 * them by name. Hazirla fills the shared araclar dictionary once through the registration groups;
 * Tanimlar lists the descriptors, and Cagir finds a tool, builds a Baglam from its arguments, runs
 * the tool's delegate and wraps the result or error as a content list with an isError flag. The
 * file also registers the file and advanced tools: loading families, saving, opening or creating
 * projects, exporting IFC/DWG/PDF and running C# code. Helpers at the end merge bounding boxes,
 * read vectors, set parameters from loosely typed values, and find parameters, materials and a
 * solid fill pattern.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Architecture;
using Autodesk.Revit.DB.Structure;
using Autodesk.Revit.UI;

namespace RalnoRel
{
    public static partial class Araclar
    {
        /// <summary>
        /// Usage guidance text for the client, written in Turkish. Tool names quoted in it, such as
        /// proje_ac and csharp_calistir, are the keys registered with Kaydet, so renaming a tool
        /// means editing this text as well.
        /// </summary>
        public const string Talimatlar =
            "Bridedex Astra MCP, açık Revit projesini doğrudan kontrol eder.\n" +
            "- Uzunluklar projenin KENDİ uzunluk biriminde verilir ve döner (Proje Birimleri; metrik şablonda genelde mm). Birimi `proje_bilgisi` veya `baglanti_testi` söyler; tüm yanıtlarda `birim` alanı vardır. Açılar derecedir.\n" +
            "- İşe `proje_bilgisi` ile başla: seviyeler, aktif görünüş ve birimler oradadır. Tipleri `tip_listesi` ile, görünüşleri `gorunus_listesi` ile öğren; uydurma tip adı kullanma.\n" +
            "- Z ekseni yukarıdır. Konumlar [x, y] veya [x, y, z]; z verilmezse seviyenin kotu esas alınır.\n" +
            "- Elemanlara sayısal `id` ile başvurulur. `idler` boş bırakılırsa Revit'teki mevcut seçim kullanılır.\n" +
            "- Tipler \"Aile: Tip\" (ör. \"Basic Wall: Generic - 200mm\"), yalnızca tip adı veya id ile verilebilir.\n" +
            "- Kapı/pencere için önce duvar oluştur, sonra `kapi_pencere_ekle` ile duvara yerleştir. Odalar kapalı duvarlar içinde `oda_olustur` ile oluşur.\n" +
            "- Hazır araç yetmezse `csharp_calistir` kullan (Revit API, C#). Revit içeride feet kullanır; kodda `ic(...)`/`dis(...)` yardımcılarıyla proje birimine çevir.\n" +
            "- Değişikliği görmek için `gorunum_goruntusu` al. Hatalı işlemi `geri_al` ile geri al. Her araç tek bir Undo adımıdır.\n" +
            "- Kullanıcıyla Türkçe konuş.";

        /// <summary>
        /// Description text for a category argument. It lists the accepted Turkish keywords and
        /// also allows Revit category names or BuiltInCategory names.
        /// </summary>
        private const string KategoriAciklama =
            "Kategori: duvar, doseme, tavan, cati, kapi, pencere, kolon, tasiyici_kolon, kiris, temel, mobilya, dolap, " +
            "genel_model, merdiven, korkuluk, oda, seviye, aks, antet, yazi, aydinlatma, vitrifiye, ozel_ekipman, " +
            "bitki, otopark, giydirme_panel... Revit kategori adı (ör. \"Walls\") veya BuiltInCategory adı (ör. \"OST_Furniture\") da olur.";

        /// <summary>
        /// Set by Hazirla so that tool registration runs once per process.
        /// </summary>
        private static bool hazir;

        private static void Hazirla()
        {
            if (hazir) { return; }
            // The flag is raised before any registration group runs. A nested or later call
            // therefore returns at once, and registration is not attempted again, whatever the
            // groups below do.
            hazir = true;
            TanimaAraclari();
            ModellemeAraclari();
            DuzenlemeAraclari();
            GorunusAraclari();
            VeriAraclari();
            DosyaAraclari();
        }

        public static List<object> Tanimlar()
        {
            Hazirla();
            // Every call goes through Hazirla first, so the list is complete even if Cagir has not
            // run yet. Descriptors come out in the dictionary's enumeration order.
            return araclar.Values.Select(a => (object)a.Tanim).ToList();
        }

        // ---- şema yardımcıları ----

        private static JNesne T(string tur, string aciklama = null)
        {
            // Smallest schema node: a JSON type, plus a description only when one is given, so an
            // absent description leaves no null key.
            JNesne j = new JNesne { ["type"] = tur };
            if (aciklama != null) { j["description"] = aciklama; }
            return j;
        }

        private static JNesne Nokta(string aciklama = "[x, y] veya [x, y, z] (proje birimi)")
        {
            // A point is an array of 2 or 3 numbers. A missing z is filled in by the tool that
            // reads it, not by the schema.
            return new JNesne
            {
                ["type"] = "array",
                ["items"] = T("number"),
                ["minItems"] = 2,
                ["maxItems"] = 3,
                ["description"] = aciklama
            };
        }

        private static JNesne Noktalar(string aciklama)
        {
            // Each item reuses the default Nokta schema, so every element of the list is itself a
            // 2- or 3-number array.
            return new JNesne
            {
                ["type"] = "array",
                ["items"] = Nokta(),
                ["description"] = aciklama
            };
        }

        private static JNesne Idler(string aciklama = "Eleman id'leri. Boş bırakılırsa Revit'teki mevcut seçim kullanılır.")
        {
            // Integer ids. An empty array is allowed, and the description tells the client that
            // the current Revit selection is used instead.
            return new JNesne { ["type"] = "array", ["items"] = T("integer"), ["description"] = aciklama };
        }

        private static JNesne Renk()
        {
            // Exactly three integers, each limited to 0 to 255 by the schema. The same 3-item rule
            // is checked at run time in MalzemeBulVeyaOlustur.
            return new JNesne
            {
                ["type"] = "array", ["items"] = new JNesne { ["type"] = "integer", ["minimum"] = 0, ["maximum"] = 255 },
                ["minItems"] = 3, ["maxItems"] = 3, ["description"] = "[R, G, B] 0-255"
            };
        }

        private static JNesne Secenek(string aciklama, params string[] degerler)
        {
            // Builds a string schema restricted to the given values. The values are copied into a
            // List<object> so they serialize as a JSON array.
            return new JNesne
            {
                ["type"] = "string",
                ["enum"] = degerler.Cast<object>().ToList(),
                ["description"] = aciklama
            };
        }

        private static JNesne Ozellik(params (string Ad, JNesne Sema)[] ogeler)
        {
            JNesne j = new JNesne();
            // Turns (name, schema) pairs into a properties object. A repeated name keeps the last
            // schema given for it.
            foreach (var o in ogeler) { j[o.Ad] = o.Sema; }
            return j;
        }

        private static void Kaydet(string ad, string baslik, string aciklama, JNesne ozellikler,
            string[] gerekli, Func<Baglam, object> islev,
            bool saltOkunur = false, bool yikici = false, bool belgeGerekmez = false)
        {
            // Writing through the indexer means registering a name twice replaces the earlier tool
            // rather than throwing. A null property set becomes an empty object and a null
            // required list becomes an empty array. The annotations repeat the title and carry the
            // read-only and destructive hints, with openWorldHint always false. BelgeGerekmez lets
            // Cagir run the tool with no open document.
            araclar[ad] = new Arac
            {
                Tanim = new JNesne
                {
                    ["name"] = ad,
                    ["title"] = baslik,
                    ["description"] = aciklama,
                    ["inputSchema"] = new JNesne
                    {
                        ["type"] = "object",
                        ["properties"] = ozellikler ?? new JNesne(),
                        ["required"] = (gerekli ?? new string[0]).Cast<object>().ToList()
                    },
                    ["annotations"] = new JNesne
                    {
                        ["title"] = baslik,
                        ["readOnlyHint"] = saltOkunur,
                        ["destructiveHint"] = yikici,
                        ["openWorldHint"] = false
                    }
                },
                Islev = islev,
                BelgeGerekmez = belgeGerekmez
            };
        }

        // ---- çağırma ----

        public static JNesne Cagir(UIApplication uygulama, string ad, JNesne argumanlar)
        {
            // Runs registration so that a call arriving before Tanimlar still finds the tools.
            Hazirla();
            Arac arac;
            if (!araclar.TryGetValue(ad, out arac))
            {
                // An unknown tool name is reported as an error result, not thrown to the caller.
                return HataSonucu("Bilinmeyen araç: " + ad);
            }
            try
            {
                Baglam baglam = new Baglam(uygulama, argumanlar);
                // Tools that need a document fail early with a readable message. Only tools
                // registered with belgeGerekmez, such as proje_ac, go on with a null Doc.
                if (!arac.BelgeGerekmez && baglam.Doc == null)
                {
                    throw new AracHatasi("Revit'te açık bir proje yok. Önce bir proje açın (veya `proje_ac` aracını kullanın).");
                }
                object sonuc = arac.Islev(baglam);
                List<object> icerik;
                // A tool that returns an Icerik supplies its own content list and is passed
                // through as it is, so any collected Revit warnings are not attached to it.
                Icerik ic = sonuc as Icerik;
                if (ic != null)
                {
                    icerik = ic;
                }
                else
                {
                    JNesne nesne = sonuc as JNesne;
                    // Warnings are added only when the result is a JNesne. Duplicates are removed,
                    // so the same Revit message raised for several elements appears once.
                    if (nesne != null && baglam.Uyarilar.Count > 0)
                    {
                        nesne["revit_uyarilari"] = baglam.Uyarilar.Distinct().Cast<object>().ToList();
                    }
                    // Any other result becomes a single text item: strings are sent as they are,
                    // and other objects are serialized by MetinIcerik.
                    icerik = new List<object> { MetinIcerik(sonuc) };
                }
                return new JNesne { ["content"] = icerik, ["isError"] = false };
            }
            catch (AracHatasi ex)
            {
                // Tool-level errors are sent as their message alone.
                return HataSonucu(ex.Message);
            }
            catch (Autodesk.Revit.Exceptions.ApplicationException ex)
            {
                // Revit API exceptions are marked with a "Revit: " prefix so the client can tell
                // them from tool errors.
                return HataSonucu("Revit: " + ex.Message);
            }
            catch (Exception ex)
            {
                // For any other exception the inner exception is reported when present, for
                // example the real error wrapped by a reflective invocation. The report keeps its
                // type name, its message and at most the first four trimmed stack lines.
                Exception gercek = ex.InnerException ?? ex;
                string yigin = string.Join("\n", (gercek.StackTrace ?? "").Split('\n').Take(4).Select(s => s.Trim()));
                return HataSonucu(gercek.GetType().Name + ": " + gercek.Message + "\n" + yigin);
            }
        }

        public static JNesne HataSonucu(string mesaj)
        {
            // Same shape as a success result, with one text item and isError set to true.
            return new JNesne
            {
                ["content"] = new List<object> { new JNesne { ["type"] = "text", ["text"] = mesaj } },
                ["isError"] = true
            };
        }

        private static JNesne MetinIcerik(object veri)
        {
            // A string is used directly as the text; anything else goes through Json.Yaz with its
            // second argument true.
            return new JNesne
            {
                ["type"] = "text",
                ["text"] = veri as string ?? Json.Yaz(veri, true)
            };
        }

        // ================= DOSYA VE GELİŞMİŞ =================

        private static void DosyaAraclari()
        {
            // Registers the family-loading tool. When yol is a folder, Directory.GetFiles without
            // a search option takes only the .rfa files directly in that folder, not in
            // subfolders. A path that is neither a folder nor a file is rejected before anything
            // is loaded.
            Kaydet("aile_yukle", "Aile yükle",
                "Diskteki bir Revit aile dosyasını (.rfa) projeye yükler ve tiplerini döndürür. Klasör verilirse içindeki tüm .rfa dosyaları yüklenir.",
                Ozellik(("yol", T("string", ".rfa dosyası veya klasör yolu"))),
                new[] { "yol" },
                b =>
                {
                    string yol = b.Metin("yol");
                    List<string> dosyalar = new List<string>();
                    if (Directory.Exists(yol))
                    {
                        dosyalar.AddRange(Directory.GetFiles(yol, "*.rfa"));
                    }
                    else if (File.Exists(yol))
                    {
                        dosyalar.Add(yol);
                    }
                    else
                    {
                        throw new AracHatasi("Aile dosyası yok: " + yol);
                    }
                    List<object> yuklenenler = new List<object>();
                    foreach (string dosya in dosyalar)
                    {
                        Family aile;
                        // When LoadFamily returns false the file is listed with a status text and
                        // the loop moves on, so one file does not stop the rest of the folder.
                        if (!b.Doc.LoadFamily(dosya, out aile))
                        {
                            yuklenenler.Add(new JNesne { ["dosya"] = dosya, ["durum"] = "zaten yüklü veya uygun değil" });
                            continue;
                        }
                        // Each loaded family reports its types, summarized by TipOzeti. Ids that
                        // do not resolve to an element are skipped.
                        yuklenenler.Add(new JNesne
                        {
                            ["dosya"] = dosya,
                            ["aile"] = aile.Name,
                            ["tipler"] = aile.GetFamilySymbolIds().Select(id => (Autodesk.Revit.DB.ElementType)b.Doc.GetElement(id))
                                .Where(t => t != null).Select(TipOzeti).ToList()
                        });
                    }
                    // The yuklenen count covers every file tried, including those reported as not
                    // loaded.
                    return new JNesne { ["yuklenen"] = yuklenenler.Count, ["aileler"] = yuklenenler };
                });

            // Registers the save tool. With no path the document is saved in place; with a path it
            // is saved as a new .rvt.
            Kaydet("proje_kaydet", "Projeyi kaydet",
                "Projeyi kaydeder. `yol` verilirse farklı kaydeder (.rvt).",
                Ozellik(("yol", T("string", "Farklı kaydet yolu (isteğe bağlı)"))), null,
                b =>
                {
                    string yol = b.Metin("yol");
                    if (string.IsNullOrWhiteSpace(yol))
                    {
                        b.Doc.Save();
                        return new JNesne { ["mesaj"] = "Proje kaydedildi: " + b.Doc.PathName };
                    }
                    // The target folder is created first. A bare file name has an empty directory
                    // part, so that step is skipped for it.
                    string klasor = Path.GetDirectoryName(yol);
                    if (!string.IsNullOrEmpty(klasor))
                    {
                        Directory.CreateDirectory(klasor);
                    }
                    SaveAsOptions secenek = new SaveAsOptions();
                    // Overwriting is allowed, so an existing file at the path is replaced without
                    // a prompt.
                    secenek.OverwriteExistingFile = true;
                    b.Doc.SaveAs(yol, secenek);
                    return new JNesne { ["mesaj"] = "Proje kaydedildi: " + yol };
                });

            // Registers the open tool. Its last argument true lets it run with no document open.
            // Either yol or yeni must be given, and yeni wins when both are.
            Kaydet("proje_ac", "Proje aç",
                "Bir Revit projesini (.rvt) açar ve etkin yapar. `yeni: true` ile varsayılan şablondan yeni proje oluşturur.",
                Ozellik(("yol", T("string", "Açılacak .rvt yolu")),
                    ("yeni", T("boolean", "Yeni proje oluştur")),
                    ("sablon", T("string", "Yeni proje için şablon (.rte) yolu (boşsa Revit'in varsayılan şablonu)"))),
                null,
                b =>
                {
                    bool yeni = b.Logi("yeni");
                    string yol = b.Metin("yol");
                    if (string.IsNullOrWhiteSpace(yol) && !yeni)
                    {
                        throw new AracHatasi("`yol` veya `yeni: true` gerekli.");
                    }
                    Document acilan;
                    if (yeni)
                    {
                        string sablon = b.Metin("sablon");
                        if (string.IsNullOrEmpty(sablon))
                        {
                            // With no template given, Revit's default template is used. If that is
                            // also empty, a blank metric project is created.
                            sablon = b.Uygulama.Application.DefaultProjectTemplate;
                        }
                        acilan = string.IsNullOrEmpty(sablon)
                            ? b.Uygulama.Application.NewProjectDocument(UnitSystem.Metric)
                            : b.Uygulama.Application.NewProjectDocument(sablon);
                        if (acilan == null)
                        {
                            throw new AracHatasi("Yeni proje oluşturulamadı (şablon: " + sablon + ").");
                        }
                        // Only a document read from a file can be made active, so the new project is first
                        // saved under the temp folder.
                        string gecici = Path.Combine(Path.GetTempPath(), acilan.Title + "_" + Guid.NewGuid().ToString("N").Substring(0, 8) + ".rvt");
                        acilan.SaveAs(gecici, new SaveAsOptions { OverwriteExistingFile = true });
                        // The result is the freshly opened document, not the unsaved one created
                        // above.
                        acilan = b.Uygulama.OpenAndActivateDocument(gecici).Document;
                    }
                    else
                    {
                        if (!File.Exists(yol))
                        {
                            throw new AracHatasi("Proje dosyası yok: " + yol);
                        }
                        OpenOptions secenek = new OpenOptions();
                        // The file is opened without detaching it from a central model.
                        secenek.DetachFromCentralOption = DetachFromCentralOption.DoNotDetach;
                        ModelPath mp = ModelPathUtils.ConvertUserVisiblePathToModelPath(yol);
                        acilan = b.Uygulama.OpenAndActivateDocument(mp, secenek, false).Document;
                    }
                    return new JNesne { ["mesaj"] = "Proje açıldı: " + acilan.Title, ["baslik"] = acilan.Title };
                }, false, false, true);

            // Registers the export tool with the read-only hint set (last argument true). IFC
            // always exports the whole model. DWG and PDF export the resolved views, or the active
            // view when none resolve.
            Kaydet("disa_aktar", "Dışa aktar",
                "Projeyi veya görünüşleri dışa aktarır: ifc (tüm model), dwg / pdf (verilen görünüş ve paftalar; boşsa aktif görünüş).",
                Ozellik(("bicim", Secenek("Dosya biçimi", "ifc", "dwg", "pdf")),
                        ("klasor", T("string", "Hedef klasör (boşsa Belgeler\\Bridedex Astra)")),
                        ("ad", T("string", "Dosya adı (uzantısız)")),
                        ("gorunusler", new JNesne { ["type"] = "array", ["items"] = T("string"), ["description"] = "dwg/pdf için görünüş/pafta id'leri veya adları" }),
                        ("tek_dosya", T("boolean", "pdf: tüm görünüşleri tek dosyada birleştir (varsayılan true)"))),
                new[] { "bicim" },
                b =>
                {
                    string bicim = b.Metin("bicim").ToLowerInvariant();
                    string klasor = b.Metin("klasor");
                    // With no folder given, the export goes to a subfolder of the user's Documents
                    // folder. The folder is created in either case.
                    if (string.IsNullOrEmpty(klasor))
                    {
                        klasor = Path.Combine(
                            Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments),
                            "Bridedex Astra");
                    }
                    Directory.CreateDirectory(klasor);
                    string ad = b.Metin("ad");
                    if (string.IsNullOrEmpty(ad))
                    {
                        // The default file name is the document title followed by the local time
                        // as yyyyMMdd_HHmmss, so repeated exports do not collide.
                        ad = b.Doc.Title + "_" + DateTime.Now.ToString("yyyyMMdd_HHmmss");
                    }
                    List<ElementId> ids = new List<ElementId>();
                    foreach (object o in b.Liste("gorunusler"))
                    {
                        Element e;
                        long kimlik;
                        // An entry that parses as a whole number is taken as an element id.
                        // Anything else is matched by name against the views, ignoring case.
                        if (long.TryParse(Convert.ToString(o, CultureInfo.InvariantCulture), out kimlik))
                        {
                            e = b.Doc.GetElement(Kimlik.Yap(kimlik));
                        }
                        else
                        {
                            string al = Convert.ToString(o, CultureInfo.InvariantCulture);
                            e = new FilteredElementCollector(b.Doc).OfClass(typeof(View)).Cast<Element>()
                                .FirstOrDefault(v => string.Equals(((View)v).IsTemplate ? "" : ((View)v).Name, al, StringComparison.OrdinalIgnoreCase));
                        }
                        // Entries that resolve to nothing are dropped without an error.
                        if (e != null)
                        {
                            ids.Add(e.Id);
                        }
                    }
                    if (ids.Count == 0)
                    {
                        // With nothing resolved, the active view is used. Uidoc can be null, in
                        // which case the list stays empty.
                        View etkinGorunus = b.Uidoc != null ? b.Uidoc.ActiveView : null;
                        if (etkinGorunus != null)
                        {
                            ids.Add(etkinGorunus.Id);
                        }
                    }
                    // IFC is handled before the empty-view check, because it ignores ids and works
                    // even with no view.
                    if (bicim == "ifc")
                    {
                        IFCExportOptions secenek = new IFCExportOptions();
                        try
                        {
                            b.Doc.Export(klasor, ad + ".ifc", secenek);
                        }
                        catch (InvalidOperationException)
                        {
                            throw new AracHatasi("IFC dışa aktarma: Revit'in IFC desteği kurulu değil (Revit kurulumunu onarın).");
                        }
                        return new JNesne { ["mesaj"] = "IFC hazır", ["dosya"] = Path.Combine(klasor, ad + ".ifc") };
                    }
                    if (ids.Count == 0)
                    {
                        throw new AracHatasi("Dışa aktarılacak görünüş yok ve aktif görünüş bulunamadı ('gorunusler' verin).");
                    }
                    List<string> dosyalar = new List<string>();
                    if (bicim == "dwg")
                    {
                        DWGExportOptions secenek = new DWGExportOptions();
                        // DWG writes one file per view. The returned paths are built by joining
                        // the name, an underscore and the view name, not read back from disk.
                        b.Doc.Export(klasor, ad, ids, secenek);
                        foreach (ElementId id in ids)
                        {
                            dosyalar.Add(Path.Combine(klasor, ad + "_" + ((View)b.Doc.GetElement(id)).Name + ".dwg"));
                        }
                    }
                    else if (bicim == "pdf")
                    {
                        PDFExportOptions secenek = new PDFExportOptions();
                        // Combine is set for both branches. In the per-view branch each export
                        // gets a single id, so each still yields one file.
                        secenek.Combine = true;
                        // tek_dosya defaults to true when absent. Only the combined export sets
                        // 300 DPI quality.
                        if (b.LogiVarsa("tek_dosya", true))
                        {
                            secenek.ExportQuality = PDFExportQualityType.DPI300;
                            secenek.FileName = ad;
                            b.Doc.Export(klasor, ids, secenek);
                            dosyalar.Add(Path.Combine(klasor, ad + ".pdf"));
                        }
                        else
                        {
                            foreach (ElementId id in ids)
                            {
                                Element e = b.Doc.GetElement(id);
                                // Sheets get their sheet number before their name, so two sheets
                                // with the same name still get different files; other views use
                                // their name alone.
                                secenek.FileName = ad + "_" + ((e is ViewSheet) ? ((ViewSheet)e).SheetNumber + "_" + e.Name : e.Name);
                                b.Doc.Export(klasor, new List<ElementId> { id }, secenek);
                                dosyalar.Add(Path.Combine(klasor, secenek.FileName + ".pdf"));
                            }
                        }
                    }
                    else
                    {
                        throw new AracHatasi("Bilinmeyen biçim: " + bicim);
                    }
                    return new JNesne { ["mesaj"] = bicim.ToUpperInvariant() + " dışa aktarıldı.", ["dosyalar"] = dosyalar };
                }, true);

            // Registers the C# tool. The code is run by CSharpYurutucu.Calistir with the Baglam,
            // which holds the variables and helpers listed in the description.
            Kaydet("csharp_calistir", "C# çalıştır",
                "Revit API ile serbest C# kodu çalıştırır; hazır araçların yetmediği her iş için. Kod bir metodun GÖVDESİDİR ve şu değişkenler hazırdır: " +
                "`uiapp` (UIApplication), `uidoc` (UIDocument), `doc` (Document), `app` (Application). " +
                "Yardımcılar: `ic(x)` proje birimi→feet, `dis(f)` feet→proje birimi, `yaz(obj)` çıktıya satır ekler, `secim()` seçili elemanlar. " +
                "Kod otomatik olarak TEK bir Transaction içinde çalışır (kendi Transaction'ını açma; salt okuma için `islem: false`). " +
                "`return` ile değer döndürebilirsin. using'ler hazır: System, System.Linq, System.Collections.Generic, Autodesk.Revit.DB (+ .Architecture, .Structure), Autodesk.Revit.UI. " +
                "Revit 2025/2026'da güncel C#; Revit 2023/2024'te C# 5 sözdizimi kullan ($\"\" ve => özellikleri yok).",
                Ozellik(("kod", T("string", "C# metot gövdesi")),
                        ("islem", T("boolean", "Kodu bir Transaction içinde çalıştır (varsayılan true)"))),
                new[] { "kod" },
                b =>
                {
                    // islem defaults to true. When it is false the code runs with no wrapping
                    // step, and its output is gathered in the same way as below.
                    if (!b.LogiVarsa("islem", true))
                    {
                        // The count of lines already in b.Yaz is noted first, so only lines
                        // written by this run are returned.
                        int baslangic = b.Yaz.Count;
                        CSharpYurutucu.Calistir(b);
                        return new JNesne { ["mesaj"] = "Çalışıldı.", ["cikti"] = b.Yaz.Skip(baslangic).ToList() };
                    }
                    List<object> cikti = null;
                    // With islem true the run goes through ModelIslem under the label "C# kodu".
                    // The lambda stores the new output lines in cikti and passes on the code's
                    // return value.
                    JNesne sonuc = ModelIslem(b, "C# kodu", gBaglam =>
                    {
                        int baslangic = b.Yaz.Count;
                        object deger = CSharpYurutucu.Calistir(b);
                        cikti = b.Yaz.Skip(baslangic).ToList();
                        return deger;
                    });
                    // The cikti field is added only when the code wrote something.
                    if (cikti.Count > 0)
                    {
                        sonuc["cikti"] = cikti;
                    }
                    return sonuc;
                });
        }

        // ---- yardımcılar ----

        private static XYZ Merkez(IEnumerable<Element> elemanlar)
        {
            // Grows one box to cover every element's box. get_BoundingBox(null) gives the
            // model-space box; elements without one are skipped.
            BoundingBoxXYZ bb = null;
            foreach (Element e in elemanlar)
            {
                BoundingBoxXYZ kutu = e.get_BoundingBox(null);
                if (kutu == null) { continue; }
                if (bb == null)
                {
                    // A fresh box is made from the first corners, so widening it later does not
                    // change the element's own BoundingBoxXYZ.
                    bb = new BoundingBoxXYZ { Min = kutu.Min, Max = kutu.Max };
                }
                else
                {
                    bb.Min = new XYZ(Math.Min(bb.Min.X, kutu.Min.X), Math.Min(bb.Min.Y, kutu.Min.Y), Math.Min(bb.Min.Z, kutu.Min.Z));
                    bb.Max = new XYZ(Math.Max(bb.Max.X, kutu.Max.X), Math.Max(bb.Max.Y, kutu.Max.Y), Math.Max(bb.Max.Z, kutu.Max.Z));
                }
            }
            // Returns the midpoint, or the origin when no element had a box. Example: boxes
            // (0,0,0)-(2,2,2) and (4,0,0)-(6,2,2) merge to (0,0,0)-(6,2,2), giving a centre of
            // (3,1,1).
            return bb == null ? XYZ.Zero : (bb.Min + bb.Max) / 2;
        }

        private static XYZ Vektor(Baglam b, string ad)
        {
            List<object> liste = b.Liste(ad);
            // At least two items are required. A missing third item gives dz 0, and items after
            // the third are ignored.
            if (liste.Count < 2) { throw new AracHatasi("`" + ad + "` [dx, dy] veya [dx, dy, dz] olmalı."); }
            // Each part is parsed with SayiCevir, which gets the argument name for its messages,
            // and then passed through b.Ic.
            return new XYZ(
                b.Ic(Baglam.SayiCevir(liste[0], ad)),
                b.Ic(Baglam.SayiCevir(liste[1], ad)),
                liste.Count > 2 ? b.Ic(Baglam.SayiCevir(liste[2], ad)) : 0);
        }

        /// <summary>
        /// Writes a loosely typed value (number, bool, string or name) into a parameter according
        /// to its storage type. It returns the value read back through ParametreDegeri, so the
        /// caller sees what Revit actually stored.
        /// </summary>
        private static string ParametreAyarla(Baglam b, Parameter p, object deger)
        {
            // Read-only parameters are rejected before any conversion is tried.
            if (p.IsReadOnly)
            {
                throw new AracHatasi("\"" + p.Definition.Name + "\" salt okunur.");
            }
            switch (p.StorageType)
            {
                case StorageType.Double:
                {
                    string metin = deger as string;
                    double sayi;
                    if (metin != null)
                    {
                        // A comma is read as the decimal point, so "3,5" and "3.5" both give 3.5,
                        // which then goes through the unit conversion below.
                        if (double.TryParse(metin.Replace(',', '.'), NumberStyles.Float, CultureInfo.InvariantCulture, out sayi))
                        {
                            deger = sayi;
                        }
                        else if (!p.SetValueString(metin))
                        {
                            throw new AracHatasi("\"" + p.Definition.Name + "\" için değer okunamadı: " + metin);
                        }
                        else
                        {
                            break;
                        }
                    }
                    double sayiDegeri = Baglam.SayiCevir(deger, p.Definition.Name);
                    ForgeTypeId tip = p.Definition.GetDataType();
                    // Measurable values are taken to be in the project's display unit for that
                    // spec and converted to Revit's internal units. With millimetres as the unit,
                    // 1000 becomes about 3.28 feet. Specs that cannot be measured are stored as
                    // given.
                    if (tip != null && UnitUtils.IsMeasurableSpec(tip))
                    {
                        ForgeTypeId birim = b.Doc.GetUnits().GetFormatOptions(tip).GetUnitTypeId();
                        sayiDegeri = UnitUtils.ConvertToInternalUnits(sayiDegeri, birim);
                    }
                    p.Set(sayiDegeri);
                    break;
                }
                case StorageType.String:
                    // Any value is stored as its invariant-culture text, so 2.5 is written as
                    // "2.5" and a null becomes an empty string.
                    p.Set(Convert.ToString(deger, CultureInfo.InvariantCulture) ?? "");
                    break;
                case StorageType.Integer:
                {
                    if (deger is bool)
                    {
                        bool dogruMu = (bool)deger;
                        // Yes/no parameters are integers in Revit, so a bool is stored as 1 or 0.
                        p.Set(dogruMu ? 1 : 0);
                    }
                    else if (deger is double)
                    {
                        double sayi = (double)deger;
                        // Math.Round uses banker's rounding by default: 2.5 becomes 2 and 3.5
                        // becomes 4.
                        p.Set((int)Math.Round(sayi));
                    }
                    else
                    {
                        string metin = Convert.ToString(deger, CultureInfo.InvariantCulture).Trim().ToLowerInvariant();
                        // Turkish and English yes/no words are accepted, with and without the
                        // dotless ı, after trimming and lower-casing.
                        if (metin == "true" || metin == "evet" || metin == "yes") { p.Set(1); }
                        else if (metin == "false" || metin == "hayir" || metin == "hayır" || metin == "no") { p.Set(0); }
                        else
                        {
                            int sayi;
                            if (int.TryParse(metin, out sayi)) { p.Set(sayi); }
                            else if (!p.SetValueString(metin))
                            {
                                throw new AracHatasi("\"" + p.Definition.Name + "\" için geçersiz değer: " + metin);
                            }
                        }
                    }
                    break;
                }
                case StorageType.ElementId:
                {
                    ElementId id = null;
                    if (deger is double)
                    {
                        // A JSON number is cut to a whole number and used as an element id.
                        id = Kimlik.Yap((long)(double)deger);
                    }
                    else
                    {
                        string metin = Convert.ToString(deger, CultureInfo.InvariantCulture);
                        long sayi;
                        if (long.TryParse(metin, out sayi))
                        {
                            id = Kimlik.Yap(sayi);
                        }
                        else
                        {
                            // Ad ile: malzeme, seviye, tip
                            Element e = new FilteredElementCollector(b.Doc).OfClass(typeof(Material)).Cast<Element>()
                                .Concat(new FilteredElementCollector(b.Doc).OfClass(typeof(Level)).Cast<Element>())
                                .Concat(new FilteredElementCollector(b.Doc).OfClass(typeof(Phase)).Cast<Element>())
                                .Concat(new FilteredElementCollector(b.Doc).WhereElementIsElementType().Cast<Element>())
                                .FirstOrDefault(x => string.Equals(x.Name, metin, StringComparison.OrdinalIgnoreCase) ||
                                                     (x is ElementType && string.Equals(TipTamAd((ElementType)x), metin, StringComparison.OrdinalIgnoreCase)));
                            if (e == null)
                            {
                                throw new AracHatasi("\"" + metin + "\" adlı malzeme/seviye/tip bulunamadı.");
                            }
                            id = e.Id;
                        }
                    }
                    p.Set(id);
                    break;
                }
                default:
                    // Any other storage type, for example a parameter with no value storage,
                    // cannot be set through this tool.
                    throw new AracHatasi("\"" + p.Definition.Name + "\" ayarlanamıyor.");
            }
            return ParametreDegeri(b.Doc, p);
        }

        /// <summary>
        /// Finds a parameter by name on an element. An exact LookupParameter is tried first, then a
        /// case-insensitive scan. With zorunlu false the result may be null.
        /// </summary>
        private static Parameter ParametreBul(Element e, string ad, bool zorunlu = true)
        {
            Parameter p = e.LookupParameter(ad);
            if (p == null)
            {
                foreach (Parameter x in e.Parameters)
                {
                    if (string.Equals(x.Definition != null ? x.Definition.Name : null, ad, StringComparison.OrdinalIgnoreCase))
                    {
                        p = x;
                        break;
                    }
                }
            }
            if (p == null && zorunlu)
            {
                // The error lists up to 60 distinct parameter names in alphabetical order. Names
                // starting with an underscore are left out.
                IEnumerable<string> aciklar = e.Parameters.Cast<Parameter>()
                    .Select(x => x.Definition != null ? x.Definition.Name : null)
                    .Where(n => n != null && !n.StartsWith("_"))
                    .Distinct().OrderBy(n => n)
                    .Take(60);
                throw new AracHatasi(string.Format("\"{0}\" parametresi yok (eleman {1}). Mevcut parametreler: ",
                    ad, Kimlik.Deger(e.Id)) + string.Join(", ", aciklar));
            }
            return p;
        }

        /// <summary>
        /// Finds a material by name, ignoring case, or creates it. It then applies the colour and
        /// transparency when given, so an existing material is changed in place.
        /// </summary>
        private static Material MalzemeBulVeyaOlustur(Baglam b, string ad, List<object> renk, double? seffaflik)
        {
            Material m = new FilteredElementCollector(b.Doc).OfClass(typeof(Material)).Cast<Material>()
                .FirstOrDefault(x => string.Equals(x.Name, ad, StringComparison.OrdinalIgnoreCase));
            bool yeniMi = m == null;
            if (yeniMi)
            {
                m = b.Doc.GetElement(Material.Create(b.Doc, ad)) as Material;
            }
            // The colour is set only when exactly three values are given. It is used for both the
            // shading colour and the surface foreground pattern colour.
            if (renk.Count == 3)
            {
                Color rgb = new Color(
                    (byte)Baglam.SayiCevir(renk[0], "renk"),
                    (byte)Baglam.SayiCevir(renk[1], "renk"),
                    (byte)Baglam.SayiCevir(renk[2], "renk"));
                m.Color = rgb;
                m.SurfaceForegroundPatternColor = rgb;
            }
            if (seffaflik.HasValue)
            {
                // Transparency is rounded and held to 0-100: 42.6 gives 43, 120 gives 100 and -5
                // gives 0.
                m.Transparency = Math.Max(0, Math.Min(100, (int)Math.Round(seffaflik.Value)));
            }
            if (yeniMi)
            {
                // The new-material note goes into b.Uyarilar. Cagir reports it under
                // revit_uyarilari when the tool returns a JNesne.
                b.Uyarilar.Add("\"" + ad + "\" malzemesi oluşturuldu.");
            }
            return m;
        }

        private static ElementId SolidDolguDeseni(Document doc)
        {
            // Takes the first fill pattern marked as solid fill. If the document has none, it
            // returns InvalidElementId.
            FillPatternElement desen = new FilteredElementCollector(doc).OfClass(typeof(FillPatternElement)).Cast<FillPatternElement>()
                .FirstOrDefault(d => d.GetFillPattern().IsSolidFill);
            return desen != null ? desen.Id : ElementId.InvalidElementId;
        }
    }
}

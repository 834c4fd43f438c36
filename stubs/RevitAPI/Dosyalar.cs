// Stand-in of the Revit API (Revit, the host CAD program, is not rebuilt): the default project
// content, saving and opening (see Kalici), families read from a plain-text .rfa stand-in format,
// and exports written from the model (IFC and DWG as text listings, PDF pages, blank PNG images).
//
// .rfa stand-in format, one "key=value" per line, sizes in millimetres:
//   category=OST_Furniture
//   placement=OneLevelBased
//   type=1200 x 600mm;Width=1200;Depth=600;Height=750
using System.IO.Compression;
using System.Text;

namespace Autodesk.Revit.DB
{
    public partial class Document
    {
        private static double Mm(double mm) => mm / 304.8;

        internal T Tip<T>(T t, string ad, BuiltInCategory kat, string aile) where T : ElementType
        {
            t.ad = ad; t.kat = kat; t.aileAdi = aile;
            return Ekle(t);
        }

        /// <summary>Content of a new project from the stand-in's built-in template.</summary>
        internal void Varsayilan()
        {
            var t = new Transaction(this, "template");
            t.Start();
            Ekle(new ProjectInfo { ad = "Project Information", kat = BuiltInCategory.OST_ProjectInformation }).degerler["Project Name"] = "Project Name";
            Ekle(new Phase { ad = "New Construction" });
            Ekle(new FillPatternElement { ad = "<Solid fill>", desen = new FillPattern { dolu = true, ad = "<Solid fill>" } });
            Ekle(new FillPatternElement { ad = "Diagonal up", desen = new FillPattern { dolu = false, ad = "Diagonal up" } });
            long beton = Material.Create(this, "Concrete").Value;
            Material.Create(this, "Default");
            var l1 = Ekle(new Level { ad = "Level 1", kat = BuiltInCategory.OST_Levels, kot = 0 });
            var l2 = Ekle(new Level { ad = "Level 2", kat = BuiltInCategory.OST_Levels, kot = Mm(3000) });
            Tip(new WallType { yapi = CompoundStructure.Tek(Mm(200), beton) }, "Generic - 200mm", BuiltInCategory.OST_Walls, "Basic Wall");
            Tip(new WallType { yapi = CompoundStructure.Tek(Mm(300), beton) }, "Generic - 300mm", BuiltInCategory.OST_Walls, "Basic Wall");
            Tip(new FloorType { yapi = CompoundStructure.Tek(Mm(150), beton) }, "Generic 150mm", BuiltInCategory.OST_Floors, "Floor");
            Tip(new CeilingType { yapi = CompoundStructure.Tek(Mm(20), -1) }, "Generic", BuiltInCategory.OST_Ceilings, "Compound Ceiling");
            Tip(new RoofType { yapi = CompoundStructure.Tek(Mm(400), beton) }, "Generic - 400mm", BuiltInCategory.OST_Roofs, "Basic Roof");
            Tip(new TextNoteType(), "2.5mm Arial", BuiltInCategory.OST_TextNotes, "Text");
            foreach (var (aile, ad) in new[] { (ViewFamily.FloorPlan, "Floor Plan"), (ViewFamily.CeilingPlan, "Ceiling Plan"), (ViewFamily.ThreeDimensional, "3D View"),
                (ViewFamily.Section, "Building Section"), (ViewFamily.Drafting, "Drafting View"), (ViewFamily.Schedule, "Schedule"), (ViewFamily.Sheet, "Sheet") })
                Tip(new ViewFamilyType { aile = aile }, ad, BuiltInCategory.INVALID, ad);
            AileEkle("Single-Flush", BuiltInCategory.OST_Doors, FamilyPlacementType.OneLevelBasedHosted, new[] { ("0915 x 2134mm", new[] { ("Width", 915.0), ("Height", 2134.0) }) });
            AileEkle("Fixed", BuiltInCategory.OST_Windows, FamilyPlacementType.OneLevelBasedHosted, new[] { ("0915 x 1220mm", new[] { ("Width", 915.0), ("Height", 1220.0), ("Default Sill Height", 915.0) }) });
            AileEkle("Rectangular Column", BuiltInCategory.OST_Columns, FamilyPlacementType.TwoLevelsBased, new[] { ("457 x 475mm", new[] { ("Width", 457.0), ("Depth", 475.0) }) });
            AileEkle("Desk", BuiltInCategory.OST_Furniture, FamilyPlacementType.OneLevelBased, new[] { ("1525 x 762mm", new[] { ("Width", 1525.0), ("Depth", 762.0), ("Height", 730.0) }) });
            AileEkle("A1 metric", BuiltInCategory.OST_TitleBlocks, FamilyPlacementType.ViewBased, new[] { ("A1", new[] { ("Width", 841.0), ("Height", 594.0) }) });
            foreach (var l in new[] { l1, l2 })
            {
                ViewPlan.Create(this, GetDefaultTip(ViewFamily.FloorPlan), l.Id);
                ViewPlan.Create(this, GetDefaultTip(ViewFamily.CeilingPlan), l.Id);
            }
            View3D.CreateIsometric(this, GetDefaultTip(ViewFamily.ThreeDimensional)).ad = "{3D}";
            t.Commit();
            geriAl.Clear();
            IsModified = false;
        }
        private ElementId GetDefaultTip(ViewFamily f) => Elemanlar.Values.OfType<ViewFamilyType>().First(v => v.aile == f).Id;

        private Family AileEkle(string ad, BuiltInCategory kat, FamilyPlacementType yerlesim, IEnumerable<(string Ad, (string, double)[] Olculer)> tipler)
        {
            var f = Ekle(new Family { ad = ad, aileKat = kat, yerlesim = yerlesim });
            foreach (var (tipAdi, olculer) in tipler)
            {
                var s = Tip(new FamilySymbol { aileId = f.id.Value, olcuAdlari = olculer.Select(o => o.Item1).ToList() }, tipAdi, kat, ad);
                foreach (var (o, mm) in olculer) s.degerler[o] = Mm(mm);
            }
            return f;
        }

        public bool LoadFamily(string filename, out Family family) => LoadFamily(filename, null, out family);
        public bool LoadFamily(string filename, IFamilyLoadOptions options, out Family family)
        {
            DegisiklikKontrol();
            family = null;
            if (!File.Exists(filename) || !filename.EndsWith(".rfa", StringComparison.OrdinalIgnoreCase)) return false;
            string ad = Path.GetFileNameWithoutExtension(filename);
            var satirlar = File.ReadAllLines(filename).Select(s => s.Trim()).Where(s => s.Length > 0 && !s.StartsWith("#"))
                .Select(s => s.Split('=', 2)).Where(p => p.Length == 2).ToList();
            string Deger(string k) => satirlar.FirstOrDefault(p => p[0].Trim() == k)?[1].Trim();
            if (!Enum.TryParse(Deger("category"), out BuiltInCategory kat) || !Category.Bilgi.ContainsKey(kat)) return false;
            Enum.TryParse(Deger("placement") ?? "OneLevelBased", out FamilyPlacementType yerlesim);
            var tipler = satirlar.Where(p => p[0].Trim() == "type").Select(p => p[1].Split(';')).Select(p => (p[0].Trim(),
                p.Skip(1).Select(x => x.Split('=')).Select(x => (x[0].Trim(), double.Parse(x[1], System.Globalization.CultureInfo.InvariantCulture))).ToArray())).ToList();
            if (tipler.Count == 0) return false;
            var mevcut = Elemanlar.Values.OfType<Family>().FirstOrDefault(f => f.ad == ad);
            if (mevcut != null)
            {
                bool ustune = false;
                if (options == null || !options.OnFamilyFound(Elemanlar.Values.OfType<FamilyInstance>().Any(i => i.Symbol?.aileId == mevcut.id.Value), out ustune))
                    return false;
                Delete(mevcut.GetFamilySymbolIds().Where(i => !Elemanlar.Values.Any(e => e.tipId == i)).ToList());
                foreach (var (tipAdi, olculer) in tipler)
                {
                    var s = Elemanlar.Values.OfType<FamilySymbol>().FirstOrDefault(x => x.aileId == mevcut.id.Value && x.ad == tipAdi)
                        ?? Tip(new FamilySymbol { aileId = mevcut.id.Value }, tipAdi, kat, ad);
                    s.olcuAdlari = olculer.Select(o => o.Item1).ToList();
                    foreach (var (o, mm) in olculer) s.degerler[o] = Mm(mm);
                }
                family = mevcut;
                return true;
            }
            family = AileEkle(ad, kat, yerlesim, tipler);
            return true;
        }

        public void Save()
        {
            if (PathName.Length == 0) throw new Autodesk.Revit.Exceptions.InvalidOperationException("The document has never been saved: use SaveAs.");
            if (islem != null) throw new Autodesk.Revit.Exceptions.InvalidOperationException("A transaction is open.");
            Kalici.Kaydet(this, PathName);
            IsModified = false;
        }
        public void SaveAs(string filepath) => SaveAs(filepath, new SaveAsOptions());
        public void SaveAs(string filepath, SaveAsOptions options)
        {
            if (islem != null) throw new Autodesk.Revit.Exceptions.InvalidOperationException("A transaction is open.");
            if (File.Exists(filepath) && !options.OverwriteExistingFile)
                throw new Autodesk.Revit.Exceptions.FileArgumentNotFoundException("The file already exists: " + filepath);
            if (!Directory.Exists(Path.GetDirectoryName(Path.GetFullPath(filepath))))
                throw new Autodesk.Revit.Exceptions.FileArgumentNotFoundException("The folder does not exist: " + filepath);
            Kalici.Kaydet(this, filepath);
            PathName = Path.GetFullPath(filepath);
            IsModified = false;
        }
        /// <summary>
        /// Revit refuses to close the active document from the API, but this stub always removes
        /// the document from Application.Belgeler and returns true.
        /// </summary>
        public bool Close(bool saveModified) { if (saveModified && PathName.Length > 0) Save(); Application.Belgeler.Remove(this); return true; }

        private IEnumerable<Element> Modeldekiler() => Elemanlar.Values.Where(e => e.Category?.CategoryType == CategoryType.Model && e is not ElementType).OrderBy(e => e.id.Value);
        private List<View> Gorunusler(IEnumerable<ElementId> ids) =>
            ids.Select(i => GetElement(i) as View ?? throw new Autodesk.Revit.Exceptions.ArgumentException("Not a view: " + i)).ToList();

        /// <summary>IFC: the model's elements as IFC entities in a plain STEP file.</summary>
        public bool Export(string folder, string name, IFCExportOptions options)
        {
            // Unlike Revit's IFC exporter, this stub ignores options, including the IFC version,
            // and always writes IFC2X3. Each model element becomes one entity line with no
            // geometry, placement or spatial structure.
            Directory.CreateDirectory(folder);
            var s = new StringBuilder("ISO-10303-21;\nHEADER;\nFILE_DESCRIPTION(('ViewDefinition [CoordinationView]'),'2;1');\n")
                .Append($"FILE_NAME('{name}','{DateTime.UtcNow:s}',(''),(''),'','Revit stand-in','');\nFILE_SCHEMA(('IFC2X3'));\nENDSEC;\nDATA;\n");
            int n = 1;
            s.Append($"#{n++}=IFCPROJECT('{Guid.NewGuid():N}',$,'{Title}',$,$,$,$,$,$);\n");
            foreach (var e in Modeldekiler())
            {
                string tur = e switch { Wall => "IFCWALLSTANDARDCASE", Floor => "IFCSLAB", RoofBase => "IFCROOF", Ceiling => "IFCCOVERING", Autodesk.Revit.DB.Architecture.Room => "IFCSPACE", _ => e.kat switch
                    { BuiltInCategory.OST_Doors => "IFCDOOR", BuiltInCategory.OST_Windows => "IFCWINDOW", BuiltInCategory.OST_Columns or BuiltInCategory.OST_StructuralColumns => "IFCCOLUMN", _ => "IFCBUILDINGELEMENTPROXY" } };
                s.Append($"#{n++}={tur}('{e.id.Value:D22}',$,'{e.Name.Replace("'", "''")}',$,$,$,$,'{e.id.Value}');\n");
            }
            File.WriteAllText(Path.Combine(folder, name), s.Append("ENDSEC;\nEND-ISO-10303-21;\n").ToString());
            return true;
        }

        /// <summary>DWG: one file per view, "{name}_{view}.dwg", listing the lines of the elements that the view shows.</summary>
        public bool Export(string folder, string name, ICollection<ElementId> views, DWGExportOptions options)
        {
            // Unlike Revit, which writes binary DWG files with the views' full graphics and
            // follows options, this stub ignores options. It writes only LINE records for elements
            // located by a curve, in millimetres, so point-placed elements such as doors or
            // furniture leave no trace in the file.
            Directory.CreateDirectory(folder);
            foreach (var v in Gorunusler(views))
            {
                var s = new StringBuilder($"0\nSECTION\n2\nENTITIES\n");
                foreach (var e in new FilteredElementCollector(this, v.Id))
                    if (e.konum is LocationCurve lc)
                    {
                        XYZ a = lc.Egri.GetEndPoint(0) * 304.8, b = lc.Egri.GetEndPoint(1) * 304.8;
                        s.Append(FormattableString.Invariant($"0\nLINE\n8\n{e.Category?.Name}\n10\n{a.X}\n20\n{a.Y}\n30\n{a.Z}\n11\n{b.X}\n21\n{b.Y}\n31\n{b.Z}\n"));
                    }
                File.WriteAllText(Path.Combine(folder, name + "_" + v.Name + ".dwg"), s.Append("0\nENDSEC\n0\nEOF\n").ToString());
            }
            return true;
        }

        /// <summary>PDF: one page per view naming it and counting what it shows; Combine puts them in one file.</summary>
        public bool Export(string folder, IList<ElementId> views, PDFExportOptions options)
        {
            // Of the options, only Combine and FileName are read. Each page holds a single line of
            // text naming the view and counting its elements, where Revit prints the view's
            // drawing.
            Directory.CreateDirectory(folder);
            var liste = Gorunusler(views);
            var sayfalar = liste.Select(v => $"{v.Title} - {new FilteredElementCollector(this, v.Id).GetElementCount()} elements").ToList();
            if (options.Combine || liste.Count == 1)
                File.WriteAllBytes(Path.Combine(folder, (options.FileName ?? Title) + ".pdf"), Pdf(sayfalar));
            else
                for (int i = 0; i < liste.Count; i++) File.WriteAllBytes(Path.Combine(folder, liste[i].Name + ".pdf"), Pdf(new List<string> { sayfalar[i] }));
            return true;
        }

        private static byte[] Pdf(List<string> sayfalar)
        {
            var nesneler = new List<string> { "<< /Type /Catalog /Pages 2 0 R >>", null, "<< /Type /Font /Subtype /Type1 /BaseFont /Helvetica >>" };
            var kids = new List<string>();
            foreach (var metin in sayfalar)
            {
                string akis = "BT /F1 14 Tf 40 800 Td (" + metin.Replace("\\", "\\\\").Replace("(", "\\(").Replace(")", "\\)") + ") Tj ET";
                nesneler.Add($"<< /Length {Encoding.ASCII.GetByteCount(akis)} >>\nstream\n{akis}\nendstream");
                nesneler.Add($"<< /Type /Page /Parent 2 0 R /MediaBox [0 0 595 842] /Resources << /Font << /F1 3 0 R >> >> /Contents {nesneler.Count} 0 R >>");
                kids.Add($"{nesneler.Count} 0 R");
            }
            nesneler[1] = $"<< /Type /Pages /Kids [{string.Join(" ", kids)}] /Count {kids.Count} >>";
            var s = new StringBuilder("%PDF-1.4\n");
            var konumlar = new List<int>();
            for (int i = 0; i < nesneler.Count; i++) { konumlar.Add(Encoding.ASCII.GetByteCount(s.ToString())); s.Append($"{i + 1} 0 obj\n{nesneler[i]}\nendobj\n"); }
            int xref = Encoding.ASCII.GetByteCount(s.ToString());
            s.Append($"xref\n0 {nesneler.Count + 1}\n0000000000 65535 f \n");
            foreach (int k in konumlar) s.Append($"{k:D10} 00000 n \n");
            s.Append($"trailer\n<< /Size {nesneler.Count + 1} /Root 1 0 R >>\nstartxref\n{xref}\n%%EOF\n");
            return Encoding.ASCII.GetBytes(s.ToString());
        }

        /// <summary>A blank white PNG per view, PixelSize wide, 3:4 high; nothing is rendered.</summary>
        public void ExportImage(ImageExportOptions o)
        {
            // Revit's other export ranges take the current view or its visible region. This stub
            // instead takes the first ViewPlan held, and it throws if there is none.
            var ids = o.ExportRange == ExportRange.SetOfViews ? o.Gorunusler : new List<ElementId> { Elemanlar.Values.OfType<ViewPlan>().First().Id };
            foreach (var v in Gorunusler(ids))
            {
                string ad = $"{o.FilePath} - {v.ViewType} - {v.Name}.png";
                foreach (char c in Path.GetInvalidFileNameChars()) ad = Path.GetDirectoryName(ad) + Path.DirectorySeparatorChar + Path.GetFileName(ad).Replace(c, '_');
                File.WriteAllBytes(ad, Png(o.PixelSize, Math.Max(1, o.PixelSize * 3 / 4)));
            }
        }

        private static byte[] Png(int g, int y)
        {
            var ham = new MemoryStream();
            using (var z = new ZLibStream(ham, CompressionLevel.Fastest, true))
            {
                var satir = new byte[1 + g * 3];
                Array.Fill(satir, (byte)255); satir[0] = 0;
                for (int i = 0; i < y; i++) z.Write(satir);
            }
            var cikti = new MemoryStream();
            cikti.Write(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 });
            void Parca(string tur, byte[] veri)
            {
                var b = new byte[4]; System.Buffers.Binary.BinaryPrimitives.WriteInt32BigEndian(b, veri.Length); cikti.Write(b);
                var govde = Encoding.ASCII.GetBytes(tur).Concat(veri).ToArray();
                cikti.Write(govde);
                uint crc = 0xFFFFFFFF;
                foreach (byte x in govde) { crc ^= x; for (int k = 0; k < 8; k++) crc = (crc & 1) != 0 ? 0xEDB88320 ^ (crc >> 1) : crc >> 1; }
                System.Buffers.Binary.BinaryPrimitives.WriteUInt32BigEndian(b, ~crc); cikti.Write(b);
            }
            var ihdr = new byte[13];
            System.Buffers.Binary.BinaryPrimitives.WriteInt32BigEndian(ihdr, g);
            System.Buffers.Binary.BinaryPrimitives.WriteInt32BigEndian(ihdr.AsSpan(4), y);
            ihdr[8] = 8; ihdr[9] = 2;
            Parca("IHDR", ihdr);
            Parca("IDAT", ham.ToArray());
            Parca("IEND", Array.Empty<byte>());
            return cikti.ToArray();
        }
    }
}

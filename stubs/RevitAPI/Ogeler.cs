// Stand-in of the Revit API (Revit, the host CAD program, is not rebuilt): model elements (walls,
// floors, ceilings, roofs, levels, grids, families and their instances, curves, text, materials),
// computing their sizes from their own geometry.
using Autodesk.Revit.DB.Structure;

namespace Autodesk.Revit.DB
{
    public enum WallKind { Unknown, Basic, Curtain, Stacked }

    public class CompoundStructureLayer
    {
        internal double Genislik;
        internal long Malzeme = -1;
        public double Width => Genislik;
        public ElementId MaterialId => new ElementId(Malzeme);
    }

    public class CompoundStructure
    {
        internal List<CompoundStructureLayer> Katmanlar = new();
        internal int tasiyiciIndeks;
        internal static CompoundStructure Tek(double genislik, long malzeme) =>
            new() { Katmanlar = { new CompoundStructureLayer { Genislik = genislik, Malzeme = malzeme } } };
        public double GetWidth() => Katmanlar.Sum(k => k.Genislik);
        public int LayerCount => Katmanlar.Count;
        public IList<CompoundStructureLayer> GetLayers() => Katmanlar.ToList();
        public double GetLayerWidth(int i) => Katmanlar[i].Genislik;
        public void SetLayerWidth(int i, double w)
        {
            if (w < 0) throw new Autodesk.Revit.Exceptions.ArgumentOutOfRangeException("width");
            Katmanlar[i].Genislik = w;
        }
        public ElementId GetMaterialId(int i) => Katmanlar[i].MaterialId;
        public void SetMaterialId(int i, ElementId id) => Katmanlar[i].Malzeme = id.Value;
        public int StructuralMaterialIndex { get => tasiyiciIndeks; set => tasiyiciIndeks = value; }
        /// <summary>
        /// This stub always returns 0, whatever the layers are, unlike Revit, which returns the
        /// index of the first layer inside the core boundary.
        /// </summary>
        public int GetFirstCoreLayerIndex() => 0;
    }

    public class HostObjAttributes : ElementType
    {
        internal CompoundStructure yapi;
        public CompoundStructure GetCompoundStructure() => yapi == null ? null : (CompoundStructure)Kalici.Klonla(yapi);
        public void SetCompoundStructure(CompoundStructure cs)
        {
            belge.DegisiklikKontrol();
            yapi = (CompoundStructure)Kalici.Klonla(cs);
        }
        internal double Kalinlik => yapi?.GetWidth() ?? 0;
        internal override IEnumerable<PTanim> Tanimlar() => base.Tanimlar().Concat(new[]
        {
            PTanim.Hesap(this is WallType ? BuiltInParameter.WALL_ATTR_WIDTH_PARAM : BuiltInParameter.FLOOR_ATTR_DEFAULT_THICKNESS_PARAM,
                this is WallType ? "Width" : "Default Thickness", SpecTypeId.Length, e => ((HostObjAttributes)e).Kalinlik),
        });
    }

    public class WallType : HostObjAttributes
    {
        public double Width => Kalinlik;
        /// <summary>
        /// This stub always reports Basic, unlike Revit, which reports Curtain or Stacked for those
        /// wall types.
        /// </summary>
        public WallKind Kind => WallKind.Basic;
    }
    /// <summary>
    /// IsFoundationSlab is always false in this stub, unlike Revit, which gives true for foundation
    /// slab types.
    /// </summary>
    public class FloorType : HostObjAttributes { public bool IsFoundationSlab => false; }
    public class CeilingType : HostObjAttributes { }
    public class RoofType : HostObjAttributes { }

    public class HostObject : Element
    {
        internal double Kalinlik => (belge?.GetElement(tipId) as HostObjAttributes)?.Kalinlik ?? 0;
        internal Level Seviye => belge?.GetElement(seviyeId) as Level;
        /// <summary>
        /// All four flags are ignored here, and every family instance hosted by this element is
        /// returned, unlike Revit, which filters openings, shadows and embedded walls by these
        /// arguments.
        /// </summary>
        public IList<ElementId> FindInserts(bool addRectOpenings, bool includeShadows, bool includeEmbeddedWalls, bool includeSharedEmbeddedInserts) =>
            belge.Elemanlar.Values.OfType<FamilyInstance>().Where(f => f.hostId == id.Value).Select(f => f.Id).ToList();
    }

    public class Wall : HostObject
    {
        public static Wall Create(Document doc, Curve curve, ElementId wallTypeId, ElementId levelId, double height, double offset, bool flip, bool structural)
        {
            if (doc.GetElement(wallTypeId) is not Autodesk.Revit.DB.WallType || doc.GetElement(levelId) is not Level)
                throw new Autodesk.Revit.Exceptions.ArgumentException("The wall type or level is not valid.");
            if (height <= 0) throw new Autodesk.Revit.Exceptions.ArgumentOutOfRangeException("height");
            var w = new Wall { kat = BuiltInCategory.OST_Walls, tipId = wallTypeId, seviyeId = levelId, konum = new LocationCurve { Egri = curve } };
            w.degerler["Unconnected Height"] = height;
            w.degerler["Base Offset"] = offset;
            w.degerler["Structural"] = structural ? 1 : 0;
            w.ters = flip;
            doc.Ekle(w);
            w.ad = doc.GetElement(wallTypeId).Name;
            return w;
        }
        public static Wall Create(Document doc, Curve curve, ElementId levelId, bool structural) =>
            Create(doc, curve, doc.GetDefaultElementTypeId(ElementTypeGroup.WallType), levelId, 10, 0, false, structural);

        internal bool ters;
        public WallType WallType => belge.GetElement(tipId) as WallType;
        public double Width => Kalinlik;
        public bool Flipped => ters;
        public void Flip() { belge.DegisiklikKontrol(); ters = !ters; }
        public bool Flip(bool _) { Flip(); return true; }
        internal Curve EgriAl() => ((LocationCurve)konum).Egri;
        public XYZ Orientation
        {
            get
            {
                XYZ d = (EgriAl().GetEndPoint(1) - EgriAl().GetEndPoint(0)).Normalize();
                XYZ n = new XYZ(d.Y, -d.X, 0);
                return ters ? -n : n;
            }
        }
        internal double Yukseklik()
        {
            var ust = Kimlik("Top Constraint");
            if (belge?.GetElement(ust) is Level u && Seviye is Level t)
                return u.Elevation + Sayi("Top Offset") - t.Elevation - Sayi("Base Offset");
            return Sayi("Unconnected Height");
        }
        internal double Alan()
        {
            // Elevation area of the wall less the openings of its doors and windows.
            double alan = EgriAl().Length * Yukseklik();
            foreach (var f in belge.Elemanlar.Values.OfType<FamilyInstance>().Where(f => f.hostId == id.Value))
                alan -= f.Symbol.Sayi("Width") * f.Symbol.Sayi("Height");
            return Math.Max(0, alan);
        }
        internal static bool Ortusur(Curve a, Curve b)
        {
            // Two straight walls overlap when they lie on one line and share more than a point.
            XYZ a0 = a.GetEndPoint(0), a1 = a.GetEndPoint(1), b0 = b.GetEndPoint(0), b1 = b.GetEndPoint(1);
            XYZ d = (a1 - a0).Normalize();
            double Uzak(XYZ p) => ((p - a0) - d * (p - a0).DotProduct(d)).GetLength();
            if (Uzak(b0) > 1e-6 || Uzak(b1) > 1e-6) return false;
            double s0 = (b0 - a0).DotProduct(d), s1 = (b1 - a0).DotProduct(d);
            return Math.Min(a.Length, Math.Max(s0, s1)) - Math.Max(0, Math.Min(s0, s1)) > 1e-6;
        }
        internal override (XYZ Min, XYZ Max)? Kutu()
        {
            double z = (Seviye?.Elevation ?? 0) + Sayi("Base Offset"), w = Width / 2;
            XYZ p0 = EgriAl().GetEndPoint(0), p1 = EgriAl().GetEndPoint(1);
            return (new XYZ(Math.Min(p0.X, p1.X) - w, Math.Min(p0.Y, p1.Y) - w, z), new XYZ(Math.Max(p0.X, p1.X) + w, Math.Max(p0.Y, p1.Y) + w, z + Yukseklik()));
        }
        internal override IEnumerable<PTanim> Tanimlar() => base.Tanimlar().Concat(new[]
        {
            new PTanim { Bip = BuiltInParameter.WALL_BASE_CONSTRAINT, Ad = "Base Constraint", Tur = StorageType.ElementId, Spec = SpecTypeId.Reference,
                Oku = e => e.seviyeId.Value, Yaz = (e, v) => e.seviyeId = new ElementId((long)v) },
            PTanim.Uzunluk(BuiltInParameter.WALL_BASE_OFFSET, "Base Offset"),
            PTanim.Kimlik(BuiltInParameter.WALL_HEIGHT_TYPE, "Top Constraint"),
            PTanim.Uzunluk(BuiltInParameter.WALL_TOP_OFFSET, "Top Offset"),
            new PTanim { Bip = BuiltInParameter.WALL_USER_HEIGHT_PARAM, Ad = "Unconnected Height", Tur = StorageType.Double, Spec = SpecTypeId.Length,
                Oku = e => ((Wall)e).Yukseklik(), Yaz = (e, v) => e.degerler["Unconnected Height"] = v },
            PTanim.Tam(BuiltInParameter.WALL_STRUCTURAL_SIGNIFICANT, "Structural", 0, SpecTypeId.Boolean),
            PTanim.Hesap(BuiltInParameter.CURVE_ELEM_LENGTH, "Length", SpecTypeId.Length, e => ((Wall)e).EgriAl().Length),
            PTanim.Hesap(BuiltInParameter.HOST_AREA_COMPUTED, "Area", SpecTypeId.Area, e => ((Wall)e).Alan()),
            PTanim.Hesap(BuiltInParameter.HOST_VOLUME_COMPUTED, "Volume", SpecTypeId.Volume, e => ((Wall)e).Alan() * ((Wall)e).Width),
        });
    }

    /// <summary>Floors, ceilings and roofs: a sketch of closed loops on a level.</summary>
    public class TabanliEleman : HostObject
    {
        internal List<List<Curve>> donguler = new();
        internal List<XYZ> Cokgen(int i) => donguler[i].Select(c => c.GetEndPoint(0)).ToList();
        internal static double IsaretliAlan(IList<XYZ> p)
        {
            double a = 0;
            for (int i = 0; i < p.Count; i++) { var q = p[(i + 1) % p.Count]; a += p[i].X * q.Y - q.X * p[i].Y; }
            return a / 2;
        }
        /// <summary>Plan area: the largest loop is the outline, the others are holes.</summary>
        internal virtual double Alan()
        {
            var alanlar = donguler.Select((_, i) => Math.Abs(IsaretliAlan(Cokgen(i)))).OrderByDescending(x => x).ToList();
            return alanlar.Count == 0 ? 0 : alanlar[0] - alanlar.Skip(1).Sum();
        }
        internal double Cevre() => donguler.Sum(d => d.Sum(c => c.Length));
        internal virtual double Ofset => 0;
        internal override (XYZ Min, XYZ Max)? Kutu()
        {
            double z = (Seviye?.Elevation ?? 0) + Ofset;
            var (min, max) = KutuNoktalar(donguler.SelectMany(d => d.Select(c => c.GetEndPoint(0))), 0);
            return (new XYZ(min.X, min.Y, z - Kalinlik), new XYZ(max.X, max.Y, z));
        }
        internal static List<List<Curve>> Donguler(IList<CurveLoop> loops)
        {
            if (loops == null || loops.Count == 0 || loops.Any(l => l.IsOpen()))
                throw new Autodesk.Revit.Exceptions.ArgumentException("The curve loops must be closed.");
            return loops.Select(l => l.ToList()).ToList();
        }
        internal IEnumerable<PTanim> OrtakTanimlar() => new[]
        {
            PTanim.Hesap(BuiltInParameter.HOST_AREA_COMPUTED, "Area", SpecTypeId.Area, e => ((TabanliEleman)e).Alan()),
            PTanim.Hesap(BuiltInParameter.HOST_VOLUME_COMPUTED, "Volume", SpecTypeId.Volume, e => ((TabanliEleman)e).Alan() * ((TabanliEleman)e).Kalinlik),
            PTanim.Hesap(BuiltInParameter.HOST_PERIMETER_COMPUTED, "Perimeter", SpecTypeId.Length, e => ((TabanliEleman)e).Cevre()),
            new PTanim { Bip = BuiltInParameter.LEVEL_PARAM, Ad = "Level", Tur = StorageType.ElementId, Spec = SpecTypeId.Reference,
                Oku = e => e.seviyeId.Value, Yaz = (e, v) => e.seviyeId = new ElementId((long)v) },
        };
        internal static T Olustur<T>(Document doc, T e, IList<CurveLoop> loops, ElementId typeId, ElementId levelId, BuiltInCategory kat) where T : TabanliEleman
        {
            if (doc.GetElement(levelId) is not Level || doc.GetElement(typeId) is not HostObjAttributes)
                throw new Autodesk.Revit.Exceptions.ArgumentException("The type or level is not valid.");
            e.donguler = Donguler(loops);
            e.kat = kat; e.tipId = typeId; e.seviyeId = levelId;
            doc.Ekle(e);
            e.ad = doc.GetElement(typeId).Name;
            return e;
        }
    }

    public class Floor : TabanliEleman
    {
        public static Floor Create(Document doc, IList<CurveLoop> profile, ElementId floorTypeId, ElementId levelId) =>
            Create(doc, profile, floorTypeId, levelId, false, null, 0);
        public static Floor Create(Document doc, IList<CurveLoop> profile, ElementId floorTypeId, ElementId levelId, bool isStructural, Line slopeArrow, double slope)
        {
            var f = Olustur(doc, new Floor(), profile, floorTypeId, levelId, BuiltInCategory.OST_Floors);
            f.degerler["Structural"] = isStructural ? 1 : 0;
            if (slopeArrow != null) f.degerler["Slope"] = slope;
            return f;
        }
        public FloorType FloorType => belge.GetElement(tipId) as FloorType;
        internal override double Ofset => Sayi("Height Offset From Level");
        internal override IEnumerable<PTanim> Tanimlar() => base.Tanimlar().Concat(OrtakTanimlar()).Concat(new[]
        {
            PTanim.Uzunluk(BuiltInParameter.FLOOR_HEIGHTABOVELEVEL_PARAM, "Height Offset From Level"),
            PTanim.Tam(BuiltInParameter.FLOOR_PARAM_IS_STRUCTURAL, "Structural", 0, SpecTypeId.Boolean),
        });
    }

    public class Ceiling : TabanliEleman
    {
        public static Ceiling Create(Document doc, IList<CurveLoop> profile, ElementId ceilingTypeId, ElementId levelId) =>
            Olustur(doc, new Ceiling(), profile, ceilingTypeId, levelId, BuiltInCategory.OST_Ceilings);
        internal override double Ofset => Sayi("Height Offset From Level");
        internal override IEnumerable<PTanim> Tanimlar() => base.Tanimlar().Concat(OrtakTanimlar()).Concat(new[]
        {
            PTanim.Uzunluk(BuiltInParameter.CEILING_HEIGHTABOVELEVEL_PARAM, "Height Offset From Level"),
        });
    }

    public class RoofBase : TabanliEleman
    {
        public RoofType RoofType => belge.GetElement(tipId) as RoofType;
    }

    public class FootPrintRoof : RoofBase
    {
        internal List<bool> egimli = new();
        internal List<double> egimler = new();
        public bool get_DefinesSlope(ModelCurve c) => egimli[c.sira];
        public void set_DefinesSlope(ModelCurve c, bool v) { belge.DegisiklikKontrol(); egimli[c.sira] = v; }
        public double get_SlopeAngle(ModelCurve c) => egimler[c.sira];
        public void set_SlopeAngle(ModelCurve c, double v) { belge.DegisiklikKontrol(); egimler[c.sira] = v; }
        internal override double Ofset => Sayi("Base Offset From Level");
        /// <summary>Sloped area: the plan area over the cosine of the steepest slope (slopes are rise over run).</summary>
        internal override double Alan()
        {
            double egim = egimler.Where((_, i) => egimli[i]).DefaultIfEmpty(0).Max();
            return base.Alan() * Math.Sqrt(1 + egim * egim);
        }
        internal override (XYZ Min, XYZ Max)? Kutu()
        {
            var (min, max) = KutuNoktalar(donguler.SelectMany(d => d.Select(c => c.GetEndPoint(0))), 0);
            double z = (Seviye?.Elevation ?? 0) + Ofset;
            double egim = egimler.Where((_, i) => egimli[i]).DefaultIfEmpty(0).Max();
            double tepe = egim * Math.Min(max.X - min.X, max.Y - min.Y) / 2;
            return (new XYZ(min.X, min.Y, z), new XYZ(max.X, max.Y, z + Kalinlik + tepe));
        }
        internal override IEnumerable<PTanim> Tanimlar() => base.Tanimlar().Concat(OrtakTanimlar()).Concat(new[]
        {
            PTanim.Uzunluk(BuiltInParameter.ROOF_LEVEL_OFFSET_PARAM, "Base Offset From Level"),
        });
    }

    public class Level : Element
    {
        internal double kot;
        public static Level Create(Document doc, double elevation)
        {
            var l = new Level { kat = BuiltInCategory.OST_Levels, kot = elevation };
            doc.Ekle(l);
            int n = 1;
            while (doc.Elemanlar.Values.OfType<Level>().Any(x => x.ad == "Level " + n)) n++;
            l.ad = "Level " + n;
            return l;
        }
        internal override bool AdBenzersiz => true;
        public double Elevation { get => kot; set { belge.DegisiklikKontrol(); kot = value; } }
        /// <summary>
        /// This stub gives the same value as Elevation, unlike Revit, where ProjectElevation is
        /// measured from the project origin and Elevation from the level type's elevation base.
        /// </summary>
        public double ProjectElevation => kot;
        public Reference GetPlaneReference() => new Reference(id);
        internal override IEnumerable<PTanim> Tanimlar() => base.Tanimlar().Concat(new[]
        {
            new PTanim { Bip = BuiltInParameter.LEVEL_ELEV, Ad = "Elevation", Tur = StorageType.Double, Spec = SpecTypeId.Length,
                Oku = e => ((Level)e).kot, Yaz = (e, v) => ((Level)e).kot = (double)v },
        });
    }

    public class Grid : Element
    {
        public static Grid Create(Document doc, Line line)
        {
            var g = new Grid { kat = BuiltInCategory.OST_Grids, konum = new LocationCurve { Egri = line } };
            doc.Ekle(g);
            int n = 1;
            while (doc.Elemanlar.Values.OfType<Grid>().Any(x => x.ad == n.ToString())) n++;
            g.ad = n.ToString();
            return g;
        }
        internal override bool AdBenzersiz => true;
        public Curve Curve => ((LocationCurve)konum).Egri;
        public override Location Location => null;
    }

    public enum FamilyPlacementType
    {
        OneLevelBased, OneLevelBasedHosted, TwoLevelsBased, ViewBased, WorkPlaneBased, CurveBased,
        CurveBasedDetail, CurveDrivenStructural, Adaptive, Invalid,
    }

    public class Family : Element
    {
        internal BuiltInCategory aileKat;
        internal FamilyPlacementType yerlesim;
        internal override bool AdBenzersiz => true;
        public Category FamilyCategory => Category.Al(aileKat);
        public FamilyPlacementType FamilyPlacementType => yerlesim;
        public bool IsEditable => true;
        /// <summary>
        /// IsEditable is always true and IsInPlace always false in this stub, unlike Revit, which
        /// reports in-place families as such and marks some families as not editable.
        /// </summary>
        public bool IsInPlace => false;
        public ISet<ElementId> GetFamilySymbolIds() =>
            new SortedSet<ElementId>(belge.Elemanlar.Values.OfType<FamilySymbol>().Where(s => s.aileId == id.Value).Select(s => s.Id));
        internal override IEnumerable<long> Bagli() => Array.Empty<long>();
    }

    public class FamilySymbol : ElementType
    {
        internal long aileId = -1;
        internal bool etkin;
        internal List<string> olcuAdlari = new();
        public Family Family => belge.GetElement(new ElementId(aileId)) as Family;
        public bool IsActive => etkin;
        public void Activate() { belge.DegisiklikKontrol(); etkin = true; }
        internal override IEnumerable<long> Bagli() => new[] { aileId };
        internal override IEnumerable<PTanim> Tanimlar()
        {
            (BuiltInParameter G, BuiltInParameter Y) bip = kat switch
            {
                BuiltInCategory.OST_Doors or BuiltInCategory.OST_Windows => (BuiltInParameter.DOOR_WIDTH, BuiltInParameter.DOOR_HEIGHT),
                BuiltInCategory.OST_Furniture => (BuiltInParameter.FURNITURE_WIDTH, BuiltInParameter.FURNITURE_HEIGHT),
                BuiltInCategory.OST_Casework => (BuiltInParameter.CASEWORK_WIDTH, BuiltInParameter.CASEWORK_HEIGHT),
                _ => (BuiltInParameter.GENERIC_WIDTH, BuiltInParameter.GENERIC_HEIGHT),
            };
            return base.Tanimlar().Concat(olcuAdlari.Select(a =>
                PTanim.Uzunluk(a == "Width" ? bip.G : a == "Height" ? bip.Y : BuiltInParameter.INVALID, a)));
        }
    }

    public class FamilyInstance : Element
    {
        internal long hostId = -1;
        internal bool elTers, yuzTers;
        public FamilySymbol Symbol => belge.GetElement(tipId) as FamilySymbol;
        public Element Host => hostId < 0 ? null : belge.GetElement(new ElementId(hostId));
        public bool HandFlipped => elTers;
        public bool FacingFlipped => yuzTers;
        /// <summary>
        /// The flips always happen and return true, and CanFlipHand and CanFlipFacing are always
        /// true, whatever the family allows, unlike Revit, where a family without the matching flip
        /// control cannot be flipped that way.
        /// </summary>
        public bool flipHand() { belge.DegisiklikKontrol(); elTers = !elTers; return true; }
        public bool flipFacing() { belge.DegisiklikKontrol(); yuzTers = !yuzTers; return true; }
        public bool CanFlipHand => true;
        public bool CanFlipFacing => true;
        public StructuralType StructuralType { get; internal set; }
        internal double Aci => (konum as LocationPoint)?.Aci ?? 0;
        public XYZ HandOrientation => new XYZ(Math.Cos(Aci), Math.Sin(Aci), 0) * (elTers ? -1 : 1);
        public XYZ FacingOrientation => new XYZ(-Math.Sin(Aci), Math.Cos(Aci), 0) * (yuzTers ? -1 : 1);
        internal override IEnumerable<long> Bagli() => base.Bagli().Append(hostId).Where(v => v > 0);
        internal bool KapiPencere => kat == BuiltInCategory.OST_Doors || kat == BuiltInCategory.OST_Windows;
        internal bool Kolon => kat == BuiltInCategory.OST_Columns || kat == BuiltInCategory.OST_StructuralColumns;
        internal double TabanZ()
        {
            double sev = (belge.GetElement(seviyeId) as Level)?.Elevation ?? 0;
            if (KapiPencere) return sev + Sayi("Sill Height");
            if (Kolon) return sev + Sayi("Base Offset");
            return (konum as LocationPoint)?.Nokta.Z ?? sev;
        }
        internal double Yukseklik()
        {
            if (Kolon && belge.GetElement(Kimlik("Top Level")) is Level ust)
                return ust.Elevation + Sayi("Top Offset") - TabanZ();
            return Symbol.Sayi("Height") > 0 ? Symbol.Sayi("Height") : 1;
        }
        internal override (XYZ Min, XYZ Max)? Kutu()
        {
            if (konum is LocationCurve lc) return KutuNoktalar(new[] { lc.Egri.GetEndPoint(0), lc.Egri.GetEndPoint(1) }, Yukseklik());
            XYZ p = ((LocationPoint)konum).Nokta;
            if (kat == BuiltInCategory.OST_TitleBlocks) return (p, p + new XYZ(Symbol.Sayi("Width"), Symbol.Sayi("Height"), 0));
            double g = Math.Max(Symbol.Sayi("Width"), 0.1) / 2, d = Math.Max(Symbol.Sayi("Depth"), 0.1) / 2;
            double z = TabanZ();
            return (new XYZ(p.X - g, p.Y - d, z), new XYZ(p.X + g, p.Y + d, z + Yukseklik()));
        }
        internal override IEnumerable<PTanim> Tanimlar()
        {
            var l = base.Tanimlar().ToList();
            PTanim Seviye(BuiltInParameter b, string ad) => new PTanim { Bip = b, Ad = ad, Tur = StorageType.ElementId, Spec = SpecTypeId.Reference,
                Oku = e => e.seviyeId.Value, Yaz = (e, v) => e.seviyeId = new ElementId((long)v) };
            if (KapiPencere)
            {
                l.Add(Seviye(BuiltInParameter.FAMILY_LEVEL_PARAM, "Level"));
                l.Add(PTanim.Uzunluk(BuiltInParameter.INSTANCE_SILL_HEIGHT_PARAM, "Sill Height"));
                l.Add(PTanim.Hesap(BuiltInParameter.INSTANCE_HEAD_HEIGHT_PARAM, "Head Height", SpecTypeId.Length, e => e.Sayi("Sill Height") + ((FamilyInstance)e).Symbol.Sayi("Height")));
            }
            else if (Kolon)
            {
                l.Add(Seviye(BuiltInParameter.FAMILY_BASE_LEVEL_PARAM, "Base Level"));
                l.Add(PTanim.Uzunluk(BuiltInParameter.FAMILY_BASE_LEVEL_OFFSET_PARAM, "Base Offset"));
                l.Add(PTanim.Kimlik(BuiltInParameter.FAMILY_TOP_LEVEL_PARAM, "Top Level"));
                l.Add(PTanim.Uzunluk(BuiltInParameter.FAMILY_TOP_LEVEL_OFFSET_PARAM, "Top Offset"));
            }
            else if (konum is LocationCurve)
            {
                l.Add(Seviye(BuiltInParameter.INSTANCE_REFERENCE_LEVEL_PARAM, "Reference Level"));
                l.Add(PTanim.Hesap(BuiltInParameter.CURVE_ELEM_LENGTH, "Length", SpecTypeId.Length, e => ((LocationCurve)e.konum).Egri.Length));
            }
            else if (hostId > 0 || seviyeId == ElementId.InvalidElementId)
                l.Add(new PTanim { Bip = BuiltInParameter.INSTANCE_FREE_HOST_OFFSET_PARAM, Ad = "Offset from Host", Tur = StorageType.Double, Spec = SpecTypeId.Length,
                    Oku = e => ((LocationPoint)e.konum).Nokta.Z - ((e as FamilyInstance).Host?.Kutu()?.Max.Z ?? 0),
                    Yaz = (e, v) => { var lp = (LocationPoint)e.konum; lp.Nokta = new XYZ(lp.Nokta.X, lp.Nokta.Y, ((e as FamilyInstance).Host?.Kutu()?.Max.Z ?? 0) + (double)v); } });
            else
            {
                l.Add(Seviye(BuiltInParameter.FAMILY_LEVEL_PARAM, "Level"));
                l.Add(new PTanim { Bip = BuiltInParameter.INSTANCE_ELEVATION_PARAM, Ad = "Elevation from Level", Tur = StorageType.Double, Spec = SpecTypeId.Length,
                    Oku = e => ((LocationPoint)e.konum).Nokta.Z - ((e.Document.GetElement(e.seviyeId) as Level)?.Elevation ?? 0),
                    Yaz = (e, v) => { var lp = (LocationPoint)e.konum; lp.Nokta = new XYZ(lp.Nokta.X, lp.Nokta.Y, ((e.Document.GetElement(e.seviyeId) as Level)?.Elevation ?? 0) + (double)v); } });
            }
            return l;
        }
    }

    public class CurveElement : Element
    {
        internal long taslakId = -1;
        internal int sira;
        public Curve GeometryCurve { get => ((LocationCurve)konum).Egri; set { belge.DegisiklikKontrol(); ((LocationCurve)konum).Egri = value; } }
        public SketchPlane SketchPlane => belge?.GetElement(new ElementId(taslakId)) as SketchPlane;
        internal override IEnumerable<PTanim> Tanimlar() => base.Tanimlar().Append(
            PTanim.Hesap(BuiltInParameter.CURVE_ELEM_LENGTH, "Length", SpecTypeId.Length, e => ((LocationCurve)e.konum).Egri.Length));
    }
    public class ModelCurve : CurveElement { }
    public class DetailCurve : CurveElement { }

    public class ModelCurveArray : IEnumerable<ModelCurve>
    {
        internal readonly List<ModelCurve> Liste = new();
        public int Size => Liste.Count;
        public IEnumerator<ModelCurve> GetEnumerator() => Liste.GetEnumerator();
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class SketchPlane : Element
    {
        internal Plane duzlem;
        public static SketchPlane Create(Document doc, Plane plane) => doc.Ekle(new SketchPlane { duzlem = plane, ad = "<not associated>" });
        public Plane GetPlane() => duzlem;
    }

    public class TextNoteType : ElementType { }

    public class TextNote : Element
    {
        internal string metin;
        internal XYZ nokta;
        public static TextNote Create(Document doc, ElementId viewId, XYZ position, string text, ElementId typeId)
        {
            if (doc.GetElement(viewId) is not View v || v is View3D || v is ViewSchedule)
                throw new Autodesk.Revit.Exceptions.ArgumentException("Text notes cannot be placed in this view.");
            if (doc.GetElement(typeId) is not TextNoteType) throw new Autodesk.Revit.Exceptions.ArgumentException("typeId is not a text note type.");
            if (string.IsNullOrEmpty(text)) throw new Autodesk.Revit.Exceptions.ArgumentException("The text is empty.");
            var t = doc.Ekle(new TextNote { kat = BuiltInCategory.OST_TextNotes, gorunusId = viewId, tipId = typeId, metin = text, nokta = position });
            t.ad = doc.GetElement(typeId).Name;
            return t;
        }
        public string Text { get => metin; set { belge.DegisiklikKontrol(); metin = value; } }
        public XYZ Coord => nokta;
        internal override (XYZ Min, XYZ Max)? Kutu() => (nokta, nokta + new XYZ(metin.Length * 0.02, 0.03, 0));
    }

    public class Color
    {
        private readonly byte r, g, b;
        private readonly bool gecerli;
        public Color(byte red, byte green, byte blue) { r = red; g = green; b = blue; gecerli = true; }
        private Color() { }
        public static Color InvalidColorValue => new Color();
        public byte Red => r;
        public byte Green => g;
        public byte Blue => b;
        public bool IsValid => gecerli;
    }

    public class Material : Element
    {
        internal Color renk = new Color(127, 127, 127);
        internal Color desenRengi = new Color(0, 0, 0);
        internal long desenId = -1;
        internal int saydamlik;
        internal string sinif = "Generic";
        public static ElementId Create(Document doc, string name)
        {
            var m = new Material { kat = BuiltInCategory.OST_Materials };
            if (doc.Elemanlar.Values.OfType<Material>().Any(x => x.ad == name))
                throw new Autodesk.Revit.Exceptions.ArgumentException("The name is already in use.");
            doc.Ekle(m).Name = name;
            return m.Id;
        }
        internal override bool AdBenzersiz => true;
        public Color Color { get => renk; set { belge.DegisiklikKontrol(); renk = value; } }
        public Color SurfaceForegroundPatternColor { get => desenRengi; set { belge.DegisiklikKontrol(); desenRengi = value; } }
        public ElementId SurfaceForegroundPatternId { get => new ElementId(desenId); set { belge.DegisiklikKontrol(); desenId = value.Value; } }
        public int Transparency
        {
            get => saydamlik;
            set { if (value < 0 || value > 100) throw new Autodesk.Revit.Exceptions.ArgumentOutOfRangeException("Transparency"); belge.DegisiklikKontrol(); saydamlik = value; }
        }
        public string MaterialClass { get => sinif; set { belge.DegisiklikKontrol(); sinif = value; } }
        /// <summary>
        /// In this stub MaterialCategory reads and writes the same value as MaterialClass, unlike
        /// Revit, where they are two separate properties.
        /// </summary>
        public string MaterialCategory { get => sinif; set => MaterialClass = value; }
    }

    public class FillPattern
    {
        internal bool dolu;
        internal string ad;
        public bool IsSolidFill => dolu;
        public string Name => ad;
    }

    public class FillPatternElement : Element
    {
        internal FillPattern desen = new();
        public FillPattern GetFillPattern() => desen;
    }

    public class Phase : Element { }

    public class ProjectInfo : Element
    {
        private string Oku(string ad) => degerler.TryGetValue(ad, out var v) ? v as string : "";
        private void Koy(string ad, string v) { belge.DegisiklikKontrol(); degerler[ad] = v; }
        public new string Name { get => Oku("Project Name"); set => Koy("Project Name", value); }
        public string Number { get => Oku("Project Number"); set => Koy("Project Number", value); }
        public string ClientName { get => Oku("Client Name"); set => Koy("Client Name", value); }
        public string Address { get => Oku("Project Address"); set => Koy("Project Address", value); }
        public string Status { get => Oku("Project Status"); set => Koy("Project Status", value); }
        public string BuildingName { get => Oku("Building Name"); set => Koy("Building Name", value); }
        public string Author { get => Oku("Author"); set => Koy("Author", value); }
        public string IssueDate { get => Oku("Project Issue Date"); set => Koy("Project Issue Date", value); }
        internal override IEnumerable<PTanim> Tanimlar() => new[]
        {
            PTanim.Metin(BuiltInParameter.PROJECT_NAME, "Project Name"), PTanim.Metin(BuiltInParameter.PROJECT_NUMBER, "Project Number"),
            PTanim.Metin(BuiltInParameter.CLIENT_NAME, "Client Name"), PTanim.Metin(BuiltInParameter.PROJECT_ADDRESS, "Project Address"),
            PTanim.Metin(BuiltInParameter.PROJECT_STATUS, "Project Status"), PTanim.Metin(BuiltInParameter.PROJECT_BUILDING_NAME, "Building Name"),
            PTanim.Metin(BuiltInParameter.PROJECT_AUTHOR, "Author"), PTanim.Metin(BuiltInParameter.PROJECT_ISSUE_DATE, "Project Issue Date"),
        };
    }
}

namespace Autodesk.Revit.DB.Structure
{
    public enum StructuralType { NonStructural, Beam, Brace, Column, Footing, UnknownFraming }
}

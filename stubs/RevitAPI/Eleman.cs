// Stand-in of the Revit API (Revit, the host CAD program, is not rebuilt): element ids, categories,
// elements and their parameters, kept in the in-memory Document.
namespace Autodesk.Revit.DB
{
    public class ElementId : IEquatable<ElementId>, IComparable<ElementId>
    {
        public long Value { get; }
        public ElementId(long value) { Value = value; }
        public ElementId(BuiltInCategory c) { Value = (long)c; }
        public ElementId(BuiltInParameter p) { Value = (long)p; }
        public static ElementId InvalidElementId => new ElementId(-1);
        public bool Equals(ElementId o) => o is not null && o.Value == Value;
        public override bool Equals(object o) => Equals(o as ElementId);
        public override int GetHashCode() => Value.GetHashCode();
        public int CompareTo(ElementId o) => Value.CompareTo(o?.Value ?? long.MinValue);
        public static bool operator ==(ElementId a, ElementId b) => a is null ? b is null : a.Equals(b);
        public static bool operator !=(ElementId a, ElementId b) => !(a == b);
        public override string ToString() => Value.ToString();
    }

    public enum BuiltInCategory : long
    {
        INVALID = -1,
        OST_Walls = -2000011, OST_Floors = -2000032, OST_Ceilings = -2000038, OST_Roofs = -2000035,
        OST_Doors = -2000023, OST_Windows = -2000014, OST_Columns = -2000100, OST_StructuralColumns = -2001330,
        OST_StructuralFraming = -2001320, OST_StructuralFoundation = -2001300, OST_Furniture = -2000080,
        OST_Casework = -2001000, OST_GenericModel = -2000151, OST_Stairs = -2000120, OST_StairsRailing = -2000126,
        OST_Rooms = -2000160, OST_Levels = -2000240, OST_Grids = -2000220, OST_TitleBlocks = -2000280,
        OST_TextNotes = -2000300, OST_LightingFixtures = -2001120, OST_PlumbingFixtures = -2001160,
        OST_SpecialityEquipment = -2001350, OST_Planting = -2001360, OST_Parking = -2001180,
        OST_CurtainWallPanels = -2000170, OST_Views = -2000279, OST_Sheets = -2003100, OST_Materials = -2000700,
        OST_Lines = -2000051, OST_RoomTags = -2000480, OST_Viewports = -2000510, OST_Schedules = -2000573,
        OST_ProjectInformation = -2003101, OST_ScheduleGraphics = -2000570,
    }

    public enum CategoryType { Invalid, Model, Annotation, Internal, AnalyticalModel }

    public class Category
    {
        internal static readonly Dictionary<BuiltInCategory, (string Ad, CategoryType Tur)> Bilgi = new()
        {
            [BuiltInCategory.OST_Walls] = ("Walls", CategoryType.Model), [BuiltInCategory.OST_Floors] = ("Floors", CategoryType.Model),
            [BuiltInCategory.OST_Ceilings] = ("Ceilings", CategoryType.Model), [BuiltInCategory.OST_Roofs] = ("Roofs", CategoryType.Model),
            [BuiltInCategory.OST_Doors] = ("Doors", CategoryType.Model), [BuiltInCategory.OST_Windows] = ("Windows", CategoryType.Model),
            [BuiltInCategory.OST_Columns] = ("Columns", CategoryType.Model),
            [BuiltInCategory.OST_StructuralColumns] = ("Structural Columns", CategoryType.Model),
            [BuiltInCategory.OST_StructuralFraming] = ("Structural Framing", CategoryType.Model),
            [BuiltInCategory.OST_StructuralFoundation] = ("Structural Foundations", CategoryType.Model),
            [BuiltInCategory.OST_Furniture] = ("Furniture", CategoryType.Model), [BuiltInCategory.OST_Casework] = ("Casework", CategoryType.Model),
            [BuiltInCategory.OST_GenericModel] = ("Generic Models", CategoryType.Model), [BuiltInCategory.OST_Stairs] = ("Stairs", CategoryType.Model),
            [BuiltInCategory.OST_StairsRailing] = ("Railings", CategoryType.Model), [BuiltInCategory.OST_Rooms] = ("Rooms", CategoryType.Model),
            [BuiltInCategory.OST_Levels] = ("Levels", CategoryType.Annotation), [BuiltInCategory.OST_Grids] = ("Grids", CategoryType.Annotation),
            [BuiltInCategory.OST_TitleBlocks] = ("Title Blocks", CategoryType.Annotation),
            [BuiltInCategory.OST_TextNotes] = ("Text Notes", CategoryType.Annotation),
            [BuiltInCategory.OST_LightingFixtures] = ("Lighting Fixtures", CategoryType.Model),
            [BuiltInCategory.OST_PlumbingFixtures] = ("Plumbing Fixtures", CategoryType.Model),
            [BuiltInCategory.OST_SpecialityEquipment] = ("Specialty Equipment", CategoryType.Model),
            [BuiltInCategory.OST_Planting] = ("Planting", CategoryType.Model), [BuiltInCategory.OST_Parking] = ("Parking", CategoryType.Model),
            [BuiltInCategory.OST_CurtainWallPanels] = ("Curtain Panels", CategoryType.Model),
            [BuiltInCategory.OST_Views] = ("Views", CategoryType.Internal), [BuiltInCategory.OST_Sheets] = ("Sheets", CategoryType.Internal),
            [BuiltInCategory.OST_Materials] = ("Materials", CategoryType.Internal), [BuiltInCategory.OST_Lines] = ("Lines", CategoryType.Model),
            [BuiltInCategory.OST_RoomTags] = ("Room Tags", CategoryType.Annotation),
            [BuiltInCategory.OST_Viewports] = ("Viewports", CategoryType.Annotation),
            [BuiltInCategory.OST_Schedules] = ("Schedules", CategoryType.Internal),
            [BuiltInCategory.OST_ScheduleGraphics] = ("Schedule Graphics", CategoryType.Annotation),
            [BuiltInCategory.OST_ProjectInformation] = ("Project Information", CategoryType.Internal),
        };
        private Category(BuiltInCategory c) { BuiltInCategory = c; }
        internal static Category Al(BuiltInCategory c) => Bilgi.ContainsKey(c) ? new Category(c) : null;
        public BuiltInCategory BuiltInCategory { get; }
        public ElementId Id => new ElementId(BuiltInCategory);
        public string Name => Bilgi[BuiltInCategory].Ad;
        public CategoryType CategoryType => Bilgi[BuiltInCategory].Tur;
        public bool AllowsBoundParameters => CategoryType == CategoryType.Model;
        /// <summary>
        /// The document is ignored here. A category outside the Bilgi table gives null, although
        /// Revit knows every built-in category and its subcategories.
        /// </summary>
        public static Category GetCategory(Document doc, BuiltInCategory c) => Al(c);
        public static Category GetCategory(Document doc, ElementId id) => Al((BuiltInCategory)id.Value);
        public override bool Equals(object o) => o is Category c && c.BuiltInCategory == BuiltInCategory;
        public override int GetHashCode() => BuiltInCategory.GetHashCode();
    }

    public class Categories : IEnumerable<Category>
    {
        /// <summary>
        /// Size and enumeration cover only the categories in the Bilgi table, far fewer than Revit
        /// has.
        /// </summary>
        public int Size => Category.Bilgi.Count;
        public Category get_Item(BuiltInCategory c) => Category.Al(c);
        public Category get_Item(string name) => this.FirstOrDefault(c => c.Name == name);
        public IEnumerator<Category> GetEnumerator() => Category.Bilgi.Keys.Select(Category.Al).GetEnumerator();
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class Settings
    {
        public Categories Categories { get; } = new Categories();
    }

    public abstract class Location { }

    public class LocationPoint : Location
    {
        internal XYZ Nokta;
        internal double Aci;
        public XYZ Point { get => Nokta; set { Nokta = value; } }
        public double Rotation => Aci;
    }

    public class LocationCurve : Location
    {
        internal Curve Egri;
        public Curve Curve { get => Egri; set { Egri = value; } }
    }

    /// <summary>Base of every element held by the in-memory document.</summary>
    public class Element
    {
        // Fields are what the document clones on Transaction.Start and writes in Save (see Kalici).
        internal ElementId id;
        internal string ad = "";
        internal BuiltInCategory kat = BuiltInCategory.INVALID;
        internal ElementId tipId = ElementId.InvalidElementId;
        internal ElementId seviyeId = ElementId.InvalidElementId;
        internal ElementId gorunusId = ElementId.InvalidElementId;
        internal Location konum;
        internal Dictionary<string, object> degerler = new();
        internal Dictionary<int, long> boyalar = new();
        [NonSerialized] internal Document belge;

        public ElementId Id => id;
        public Document Document => belge;
        public bool IsValidObject => belge != null && belge.GetElement(id) == this;
        public virtual string Name
        {
            get => ad;
            set
            {
                belge?.DegisiklikKontrol();
                if (string.IsNullOrWhiteSpace(value) || value.IndexOfAny("{}[]:;<>?`~|\\".ToCharArray()) >= 0)
                    throw new Autodesk.Revit.Exceptions.ArgumentException("Name contains prohibited characters or is empty.");
                if (belge != null && AdBenzersiz && belge.Elemanlar.Values.Any(e => e != this && e.AdGrubu() == AdGrubu() && e.ad == value))
                    throw new Autodesk.Revit.Exceptions.ArgumentException("The name \"" + value + "\" is already in use.");
                ad = value;
            }
        }
        internal virtual bool AdBenzersiz => false;
        /// <summary>Ids that this element hangs on: deleting one of them deletes it too.</summary>
        internal virtual IEnumerable<long> Bagli() => new[] { tipId.Value, gorunusId.Value, seviyeId.Value }.Where(v => v > 0);
        internal virtual string AdGrubu() => GetType().Name;
        public Category Category => Category.Al(kat);
        public ElementId LevelId => seviyeId;
        public ElementId OwnerViewId => gorunusId;
        public bool ViewSpecific => gorunusId != ElementId.InvalidElementId;
        public virtual Location Location => konum;
        /// <summary>
        /// Pinned is a plain property in this stub: setting it needs no open transaction, unlike
        /// Revit, and no change check runs.
        /// </summary>
        public bool Pinned { get; set; }
        public ElementId GetTypeId() => tipId;
        public virtual void ChangeTypeId(ElementId typeId)
        {
            belge.DegisiklikKontrol();
            var tip = belge.GetElement(typeId) as ElementType;
            var eski = belge.GetElement(tipId) as ElementType;
            if (tip == null || eski == null || tip.GetType() != eski.GetType() || tip.kat != eski.kat)
                throw new Autodesk.Revit.Exceptions.ArgumentException("The type is not valid for this element.");
            tipId = typeId;
        }
        public bool IsValidType(ElementId typeId) => belge.GetElement(typeId) is ElementType t && belge.GetElement(tipId) is ElementType e && t.GetType() == e.GetType() && t.kat == e.kat;

        // ---- parameters ----
        internal virtual IEnumerable<PTanim> Tanimlar() => this is ElementType
            ? new[] { PTanim.Metin(BuiltInParameter.ALL_MODEL_TYPE_COMMENTS, "Type Comments"), PTanim.Metin(BuiltInParameter.ALL_MODEL_TYPE_MARK, "Type Mark") }
            : new[] { PTanim.Metin(BuiltInParameter.ALL_MODEL_INSTANCE_COMMENTS, "Comments"), PTanim.Metin(BuiltInParameter.ALL_MODEL_MARK, "Mark") };
        public ParameterSet Parameters
        {
            get
            {
                var s = new ParameterSet();
                foreach (var t in Tanimlar()) s.Insert(new Parameter(this, t));
                return s;
            }
        }
        public IList<Parameter> GetOrderedParameters() => Parameters.Cast<Parameter>().ToList();
        public Parameter LookupParameter(string name)
        {
            var t = Tanimlar().FirstOrDefault(x => x.Ad == name);
            return t == null ? null : new Parameter(this, t);
        }
        public Parameter get_Parameter(BuiltInParameter p)
        {
            var t = Tanimlar().FirstOrDefault(x => x.Bip == p);
            return t == null ? null : new Parameter(this, t);
        }
        internal double Sayi(string ad) => degerler.TryGetValue(ad, out var v) && v is double d ? d : 0;
        internal ElementId Kimlik(string ad) => degerler.TryGetValue(ad, out var v) && v is long l ? new ElementId(l) : ElementId.InvalidElementId;

        // ---- geometry ----
        public virtual BoundingBoxXYZ get_BoundingBox(View view)
        {
            var k = Kutu();
            return k == null ? null : new BoundingBoxXYZ { Min = k.Value.Min, Max = k.Value.Max };
        }
        /// <summary>Axis-aligned box of the element's body, computed from its location and sizes.</summary>
        internal virtual (XYZ Min, XYZ Max)? Kutu()
        {
            // A point-located element always gets a fixed box one foot square in plan and one foot
            // high above its point, whatever its family sizes are. Revit derives the box from the
            // element's actual geometry.
            if (konum is LocationPoint lp) return (lp.Nokta - new XYZ(0.5, 0.5, 0), lp.Nokta + new XYZ(0.5, 0.5, 1));
            if (konum is LocationCurve lc) return KutuNoktalar(new[] { lc.Egri.GetEndPoint(0), lc.Egri.GetEndPoint(1) }, 0);
            return null;
        }
        internal static (XYZ, XYZ) KutuNoktalar(IEnumerable<XYZ> noktalar, double yukseklik)
        {
            var l = noktalar.ToList();
            return (new XYZ(l.Min(p => p.X), l.Min(p => p.Y), l.Min(p => p.Z)), new XYZ(l.Max(p => p.X), l.Max(p => p.Y), l.Max(p => p.Z) + yukseklik));
        }
        /// <summary>
        /// Options are ignored. Where Revit returns the element's real geometry, curves and
        /// instances, this stub returns at most one box-shaped solid.
        /// </summary>
        public GeometryElement get_Geometry(Options options)
        {
            // Model elements with a body answer a box solid of six planar faces.
            if (this is ElementType || Category?.CategoryType != CategoryType.Model || Kutu() is not { } k) return null;
            var ge = new GeometryElement();
            var s = new Solid();
            XYZ d = k.Max - k.Min;
            s.Volume = d.X * d.Y * d.Z;
            XYZ[] normaller = { -XYZ.BasisX, XYZ.BasisX, -XYZ.BasisY, XYZ.BasisY, -XYZ.BasisZ, XYZ.BasisZ };
            double[] alanlar = { d.Y * d.Z, d.Y * d.Z, d.X * d.Z, d.X * d.Z, d.X * d.Y, d.X * d.Y };
            for (int i = 0; i < 6; i++)
            {
                var f = new PlanarFace { FaceNormal = normaller[i], Area = alanlar[i], Sira = i, Origin = i % 2 == 0 ? k.Min : k.Max };
                f.Reference = new Reference(id, f);
                f.MaterialElementId = boyalar.TryGetValue(i, out long m) ? new ElementId(m) : ElementId.InvalidElementId;
                if (f.Area > 1e-9) s.Faces.Liste.Add(f);
            }
            ge.Nesneler.Add(s);
            return ge;
        }
        public bool IsHidden(View view) => view != null && view.gizli.Contains(id.Value);
        public bool CanBeHidden(View view) => !(this is ElementType) && !(this is View);
        public virtual ICollection<ElementId> GetMaterialIds(bool returnPaintMaterials) =>
            returnPaintMaterials ? boyalar.Values.Distinct().Select(v => new ElementId(v)).ToList()
            : Parameters.Cast<Parameter>().Where(p => p.StorageType == StorageType.ElementId && p.Definition.Name.Contains("Material"))
                .Select(p => p.AsElementId()).Where(i => i != ElementId.InvalidElementId).ToList();

        /// <summary>Copy for the transaction snapshot: collections are copied so that later edits do not reach it.</summary>
        internal virtual Element Kopya()
        {
            var k = (Element)MemberwiseClone();
            for (Type t = GetType(); t != typeof(object); t = t.BaseType)
                foreach (var f in t.GetFields(System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.DeclaredOnly))
                {
                    object v = f.GetValue(k);
                    if (v is Autodesk.Revit.DB.Location or OverrideGraphicSettings or CompoundStructure or ScheduleDefinition)
                        f.SetValue(k, Kalici.Klonla(v));
                    else if (v is System.Collections.ICollection && v.GetType().IsGenericType)
                        f.SetValue(k, Activator.CreateInstance(v.GetType(), v));
                }
            return k;
        }
    }

    public class ElementType : Element
    {
        internal string aileAdi = "";
        public string FamilyName => aileAdi;
        internal override bool AdBenzersiz => true;
        internal override string AdGrubu() => GetType().Name + "|" + kat + "|" + aileAdi;
        public virtual ElementType Duplicate(string name)
        {
            belge.DegisiklikKontrol();
            var k = (ElementType)Kopya();
            k.ad = "";
            belge.Ekle(k);
            k.Name = name;
            return k;
        }
        public bool CanBeRenamed => true;
    }

    public enum StorageType { None, Integer, Double, String, ElementId }

    /// <summary>Definition of one parameter: its name, storage and spec; computed ones read or write through the element.</summary>
    internal sealed class PTanim
    {
        public BuiltInParameter Bip = BuiltInParameter.INVALID;
        public string Ad;
        public StorageType Tur;
        public ForgeTypeId Spec;
        public bool SaltOkunur;
        public object Varsayilan;
        public Func<Element, object> Oku;
        public Action<Element, object> Yaz;
        public static PTanim Metin(BuiltInParameter b, string ad) => new() { Bip = b, Ad = ad, Tur = StorageType.String, Spec = SpecTypeId.String };
        public static PTanim Uzunluk(BuiltInParameter b, string ad, double varsayilan = 0) => new() { Bip = b, Ad = ad, Tur = StorageType.Double, Spec = SpecTypeId.Length, Varsayilan = varsayilan };
        public static PTanim Hesap(BuiltInParameter b, string ad, ForgeTypeId spec, Func<Element, object> oku) => new() { Bip = b, Ad = ad, Tur = StorageType.Double, Spec = spec, SaltOkunur = true, Oku = oku };
        public static PTanim Kimlik(BuiltInParameter b, string ad) => new() { Bip = b, Ad = ad, Tur = StorageType.ElementId, Spec = SpecTypeId.Reference, Varsayilan = -1L };
        public static PTanim Tam(BuiltInParameter b, string ad, int varsayilan = 0, ForgeTypeId spec = null) => new() { Bip = b, Ad = ad, Tur = StorageType.Integer, Spec = spec ?? SpecTypeId.Int, Varsayilan = varsayilan };
    }

    public class Definition
    {
        private readonly PTanim t;
        internal Definition(PTanim t) { this.t = t; }
        public string Name => t.Ad;
        public ForgeTypeId GetDataType() => t.Spec;
    }

    public class InternalDefinition : Definition
    {
        internal InternalDefinition(PTanim t) : base(t) { }
    }

    public class Parameter
    {
        private readonly Element e;
        private readonly PTanim t;
        internal Parameter(Element e, PTanim t) { this.e = e; this.t = t; }
        public Definition Definition => new InternalDefinition(t);
        public StorageType StorageType => t.Tur;
        public bool IsReadOnly => t.SaltOkunur;
        public bool IsShared => false;
        public ElementId Id => new ElementId(t.Bip);
        public Element Element => e;
        private object Ham => t.Oku != null ? t.Oku(e) : e.degerler.TryGetValue(t.Ad, out var v) ? v : t.Varsayilan;
        public bool HasValue => Ham != null;
        public string AsString() => t.Tur == StorageType.String ? Ham as string : null;
        public double AsDouble() => t.Tur == StorageType.Double && Ham is double d ? d : 0;
        public int AsInteger() => t.Tur == StorageType.Integer && Ham is int i ? i : 0;
        public ElementId AsElementId() => t.Tur == StorageType.ElementId ? new ElementId(Ham is long l ? l : -1) : ElementId.InvalidElementId;
        public string AsValueString()
        {
            object v = Ham;
            switch (t.Tur)
            {
                case StorageType.Double:
                    double d = v is double x ? x : 0;
                    if (!UnitUtils.IsMeasurableSpec(t.Spec) || e.belge == null) return d.ToString("0.##", System.Globalization.CultureInfo.InvariantCulture);
                    var birim = e.belge.GetUnits().GetFormatOptions(t.Spec).GetUnitTypeId();
                    string s = UnitUtils.ConvertFromInternalUnits(d, birim).ToString(t.Spec == SpecTypeId.Length ? "0" : "0.00", System.Globalization.CultureInfo.InvariantCulture);
                    return t.Spec == SpecTypeId.Area ? s + " m²" : t.Spec == SpecTypeId.Volume ? s + " m³" : t.Spec == SpecTypeId.Angle ? s + "°" : s;
                case StorageType.Integer:
                    int i = v is int n ? n : 0;
                    return t.Spec == SpecTypeId.Boolean ? (i != 0 ? "Yes" : "No") : i.ToString();
                case StorageType.ElementId:
                    return e.belge?.GetElement(AsElementId())?.Name ?? (AsElementId().Value == -1 ? "<None>" : null);
                default:
                    return v as string;
            }
        }
        private bool Koy(object deger)
        {
            if (t.SaltOkunur) throw new Autodesk.Revit.Exceptions.InvalidOperationException("The parameter is read-only.");
            e.belge?.DegisiklikKontrol();
            if (t.Yaz != null) t.Yaz(e, deger);
            else e.degerler[t.Ad] = deger;
            return true;
        }
        public bool Set(string value) => t.Tur == StorageType.String && Koy(value);
        public bool Set(int value) => t.Tur == StorageType.Integer && Koy(value);
        public bool Set(double value) => t.Tur == StorageType.Double && Koy(value);
        public bool Set(ElementId value) => t.Tur == StorageType.ElementId && Koy(value.Value);
        public bool SetValueString(string text)
        {
            if (text == null) return false;
            var kultur = System.Globalization.CultureInfo.InvariantCulture;
            switch (t.Tur)
            {
                case StorageType.Integer:
                    string m = text.Trim().ToLowerInvariant();
                    if (t.Spec == SpecTypeId.Boolean && (m == "yes" || m == "no")) return Koy(m == "yes" ? 1 : 0);
                    return int.TryParse(m, System.Globalization.NumberStyles.Integer, kultur, out int n) && Koy(n);
                case StorageType.Double:
                    var eslesme = System.Text.RegularExpressions.Regex.Match(text.Trim().Replace(',', '.'), @"^(-?[0-9]*\.?[0-9]+)\s*([a-zA-Z²³°]*)$");
                    if (!eslesme.Success) return false;
                    double d = double.Parse(eslesme.Groups[1].Value, kultur);
                    ForgeTypeId birim = eslesme.Groups[2].Value switch
                    {
                        "mm" => UnitTypeId.Millimeters, "cm" => UnitTypeId.Centimeters, "m" => UnitTypeId.Meters, "ft" => UnitTypeId.Feet,
                        "m²" or "m2" => UnitTypeId.SquareMeters, "m³" or "m3" => UnitTypeId.CubicMeters, "°" => UnitTypeId.Degrees,
                        "" => UnitUtils.IsMeasurableSpec(t.Spec) && e.belge != null ? e.belge.GetUnits().GetFormatOptions(t.Spec).GetUnitTypeId() : UnitTypeId.General,
                        _ => null,
                    };
                    return birim != null && Koy(UnitUtils.ConvertToInternalUnits(d, birim));
                case StorageType.String:
                    return Koy(text);
                default:
                    var hedef = e.belge?.Elemanlar.Values.FirstOrDefault(x => x.ad == text);
                    return hedef != null && Koy(hedef.id.Value);
            }
        }
    }

    public class ParameterSet : IEnumerable<Parameter>
    {
        private readonly List<Parameter> liste = new();
        public bool Insert(Parameter p) { liste.Add(p); return true; }
        public int Size => liste.Count;
        public bool IsEmpty => liste.Count == 0;
        public IEnumerator<Parameter> GetEnumerator() => liste.GetEnumerator();
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();
    }
}

// Stand-in of the Revit API (Revit, the host CAD program, is not rebuilt): views, sheets, viewports,
// schedules and graphic overrides. Nothing is drawn: a view holds its settings, hidden elements
// and overrides.
namespace Autodesk.Revit.DB
{
    public enum ViewType
    {
        Undefined, FloorPlan, EngineeringPlan, AreaPlan, CeilingPlan, Elevation, Section, Detail, ThreeD,
        Schedule, DraftingView, DrawingSheet, Legend, Report, ProjectBrowser, SystemBrowser, CostReport,
        LoadsReport, PresureLossReport, ColumnSchedule, PanelSchedule, Walkthrough, Rendering, Internal,
    }

    public enum ViewFamily
    {
        Invalid, ThreeDimensional, Walkthrough, ImageView, Schedule, CostReport, LoadsReport, PressureLossReport,
        PanelSchedule, GraphicalColumnSchedule, StructuralPlan, Elevation, Section, Detail, FloorPlan,
        CeilingPlan, AreaPlan, Legend, Drafting, Sheet,
    }

    public enum TemporaryViewMode { RevealHiddenElements, TemporaryHideIsolate, WorksharingDisplay, RevealConstraints }

    public class ViewFamilyType : ElementType
    {
        internal ViewFamily aile;
        public ViewFamily ViewFamily => aile;
    }

    public class OverrideGraphicSettings
    {
        internal Color cizgiRengi, yuzeyRengi, kesitRengi;
        internal long yuzeyDesen = -1, kesitDesen = -1;
        internal int saydamlik;
        internal bool yarimTon;
        public OverrideGraphicSettings() { }
        public OverrideGraphicSettings(OverrideGraphicSettings o) { if (o == null) return;
            cizgiRengi = o.cizgiRengi; yuzeyRengi = o.yuzeyRengi; kesitRengi = o.kesitRengi;
            yuzeyDesen = o.yuzeyDesen; kesitDesen = o.kesitDesen; saydamlik = o.saydamlik; yarimTon = o.yarimTon;
        }
        public OverrideGraphicSettings SetProjectionLineColor(Color c) { cizgiRengi = c; return this; }
        public OverrideGraphicSettings SetSurfaceForegroundPatternId(ElementId id) { yuzeyDesen = id.Value; return this; }
        public OverrideGraphicSettings SetSurfaceForegroundPatternColor(Color c) { yuzeyRengi = c; return this; }
        public OverrideGraphicSettings SetCutForegroundPatternId(ElementId id) { kesitDesen = id.Value; return this; }
        public OverrideGraphicSettings SetCutForegroundPatternColor(Color c) { kesitRengi = c; return this; }
        public OverrideGraphicSettings SetSurfaceTransparency(int t)
        {
            if (t < 0 || t > 100) throw new Autodesk.Revit.Exceptions.ArgumentOutOfRangeException("transparency");
            saydamlik = t; return this;
        }
        public OverrideGraphicSettings SetHalftone(bool h) { yarimTon = h; return this; }
        public Color ProjectionLineColor => cizgiRengi ?? Color.InvalidColorValue;
        public ElementId SurfaceForegroundPatternId => new ElementId(yuzeyDesen);
        public Color SurfaceForegroundPatternColor => yuzeyRengi ?? Color.InvalidColorValue;
        public int Transparency => saydamlik;
        public bool Halftone => yarimTon;
    }

    public class View : Element
    {
        internal ViewType tur;
        internal bool sablon;
        internal int olcek = 100;
        internal HashSet<long> gizli = new();
        internal HashSet<long> geciciGizli = new();
        internal bool geciciAcik;
        internal Dictionary<long, OverrideGraphicSettings> ortusmeler = new();
        internal override bool AdBenzersiz => true;
        internal override string AdGrubu() => "View|" + tur;
        public ViewType ViewType => tur;
        public bool IsTemplate => sablon;
        public virtual bool CanBePrinted => !sablon;
        public Level GenLevel => belge.GetElement(seviyeId) as Level;
        public int Scale
        {
            get => olcek;
            set { if (value < 1 || value > 24000) throw new Autodesk.Revit.Exceptions.ArgumentOutOfRangeException("Scale"); belge.DegisiklikKontrol(); olcek = value; }
        }
        /// <summary>
        /// The view type is written as its enum name, so a plan on a level named Level 1 gets the
        /// title "FloorPlan: Level 1" and a 3D view "ThreeD: …", where Revit shows display names
        /// such as "Floor Plan".
        /// </summary>
        public string Title => (this is ViewSheet s ? "Sheet: " + s.SheetNumber + " - " : tur + ": ") + Name;
        public void HideElements(ICollection<ElementId> ids)
        {
            belge.DegisiklikKontrol();
            foreach (var i in ids)
            {
                if (belge.GetElement(i) is not { } e || !e.CanBeHidden(this)) throw new Autodesk.Revit.Exceptions.ArgumentException("An element cannot be hidden in this view.");
                gizli.Add(i.Value);
            }
        }
        public void UnhideElements(ICollection<ElementId> ids) { belge.DegisiklikKontrol(); foreach (var i in ids) gizli.Remove(i.Value); }
        public void IsolateElementsTemporary(ICollection<ElementId> ids)
        {
            // Temporary isolation hides, for the session, every other element the view shows.
            geciciGizli = new FilteredElementCollector(belge, id).Select(e => e.Id.Value).Where(v => !ids.Any(i => i.Value == v)).ToHashSet();
            geciciAcik = true;
        }
        public void HideElementsTemporary(ICollection<ElementId> ids) { foreach (var i in ids) geciciGizli.Add(i.Value); geciciAcik = true; }
        public bool IsTemporaryHideIsolateActive() => geciciAcik;
        /// <summary>
        /// Only temporary hide/isolate is tracked, so every other mode always reports false here
        /// and DisableTemporaryViewMode ignores it; Revit reports and turns off those modes as
        /// well.
        /// </summary>
        public bool IsInTemporaryViewMode(TemporaryViewMode mode) => mode == TemporaryViewMode.TemporaryHideIsolate && geciciAcik;
        public void DisableTemporaryViewMode(TemporaryViewMode mode)
        {
            if (mode != TemporaryViewMode.TemporaryHideIsolate) return;
            geciciGizli.Clear(); geciciAcik = false;
        }
        public void SetElementOverrides(ElementId elementId, OverrideGraphicSettings o)
        {
            belge.DegisiklikKontrol();
            ortusmeler[elementId.Value] = new OverrideGraphicSettings(o);
        }
        public OverrideGraphicSettings GetElementOverrides(ElementId elementId) =>
            new OverrideGraphicSettings(ortusmeler.TryGetValue(elementId.Value, out var o) ? o : null);
        internal override IEnumerable<long> Bagli() => new[] { seviyeId.Value }.Where(v => v > 0);
        internal override IEnumerable<PTanim> Tanimlar() => new[]
        {
            new PTanim { Bip = BuiltInParameter.VIEW_NAME, Ad = "View Name", Tur = StorageType.String, Spec = SpecTypeId.String, Oku = e => e.ad, Yaz = (e, v) => e.Name = (string)v },
            new PTanim { Bip = BuiltInParameter.VIEW_SCALE, Ad = "View Scale", Tur = StorageType.Integer, Spec = SpecTypeId.Int, Oku = e => ((View)e).olcek, Yaz = (e, v) => ((View)e).Scale = (int)v },
        };
        internal static T Olustur<T>(Document doc, T v, ElementId tipId, ViewFamily aile, ViewType tur, string onEk) where T : View
        {
            if (tipId != ElementId.InvalidElementId && (doc.GetElement(tipId) is not ViewFamilyType t || t.aile != aile))
                throw new Autodesk.Revit.Exceptions.ArgumentException("viewFamilyTypeId is not a " + aile + " view family type.");
            v.kat = BuiltInCategory.OST_Views;
            v.tipId = tipId;
            v.tur = tur;
            doc.Ekle(v);
            int n = 1;
            string ad = onEk;
            while (doc.Elemanlar.Values.OfType<View>().Any(x => x != v && x.tur == tur && x.ad == ad)) ad = onEk + " " + n++;
            v.ad = ad;
            return v;
        }
    }

    public class ViewPlan : View
    {
        public static ViewPlan Create(Document doc, ElementId viewFamilyTypeId, ElementId levelId)
        {
            var t = doc.GetElement(viewFamilyTypeId) as ViewFamilyType;
            if (doc.GetElement(levelId) is not Level l) throw new Autodesk.Revit.Exceptions.ArgumentException("levelId is not a level.");
            if (t == null || (t.aile != ViewFamily.FloorPlan && t.aile != ViewFamily.CeilingPlan))
                throw new Autodesk.Revit.Exceptions.ArgumentException("viewFamilyTypeId is not a plan view family type.");
            var v = new ViewPlan { seviyeId = levelId };
            return Olustur(doc, v, viewFamilyTypeId, t.aile, t.aile == ViewFamily.FloorPlan ? ViewType.FloorPlan : ViewType.CeilingPlan, l.Name);
        }
    }

    public class ViewOrientation3D
    {
        public ViewOrientation3D(XYZ eyePosition, XYZ upDirection, XYZ forwardDirection)
        {
            if (Math.Abs(upDirection.Normalize().DotProduct(forwardDirection.Normalize())) > 1e-6)
                throw new Autodesk.Revit.Exceptions.ArgumentException("The up direction must be perpendicular to the forward direction.");
            EyePosition = eyePosition; UpDirection = upDirection.Normalize(); ForwardDirection = forwardDirection.Normalize();
        }
        public XYZ EyePosition { get; }
        public XYZ UpDirection { get; }
        public XYZ ForwardDirection { get; }
    }

    public class View3D : View
    {
        internal bool perspektif;
        internal ViewOrientation3D yonelim = new(new XYZ(-100, -100, 100), new XYZ(1, 1, 2).Normalize(), new XYZ(1, 1, -1).Normalize());
        public static View3D CreateIsometric(Document doc, ElementId viewFamilyTypeId) => Olustur(doc, new View3D(), viewFamilyTypeId, ViewFamily.ThreeDimensional, ViewType.ThreeD, "3D View");
        public static View3D CreatePerspective(Document doc, ElementId viewFamilyTypeId) =>
            Olustur(doc, new View3D { perspektif = true }, viewFamilyTypeId, ViewFamily.ThreeDimensional, ViewType.ThreeD, "3D View");
        public bool IsPerspective => perspektif;
        public void SetOrientation(ViewOrientation3D o) { belge.DegisiklikKontrol(); yonelim = o; }
        public ViewOrientation3D GetOrientation() => yonelim;
    }

    public class ViewSection : View
    {
        internal BoundingBoxXYZ kutu;
        public static ViewSection CreateSection(Document doc, ElementId viewFamilyTypeId, BoundingBoxXYZ sectionBox)
        {
            if (sectionBox.Max.X - sectionBox.Min.X <= 0 || sectionBox.Max.Y - sectionBox.Min.Y <= 0)
                throw new Autodesk.Revit.Exceptions.ArgumentException("The section box is empty.");
            return Olustur(doc, new ViewSection { kutu = sectionBox }, viewFamilyTypeId, ViewFamily.Section, ViewType.Section, "Section");
        }
        public BoundingBoxXYZ CropBox => kutu;
    }

    public class ViewDrafting : View
    {
        public static ViewDrafting Create(Document doc, ElementId viewFamilyTypeId) =>
            Olustur(doc, new ViewDrafting(), viewFamilyTypeId, ViewFamily.Drafting, ViewType.DraftingView, "Drafting View");
    }

    public class ViewSheet : View
    {
        internal string numara;
        public static ViewSheet Create(Document doc, ElementId titleBlockTypeId)
        {
            var antet = doc.GetElement(titleBlockTypeId) as FamilySymbol;
            if (titleBlockTypeId != ElementId.InvalidElementId && antet?.kat != BuiltInCategory.OST_TitleBlocks)
                throw new Autodesk.Revit.Exceptions.ArgumentException("titleBlockTypeId is not a title block type.");
            var s = Olustur(doc, new ViewSheet(), ElementId.InvalidElementId, ViewFamily.Sheet, ViewType.DrawingSheet, "Unnamed");
            s.kat = BuiltInCategory.OST_Sheets;
            int n = 101;
            while (doc.Elemanlar.Values.OfType<ViewSheet>().Any(x => x.numara == "A" + n)) n++;
            s.numara = "A" + n;
            if (antet != null)
                doc.Ekle(new FamilyInstance { kat = BuiltInCategory.OST_TitleBlocks, tipId = antet.Id, gorunusId = s.Id, ad = antet.Name, konum = new LocationPoint { Nokta = XYZ.Zero } });
            return s;
        }
        internal override string AdGrubu() => "Sheet";
        internal override bool AdBenzersiz => false;
        public string SheetNumber
        {
            get => numara;
            set
            {
                belge.DegisiklikKontrol();
                if (belge.Elemanlar.Values.OfType<ViewSheet>().Any(x => x != this && x.numara == value))
                    throw new Autodesk.Revit.Exceptions.ArgumentException("Sheet number is already in use.");
                numara = value;
            }
        }
        public BoundingBoxUV Outline
        {
            get
            {
                var k = belge.Elemanlar.Values.OfType<FamilyInstance>().FirstOrDefault(f => f.gorunusId == id && f.kat == BuiltInCategory.OST_TitleBlocks)?.Kutu();
                return k is { } x ? new BoundingBoxUV(x.Min.X, x.Min.Y, x.Max.X, x.Max.Y) : new BoundingBoxUV(0, 0, 841 / 304.8, 594 / 304.8);
            }
        }
        public ISet<ElementId> GetAllPlacedViews() =>
            new HashSet<ElementId>(belge.Elemanlar.Values.OfType<Viewport>().Where(v => v.gorunusId == id).Select(v => v.ViewId));
        public ICollection<ElementId> GetAllViewports() =>
            belge.Elemanlar.Values.OfType<Viewport>().Where(v => v.gorunusId == id).Select(v => v.Id).ToList();
        internal override IEnumerable<PTanim> Tanimlar() => new[]
        {
            new PTanim { Bip = BuiltInParameter.SHEET_NAME, Ad = "Sheet Name", Tur = StorageType.String, Spec = SpecTypeId.String, Oku = e => e.ad, Yaz = (e, v) => e.Name = (string)v },
            new PTanim { Bip = BuiltInParameter.SHEET_NUMBER, Ad = "Sheet Number", Tur = StorageType.String, Spec = SpecTypeId.String, Oku = e => ((ViewSheet)e).numara, Yaz = (e, v) => ((ViewSheet)e).SheetNumber = (string)v },
        };
    }

    public class Viewport : Element
    {
        internal long gorunus;
        internal XYZ merkez;
        public ElementId ViewId => new ElementId(gorunus);
        public ElementId SheetId => gorunusId;
        public XYZ GetBoxCenter() => merkez;
        public void SetBoxCenter(XYZ p) { belge.DegisiklikKontrol(); merkez = p; }
        internal override IEnumerable<long> Bagli() => base.Bagli().Append(gorunus);
        /// <summary>
        /// Any view already shown by a viewport on any sheet is refused, legends included, whereas
        /// Revit lets one legend view be placed on several sheets.
        /// </summary>
        public static bool CanAddViewToSheet(Document doc, ElementId viewSheetId, ElementId viewId) =>
            doc.GetElement(viewSheetId) is ViewSheet && doc.GetElement(viewId) is View v && v is not ViewSheet && v is not ViewSchedule && !v.sablon
            && !doc.Elemanlar.Values.OfType<Viewport>().Any(p => p.gorunus == viewId.Value);
        public static Viewport Create(Document doc, ElementId viewSheetId, ElementId viewId, XYZ point)
        {
            if (!CanAddViewToSheet(doc, viewSheetId, viewId))
                throw new Autodesk.Revit.Exceptions.ArgumentException("The view cannot be added to the sheet.");
            return doc.Ekle(new Viewport { kat = BuiltInCategory.OST_Viewports, gorunusId = viewSheetId, gorunus = viewId.Value, merkez = point, ad = doc.GetElement(viewId).Name });
        }
    }

    public class ScheduleSheetInstance : Element
    {
        internal long cizelge;
        internal XYZ nokta;
        public ElementId ScheduleId => new ElementId(cizelge);
        public XYZ Point => nokta;
        internal override IEnumerable<long> Bagli() => base.Bagli().Append(cizelge);
        public static ScheduleSheetInstance Create(Document doc, ElementId viewSheetId, ElementId scheduleId, XYZ origin)
        {
            if (doc.GetElement(viewSheetId) is not ViewSheet || doc.GetElement(scheduleId) is not ViewSchedule s)
                throw new Autodesk.Revit.Exceptions.ArgumentException("The sheet or schedule is not valid.");
            return doc.Ekle(new ScheduleSheetInstance { kat = BuiltInCategory.OST_ScheduleGraphics, gorunusId = viewSheetId, cizelge = scheduleId.Value, nokta = origin, ad = s.Name });
        }
    }

    public class ScheduleFieldId
    {
        internal readonly int Deger;
        internal ScheduleFieldId(int d) { Deger = d; }
        public int IntegerValue => Deger;
    }

    public class SchedulableField
    {
        internal string Ad;
        public string GetName(Document doc) => Ad;
    }

    public class ScheduleField
    {
        internal string Ad;
        internal int Kimlik;
        public ScheduleFieldId FieldId => new ScheduleFieldId(Kimlik);
        public string GetName() => Ad;
        /// <summary>
        /// The heading and the field name share one string, so setting ColumnHeading also changes
        /// what GetName returns; in Revit the heading is separate and GetName keeps the parameter's
        /// name.
        /// </summary>
        public string ColumnHeading { get => Ad; set => Ad = value; }
    }

    public class ScheduleSortGroupField
    {
        public ScheduleSortGroupField(ScheduleFieldId fieldId) { FieldId = fieldId; }
        public ScheduleFieldId FieldId { get; }
    }

    public class ScheduleDefinition
    {
        internal BuiltInCategory kat;
        internal List<ScheduleField> alanlar = new();
        internal List<int> siralama = new();
        internal bool tekTek = true;
        internal int sonraki;
        [NonSerialized] internal Document belge;
        public ElementId CategoryId => new ElementId(kat);
        /// <summary>Fields a schedule of the category offers: the fixed ones and the parameters of its elements and types.</summary>
        public IList<SchedulableField> GetSchedulableFields()
        {
            // The list is built from a sample element of the category plus the parameters of
            // elements already in the document, so its contents change as elements are added; in
            // Revit the schedulable fields of a category do not depend on which elements exist.
            Element ornek = kat switch
            {
                BuiltInCategory.OST_Walls => new Wall(), BuiltInCategory.OST_Floors => new Floor(), BuiltInCategory.OST_Ceilings => new Ceiling(),
                BuiltInCategory.OST_Roofs => new FootPrintRoof(), BuiltInCategory.OST_Rooms => new Autodesk.Revit.DB.Architecture.Room(),
                _ => new FamilyInstance { konum = new LocationPoint() },
            };
            ornek.kat = kat;
            var adlar = new List<string> { "Family and Type", "Family", "Type", "Count" };
            adlar.AddRange(ornek.Tanimlar().Select(t => t.Ad));
            foreach (var e in belge.Elemanlar.Values.Where(e => e.kat == kat))
                adlar.AddRange(e.Tanimlar().Select(t => t.Ad));
            if (kat != BuiltInCategory.OST_Rooms) adlar.Add("Level");
            return adlar.Distinct().Select(a => new SchedulableField { Ad = a }).ToList();
        }
        public ScheduleField AddField(SchedulableField f)
        {
            belge.DegisiklikKontrol();
            var a = new ScheduleField { Ad = f.Ad, Kimlik = sonraki++ };
            alanlar.Add(a);
            return a;
        }
        public int GetFieldCount() => alanlar.Count;
        public ScheduleField GetField(int index) => alanlar[index];
        public ScheduleField GetField(ScheduleFieldId id) => alanlar.First(a => a.Kimlik == id.Deger);
        public void AddSortGroupField(ScheduleSortGroupField f)
        {
            belge.DegisiklikKontrol();
            if (!alanlar.Any(a => a.Kimlik == f.FieldId.Deger)) throw new Autodesk.Revit.Exceptions.ArgumentException("The field is not in the schedule.");
            siralama.Add(f.FieldId.Deger);
        }
        public int GetSortGroupFieldCount() => siralama.Count;
        public bool IsItemized { get => tekTek; set { belge.DegisiklikKontrol(); tekTek = value; } }
    }

    public class ViewSchedule : View
    {
        internal ScheduleDefinition tanim;
        public static ViewSchedule CreateSchedule(Document doc, ElementId categoryId)
        {
            var kat = (BuiltInCategory)categoryId.Value;
            if (Category.Al(kat) is not { CategoryType: CategoryType.Model })
                throw new Autodesk.Revit.Exceptions.ArgumentException("The category cannot be scheduled.");
            var v = Olustur(doc, new ViewSchedule(), ElementId.InvalidElementId, ViewFamily.Schedule, ViewType.Schedule, Category.Al(kat).Name + " Schedule");
            v.kat = BuiltInCategory.OST_Schedules;
            v.tanim = new ScheduleDefinition { kat = kat };
            return v;
        }
        public ScheduleDefinition Definition { get { tanim.belge = belge; return tanim; } }
    }
}

// Stand-in of the Revit API (Revit, the host CAD program, is not rebuilt): element creation on the
// document, element transforms, the default project content, files (save, open, families, exports).
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Architecture;
using Autodesk.Revit.DB.Structure;

namespace Autodesk.Revit.Creation
{
    public class Document
    {
        private readonly Autodesk.Revit.DB.Document d;
        internal Document(Autodesk.Revit.DB.Document d) { this.d = d; }

        private FamilyInstance Ornek(FamilySymbol s, Location konum, Level seviye, Element host, StructuralType tur, View gorunus = null)
        {
            if (s == null || s.Document != d) throw new Autodesk.Revit.Exceptions.ArgumentException("The symbol is not in this document.");
            if (!s.IsActive) throw new Autodesk.Revit.Exceptions.ArgumentException("The symbol is not active.");
            var f = new FamilyInstance { kat = s.kat, tipId = s.Id, seviyeId = seviye?.Id ?? host?.seviyeId ?? ElementId.InvalidElementId, konum = konum, hostId = host?.id.Value ?? -1, StructuralType = tur, gorunusId = gorunus?.Id ?? ElementId.InvalidElementId };
            d.Ekle(f);
            f.ad = s.Name;
            if (f.KapiPencere) f.degerler["Sill Height"] = s.Sayi("Default Sill Height");
            return f;
        }
        public FamilyInstance NewFamilyInstance(XYZ location, FamilySymbol symbol, StructuralType structuralType) =>
            Ornek(symbol, new LocationPoint { Nokta = location }, null, null, structuralType);
        public FamilyInstance NewFamilyInstance(XYZ location, FamilySymbol symbol, Level level, StructuralType structuralType) =>
            Ornek(symbol, new LocationPoint { Nokta = location }, level, null, structuralType);
        public FamilyInstance NewFamilyInstance(XYZ location, FamilySymbol symbol, Element host, Level level, StructuralType structuralType)
        {
            if (host is Wall w)
            {
                // Inserts sit on the wall's centre line, turned along it.
                var p = w.EgriAl().Project(location).XYZPoint;
                XYZ yon = w.EgriAl().GetEndPoint(1) - w.EgriAl().GetEndPoint(0);
                return Ornek(symbol, new LocationPoint { Nokta = new XYZ(p.X, p.Y, level?.Elevation ?? p.Z), Aci = Math.Atan2(yon.Y, yon.X) }, level, host, structuralType);
            }
            return Ornek(symbol, new LocationPoint { Nokta = location }, level, host, structuralType);
        }
        public FamilyInstance NewFamilyInstance(Line line, FamilySymbol symbol, Level level, StructuralType structuralType) =>
            Ornek(symbol, new LocationCurve { Egri = line }, level, null, structuralType);
        public FamilyInstance NewFamilyInstance(XYZ origin, FamilySymbol symbol, View specView) =>
            symbol?.Family.FamilyPlacementType is FamilyPlacementType.ViewBased or FamilyPlacementType.CurveBasedDetail
                ? Ornek(symbol, new LocationPoint { Nokta = origin }, null, null, StructuralType.NonStructural, specView)
                : throw new Autodesk.Revit.Exceptions.ArgumentException("The symbol is not of a view-specific family.");
        public FamilyInstance NewFamilyInstance(Reference reference, XYZ location, XYZ referenceDirection, FamilySymbol symbol)
        {
            var hedef = d.GetElement(reference);
            return Ornek(symbol, new LocationPoint { Nokta = location, Aci = Math.Atan2(referenceDirection.Y, referenceDirection.X) }, hedef as Level, hedef is Level ? null : hedef, StructuralType.NonStructural);
        }
        public ModelCurve NewModelCurve(Curve curve, SketchPlane sketchPlane)
        {
            var p = sketchPlane.GetPlane();
            // Only the two end points are tested against the plane here, so an arc whose ends lie
            // in the sketch plane passes even if its middle leaves it, whereas Revit rejects any
            // curve that is not wholly in the sketch plane.
            if (Math.Abs((curve.GetEndPoint(0) - p.Origin).DotProduct(p.Normal)) > 1e-6 || Math.Abs((curve.GetEndPoint(1) - p.Origin).DotProduct(p.Normal)) > 1e-6)
                throw new Autodesk.Revit.Exceptions.ArgumentException("The curve is not in the sketch plane.");
            var m = d.Ekle(new ModelCurve { kat = BuiltInCategory.OST_Lines, konum = new LocationCurve { Egri = curve }, taslakId = sketchPlane.id.Value });
            m.ad = "Model Lines";
            return m;
        }
        public DetailCurve NewDetailCurve(View view, Curve curve)
        {
            // The view type is the only check in this stub; the curve is never tested against the
            // view's plane, whereas Revit throws when a detail curve does not lie in the plane of
            // the view.
            if (view is View3D || view is ViewSchedule) throw new Autodesk.Revit.Exceptions.ArgumentException("Detail lines cannot be drawn in this view.");
            var m = d.Ekle(new DetailCurve { kat = BuiltInCategory.OST_Lines, konum = new LocationCurve { Egri = curve }, gorunusId = view.Id });
            m.ad = "Detail Lines";
            return m;
        }
        public FootPrintRoof NewFootPrintRoof(CurveArray footPrint, Level level, RoofType roofType, out ModelCurveArray footPrintToModelCurvesMapping)
        {
            var loop = new CurveLoop();
            foreach (var c in footPrint) loop.Append(c);
            var r = TabanliEleman.Olustur(d, new FootPrintRoof(), new List<CurveLoop> { loop }, roofType.Id, level.Id, BuiltInCategory.OST_Roofs);
            footPrintToModelCurvesMapping = new ModelCurveArray();
            int i = 0;
            foreach (var c in footPrint)
            {
                r.egimli.Add(false); r.egimler.Add(0);
                footPrintToModelCurvesMapping.Liste.Add(new ModelCurve { sira = i++, konum = new LocationCurve { Egri = c }, belge = d });
            }
            return r;
        }
        public Room NewRoom(Level level, UV point)
        {
            var r = new Room { kat = BuiltInCategory.OST_Rooms, seviyeId = level.Id, konum = new LocationPoint { Nokta = new XYZ(point.U, point.V, level.Elevation) }, ad = "Room" };
            d.Ekle(r);
            int n = 1;
            while (d.Elemanlar.Values.OfType<Room>().Any(x => x != r && x.Number == n.ToString())) n++;
            r.degerler["Number"] = n.ToString();
            return r;
        }
        /// <summary>A room in every closed region of the level that has none.</summary>
        public ICollection<ElementId> NewRooms2(Level level)
        {
            var liste = new List<ElementId>();
            foreach (var b in SpatialElement.Bolgeler(d, level.Id))
            {
                var kose = b.Select(x => x.Nokta).ToList();
                if (d.Elemanlar.Values.OfType<Room>().Any(r => r.seviyeId == level.Id && r.konum is LocationPoint lp && SpatialElement.IcindeMi(kose, lp.Nokta)
                    && Math.Abs(TabanliEleman.IsaretliAlan(r.Bolge().Select(x => x.Nokta).ToList()) - TabanliEleman.IsaretliAlan(kose)) < 1e-9)) continue;
                XYZ a = kose[0], c = kose[1], yon = (c - a).Normalize();
                XYZ ic = (a + c) / 2 + new XYZ(-yon.Y, yon.X, 0) * 0.01;
                liste.Add(NewRoom(level, new UV(ic.X, ic.Y)).Id);
            }
            return liste;
        }
        public RoomTag NewRoomTag(LinkElementId roomId, UV point, ElementId viewId)
        {
            if (d.GetElement(roomId.HostElementId) is not Room r || d.GetElement(viewId) is not ViewPlan)
                throw new Autodesk.Revit.Exceptions.ArgumentException("The room or view is not valid.");
            return d.Ekle(new RoomTag { kat = BuiltInCategory.OST_RoomTags, odaId = r.id.Value, nokta = new XYZ(point.U, point.V, 0), gorunusId = viewId, ad = "Room Tag" });
        }
    }
}

namespace Autodesk.Revit.DB
{
    public static class ElementTransformUtils
    {
        internal static void Uygula(Document doc, Element e, Transform t)
        {
            switch (e)
            {
                case TabanliEleman te: te.donguler = te.donguler.Select(l => l.Select(c => c.CreateTransformed(t)).ToList()).ToList(); break;
                case TextNote n: n.nokta = t.OfPoint(n.nokta); break;
                case Autodesk.Revit.DB.Architecture.RoomTag rt: rt.nokta = t.OfPoint(rt.nokta); break;
                case Level l: l.kot = t.OfPoint(new XYZ(0, 0, l.kot)).Z; break;
            }
            if (e.konum is LocationPoint lp)
            {
                XYZ el = t.OfVector(new XYZ(Math.Cos(lp.Aci), Math.Sin(lp.Aci), 0));
                lp.Nokta = t.OfPoint(lp.Nokta);
                lp.Aci = Math.Atan2(el.Y, el.X);
            }
            else if (e.konum is LocationCurve lc) lc.Egri = lc.Egri.CreateTransformed(t);
        }
        /// <summary>The elements with the inserts that their hosts carry.</summary>
        private static List<Element> Kume(Document doc, ICollection<ElementId> ids)
        {
            doc.DegisiklikKontrol();
            var l = ids.Select(i => doc.GetElement(i) ?? throw new Autodesk.Revit.Exceptions.ArgumentException("The element " + i + " does not exist.")).ToList();
            var hostlar = l.Select(e => e.id.Value).ToHashSet();
            l.AddRange(doc.Elemanlar.Values.OfType<FamilyInstance>().Where(f => hostlar.Contains(f.hostId) && !hostlar.Contains(f.id.Value)));
            return l;
        }
        public static void MoveElement(Document doc, ElementId id, XYZ v) => MoveElements(doc, new List<ElementId> { id }, v);
        public static void MoveElements(Document doc, ICollection<ElementId> ids, XYZ v) { foreach (var e in Kume(doc, ids)) Uygula(doc, e, Transform.CreateTranslation(v)); }
        public static void RotateElement(Document doc, ElementId id, Line axis, double angle) => RotateElements(doc, new List<ElementId> { id }, axis, angle);
        public static void RotateElements(Document doc, ICollection<ElementId> ids, Line axis, double angle)
        {
            var t = Transform.CreateRotationAtPoint(axis.Direction, angle, axis.GetEndPoint(0));
            foreach (var e in Kume(doc, ids)) Uygula(doc, e, t);
        }
        public static ICollection<ElementId> CopyElements(Document doc, ICollection<ElementId> ids, XYZ v)
        {
            var kume = Kume(doc, ids);
            var eslesme = new Dictionary<long, long>();
            var yeni = new List<Element>();
            foreach (var e in kume)
            {
                var k = e.Kopya();
                doc.Ekle(k);
                eslesme[e.id.Value] = k.id.Value;
                yeni.Add(k);
            }
            foreach (var k in yeni)
            {
                if (k is FamilyInstance f && eslesme.TryGetValue(f.hostId, out long h)) f.hostId = h;
                Uygula(doc, k, Transform.CreateTranslation(v));
            }
            return yeni.Select(k => k.Id).ToList();
        }
        public static ICollection<ElementId> MirrorElements(Document doc, ICollection<ElementId> ids, Plane plane, bool mirrorCopies)
        {
            var t = Transform.CreateReflection(plane);
            var hedef = mirrorCopies ? CopyElements(doc, ids, XYZ.Zero).Select(doc.GetElement).ToList() : Kume(doc, ids);
            foreach (var e in hedef) Uygula(doc, e, t);
            return mirrorCopies ? hedef.Select(e => e.Id).ToList() : new List<ElementId>();
        }
    }

    /// <summary>An adaptive instance's placement point; here each instance has one, made at the origin.</summary>
    public class ReferencePoint : Element
    {
        internal long ornek;
        public XYZ Position
        {
            get => ((LocationPoint)konum).Nokta;
            set { belge.DegisiklikKontrol(); ((LocationPoint)konum).Nokta = value; }
        }
        internal override IEnumerable<long> Bagli() => new[] { ornek };
    }

    public static class AdaptiveComponentInstanceUtils
    {
        public static FamilyInstance CreateAdaptiveComponentInstance(Document doc, FamilySymbol famSymb)
        {
            if (famSymb?.Family.FamilyPlacementType != FamilyPlacementType.Adaptive)
                throw new Autodesk.Revit.Exceptions.ArgumentException("The symbol is not an adaptive family symbol.");
            var f = doc.Create.NewFamilyInstance(XYZ.Zero, famSymb, StructuralType.NonStructural);
            doc.Ekle(new ReferencePoint { konum = new LocationPoint { Nokta = XYZ.Zero }, ornek = f.id.Value });
            return f;
        }
        public static IList<ElementId> GetInstancePlacementPointElementRefIds(FamilyInstance famInst) =>
            famInst.Document.Elemanlar.Values.OfType<ReferencePoint>().Where(p => p.ornek == famInst.Id.Value).Select(p => p.Id).ToList();
        /// <summary>
        /// The unHost argument is ignored in this stub, and the instance and its placement points
        /// are simply moved by the transform, whereas Revit unhosts the placement points when
        /// unHost is true.
        /// </summary>
        public static void MoveAdaptiveComponentInstance(FamilyInstance famInst, Transform trf, bool unHost)
        {
            famInst.Document.DegisiklikKontrol();
            foreach (var e in GetInstancePlacementPointElementRefIds(famInst).Select(famInst.Document.GetElement).Append(famInst))
                ElementTransformUtils.Uygula(famInst.Document, e, trf);
        }
    }
}

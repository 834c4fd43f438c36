// Stand-in of the Revit API (Revit, the host CAD program, is not rebuilt): rooms, bounded by the
// walls of their level. A room's boundary is the smallest closed region of wall centre lines that
// holds its point, moved inward by half of each wall's width.
namespace Autodesk.Revit.DB
{
    public class BoundarySegment
    {
        private readonly Curve egri;
        internal BoundarySegment(Curve c, ElementId duvar) { egri = c; ElementId = duvar; }
        public Curve GetCurve() => egri;
        public ElementId ElementId { get; }
        public ElementId LinkElementId => ElementId.InvalidElementId;
    }

    public enum SpatialElementBoundaryLocation { Finish, Center, CoreBoundary, CoreCenter }

    public class SpatialElementBoundaryOptions
    {
        public SpatialElementBoundaryLocation SpatialElementBoundaryLocation { get; set; } = SpatialElementBoundaryLocation.Finish;
        public bool StoreFreeBoundaryFaces { get; set; }
    }

    public class SpatialElement : Element
    {
        internal override bool AdBenzersiz => false;
        /// <summary>The region that holds the point: corners and, for each edge, the wall it runs along.</summary>
        internal List<(XYZ Nokta, long Duvar)> Bolge()
        {
            if (konum is not LocationPoint lp) return null;
            var bolgeler = Bolgeler(belge, seviyeId).Where(b => IcindeMi(b.Select(x => x.Nokta).ToList(), lp.Nokta)).ToList();
            return bolgeler.OrderBy(b => Math.Abs(TabanliEleman.IsaretliAlan(b.Select(x => x.Nokta).ToList()))).FirstOrDefault();
        }

        /// <summary>Closed regions (counter-clockwise) that the walls of a level enclose.</summary>
        internal static List<List<(XYZ Nokta, long Duvar)>> Bolgeler(Document doc, ElementId seviyeId)
        {
            var duvarlar = doc.Elemanlar.Values.OfType<Wall>().Where(w => w.seviyeId == seviyeId && w.EgriAl() is Line).ToList();
            // Split every centre line where another meets it.
            var kesitler = new List<(XYZ A, XYZ B, long Duvar)>();
            foreach (var w in duvarlar)
            {
                XYZ a = Duz(w.EgriAl().GetEndPoint(0)), b = Duz(w.EgriAl().GetEndPoint(1));
                var parametreler = new List<double> { 0, 1 };
                foreach (var v in duvarlar.Where(v => v != w))
                    if (Kesisim(a, b, Duz(v.EgriAl().GetEndPoint(0)), Duz(v.EgriAl().GetEndPoint(1))) is double t) parametreler.Add(t);
                var sirali = parametreler.Distinct().OrderBy(x => x).ToList();
                for (int i = 0; i + 1 < sirali.Count; i++)
                    if (sirali[i + 1] - sirali[i] > 1e-9) kesitler.Add((a + (b - a) * sirali[i], a + (b - a) * sirali[i + 1], w.id.Value));
            }
            // Vertices merged by position, then each directed edge followed by the next one turning
            // most to the right gives the faces; the bounded ones are counter-clockwise.
            var noktalar = new List<XYZ>();
            int Indeks(XYZ p) { int i = noktalar.FindIndex(q => q.IsAlmostEqualTo(p, 1e-6)); if (i < 0) { noktalar.Add(p); i = noktalar.Count - 1; } return i; }
            var kenarlar = new List<(int U, int V, long Duvar)>();
            foreach (var k in kesitler)
            {
                int u = Indeks(k.A), v = Indeks(k.B);
                if (u != v && !kenarlar.Any(e => (e.U == u && e.V == v) || (e.U == v && e.V == u))) { kenarlar.Add((u, v, k.Duvar)); kenarlar.Add((v, u, k.Duvar)); }
            }
            double Aci(int u, int v) => Math.Atan2(noktalar[v].Y - noktalar[u].Y, noktalar[v].X - noktalar[u].X);
            var kullanildi = new HashSet<int>();
            var sonuc = new List<List<(XYZ, long)>>();
            for (int bas = 0; bas < kenarlar.Count; bas++)
            {
                if (kullanildi.Contains(bas)) continue;
                var yuz = new List<(XYZ, long)>();
                int e = bas;
                bool tamam = false;
                for (int adim = 0; adim <= kenarlar.Count; adim++)
                {
                    kullanildi.Add(e);
                    var (u, v, d) = kenarlar[e];
                    yuz.Add((noktalar[u], d));
                    double geri = Aci(v, u);
                    // Next edge out of v: the first one clockwise from the way back.
                    int sonraki = -1; double enIyi = double.MaxValue;
                    for (int j = 0; j < kenarlar.Count; j++)
                    {
                        if (kenarlar[j].U != v || kenarlar[j].V == u && kenarlar.Count(x => x.U == v) > 1) continue;
                        double fark = geri - Aci(v, kenarlar[j].V);
                        while (fark <= 1e-12) fark += 2 * Math.PI;
                        if (fark < enIyi) { enIyi = fark; sonraki = j; }
                    }
                    if (sonraki < 0) break;
                    if (sonraki == bas) { tamam = true; break; }
                    if (kullanildi.Contains(sonraki)) break;
                    e = sonraki;
                }
                if (tamam && yuz.Count >= 3 && TabanliEleman.IsaretliAlan(yuz.Select(x => x.Item1).ToList()) > 1e-9) sonuc.Add(yuz);
            }
            return sonuc;
        }

        private static XYZ Duz(XYZ p) => new XYZ(p.X, p.Y, 0);

        /// <summary>Parameter along a→b where c–d meets it, if they meet.</summary>
        private static double? Kesisim(XYZ a, XYZ b, XYZ c, XYZ d)
        {
            XYZ r = b - a, s = d - c;
            double pay = r.X * s.Y - r.Y * s.X;
            if (Math.Abs(pay) < 1e-12) return null;
            double t = ((c.X - a.X) * s.Y - (c.Y - a.Y) * s.X) / pay, u = ((c.X - a.X) * r.Y - (c.Y - a.Y) * r.X) / pay;
            return t >= -1e-9 && t <= 1 + 1e-9 && u >= -1e-9 && u <= 1 + 1e-9 ? Math.Clamp(t, 0, 1) : null;
        }

        internal static bool IcindeMi(IList<XYZ> p, XYZ q)
        {
            bool ic = false;
            for (int i = 0, j = p.Count - 1; i < p.Count; j = i++)
                if ((p[i].Y > q.Y) != (p[j].Y > q.Y) && q.X < (p[j].X - p[i].X) * (q.Y - p[i].Y) / (p[j].Y - p[i].Y) + p[i].X) ic = !ic;
            return ic;
        }

        /// <summary>The region's corners moved inward by half of the bounding walls' widths.</summary>
        internal List<(XYZ Nokta, long Duvar)> IcSinir()
        {
            var b = Bolge();
            if (b == null) return null;
            double z = (belge.GetElement(seviyeId) as Level)?.Elevation ?? 0;
            int n = b.Count;
            (XYZ P, XYZ D) Kaydir(int i)
            {
                XYZ a = b[i].Nokta, c = b[(i + 1) % n].Nokta, d = (c - a).Normalize();
                double w = ((belge.GetElement(new ElementId(b[i].Duvar)) as Wall)?.Width ?? 0) / 2;
                return (a + new XYZ(-d.Y, d.X, 0) * w, d);
            }
            var sonuc = new List<(XYZ, long)>();
            for (int i = 0; i < n; i++)
            {
                var (p1, d1) = Kaydir((i - 1 + n) % n);
                var (p2, d2) = Kaydir(i);
                double pay = d1.X * d2.Y - d1.Y * d2.X;
                XYZ kose = Math.Abs(pay) < 1e-12 ? p2 : p1 + d1 * (((p2.X - p1.X) * d2.Y - (p2.Y - p1.Y) * d2.X) / pay);
                sonuc.Add((new XYZ(kose.X, kose.Y, z), b[i].Duvar));
            }
            return sonuc;
        }

        public double Area => IcSinir() is { } s ? TabanliEleman.IsaretliAlan(s.Select(x => x.Nokta).ToList()) : 0;
        public double Perimeter => IcSinir() is { } s ? s.Select((x, i) => x.Nokta.DistanceTo(s[(i + 1) % s.Count].Nokta)).Sum() : 0;
        public Level Level => belge.GetElement(seviyeId) as Level;
        /// <summary>
        /// The options are ignored here: the single loop always lies half a wall width in from the
        /// wall centre lines, whatever SpatialElementBoundaryLocation asks for, unlike Revit, which
        /// puts the boundary at the finish face, centre line or core as the options say. A room
        /// that no walls enclose gives an empty list.
        /// </summary>
        public IList<IList<BoundarySegment>> GetBoundarySegments(SpatialElementBoundaryOptions options)
        {
            var s = IcSinir();
            var liste = new List<IList<BoundarySegment>>();
            if (s != null)
                liste.Add(s.Select((x, i) => new BoundarySegment(Line.CreateBound(x.Nokta, s[(i + 1) % s.Count].Nokta), new ElementId(x.Duvar))).ToList());
            return liste;
        }
    }

    public class LinkElementId
    {
        public LinkElementId(ElementId hostElementId) { HostElementId = hostElementId; }
        public ElementId HostElementId { get; }
        public ElementId LinkInstanceId => ElementId.InvalidElementId;
    }
}

namespace Autodesk.Revit.DB.Architecture
{
    public class Room : SpatialElement
    {
        internal override bool AdBenzersiz => false;
        public string Number
        {
            get => degerler.TryGetValue("Number", out var v) ? v as string : "";
            set { belge.DegisiklikKontrol(); degerler["Number"] = value; }
        }
        /// <summary>
        /// This stub uses only the Limit Offset value, with no upper limit level or base offset,
        /// unlike Revit, where the room's upper limit level also sets this height.
        /// </summary>
        public double UnboundedHeight => Sayi("Limit Offset");
        public double Volume => Area * UnboundedHeight;
        internal override (XYZ Min, XYZ Max)? Kutu() => IcSinir() is { } s ? KutuNoktalar(s.Select(x => x.Nokta), UnboundedHeight) : null;
        internal override IEnumerable<PTanim> Tanimlar() => base.Tanimlar().Concat(new[]
        {
            new PTanim { Bip = BuiltInParameter.ROOM_NAME, Ad = "Name", Tur = StorageType.String, Spec = SpecTypeId.String, Oku = e => e.ad, Yaz = (e, v) => e.ad = (string)v },
            PTanim.Metin(BuiltInParameter.ROOM_NUMBER, "Number"),
            PTanim.Hesap(BuiltInParameter.ROOM_AREA, "Area", SpecTypeId.Area, e => ((Room)e).Area),
            PTanim.Hesap(BuiltInParameter.ROOM_PERIMETER, "Perimeter", SpecTypeId.Length, e => ((Room)e).Perimeter),
            PTanim.Hesap(BuiltInParameter.ROOM_VOLUME, "Volume", SpecTypeId.Volume, e => ((Room)e).Volume),
            PTanim.Uzunluk(BuiltInParameter.ROOM_UPPER_OFFSET, "Limit Offset", 8),
            new PTanim { Bip = BuiltInParameter.ROOM_LEVEL_ID, Ad = "Level", Tur = StorageType.ElementId, Spec = SpecTypeId.Reference, SaltOkunur = true, Oku = e => e.seviyeId.Value },
        });
    }

    public class RoomTag : Element
    {
        internal long odaId;
        internal XYZ nokta;
        public Room Room => belge.GetElement(new ElementId(odaId)) as Room;
        /// <summary>
        /// This stub always gives the room's name and number joined by a space, or an empty string
        /// once the room is gone, unlike Revit, where the label in the tag family decides the text.
        /// </summary>
        public string TagText => Room == null ? "" : Room.Name + " " + Room.Number;
        internal override IEnumerable<long> Bagli() => base.Bagli().Append(odaId);
        internal override (XYZ Min, XYZ Max)? Kutu() => (nokta, nokta + new XYZ(0.5, 0.2, 0));
    }
}

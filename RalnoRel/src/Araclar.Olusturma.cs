/*
 * Creates Revit elements from tool arguments read through a Baglam and returns JSON-style
 * summaries of the results. The elements are sheets with placed views and schedules, floors,
 * ceilings, footprint roofs, doors and windows, generic family instances, and model or detail
 * curves. Baglam resolves types by name, reads optional arguments, converts units and collects
 * warnings. Several creators call Regenerate so that later reads of outlines, bounding boxes or
 * parameters see the new geometry. The rest are helpers for catalog and query tools: name filters,
 * level checks, type summaries, grouping keys and per-element rows.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Architecture;
using Autodesk.Revit.DB.Structure;

namespace RalnoRel
{
    public static partial class Araclar
    {
        // =================================================================== //
        //  SHEETS
        // ------------------------------------------------------------------- //

        /// <summary>Bir sayfa oluşturur; isteğe bağlı olarak görünümleri yerleştirir.</summary>
        static JNesne SayfaOlustur(Baglam b, Document doc, List<View> gorunusler)
        {
            // All title block types in the document are collected, but the list is only used as a
            // fallback when no "antet" argument names one.
            List<Element> tipler = new FilteredElementCollector(doc).OfCategory(BuiltInCategory.OST_TitleBlocks).WhereElementIsElementType().ToList();
            ElementType? antet = null;
            if (b.Var("antet"))
            {
                antet = b.Tip(b.Metin("antet"), BuiltInCategory.OST_TitleBlocks);
            }
            else
            {
                // If the document has no title block types, antet stays null and the sheet is
                // created with InvalidElementId, which gives a sheet without a title block.
                antet = tipler.FirstOrDefault() as ElementType;
            }

            FamilySymbol? antetSembolu = antet as FamilySymbol;
            // A family symbol must be active before instances of it can be created, so an inactive
            // title block type is activated first.
            if (antetSembolu != null && !antetSembolu.IsActive)
                antetSembolu.Activate();

            ViewSheet sayfa = ViewSheet.Create(doc, antet?.Id ?? ElementId.InvalidElementId);
            if (b.Var("numara"))
                sayfa.SheetNumber = b.Metin("numara");
            if (b.Var("ad"))
                sayfa.Name = b.Metin("ad");
            // Regenerate runs here so that the sheet outline and the title block's bounding box
            // below reflect the new sheet.
            doc.Regenerate();

            // Antet varsa onun sınırlarını al; yoksa sayfanın dış çerçevesini kullan
            BoundingBoxUV cerceve = sayfa.Outline;
            double xmin = cerceve.Min.U, xmax = cerceve.Max.U, ymin = cerceve.Min.V, ymax = cerceve.Max.V;
            // This is the title block instance owned by the sheet, measured in the sheet view. Its
            // X and Y take the place of the outline's U and V, so placement uses the title block's
            // area when one exists.
            BoundingBoxXYZ? antetKutusu = new FilteredElementCollector(doc, sayfa.Id).OfCategory(BuiltInCategory.OST_TitleBlocks).FirstElement()?.get_BoundingBox(sayfa);
            if (antetKutusu != null)
            {
                xmin = antetKutusu.Min.X; xmax = antetKutusu.Max.X; ymin = antetKutusu.Min.Y; ymax = antetKutusu.Max.Y;
            }

            List<object> yerlesenler = new List<object>();
            // The usable width is split into n equal slots by index, one per requested view.
            int n = gorunusler.Count;
            for (int i = 0; i < n; i++)
            {
                View v = gorunusler[i];
                // A view that cannot go on this sheet is skipped with a warning. Its index i is
                // still used up, so its horizontal slot is left empty. Schedules are not viewports;
                // they are placed as schedule instances below.
                if (!(v is ViewSchedule) && !Viewport.CanAddViewToSheet(doc, sayfa.Id, v.Id))
                {
                    b.Uyarilar.Add($"\"{v.Name}\" yerleştirilemedi (zaten bir paftada olabilir).");
                    continue;
                }

                // Scale is set only when "olcek" is given and is at least 1, and never on
                // schedules. The cast truncates, so 50.7 becomes 50.
                if (b.SayiN("olcek") is double s && s >= 1 && !(v is ViewSchedule))
                    v.Scale = (int)s;

                // basitçe yan yana diz
                XYZ merkez = new XYZ(xmin + (xmax - xmin) * (i + 0.5) / n * 0.85 + (xmax - xmin) * 0.02,
                                     (ymin + ymax) / 2, 0);

                // The center computed above uses 85% of the width plus a 2% left margin. With a
                // width of 10 and n = 2, i = 0 lands at xmin + 2.325 and i = 1 at xmin + 6.575. Y
                // is always the vertical middle.
                if (v is ViewSchedule cizelge)
                {
                    ScheduleSheetInstance ssi = ScheduleSheetInstance.Create(doc, sayfa.Id, cizelge.Id, merkez);
                    yerlesenler.Add(new JNesne { ["gorunus"] = v.Name, ["id"] = Kimlik.Deger(ssi.Id) });
                }
                else
                {
                    Viewport vp = Viewport.Create(doc, sayfa.Id, v.Id, merkez);
                    yerlesenler.Add(new JNesne { ["gorunus"] = v.Name, ["id"] = Kimlik.Deger(vp.Id) });
                }
            }

            // antet is null when no title block was found, so "antet" is returned as null rather
            // than a name.
            return new JNesne
            {
                ["id"] = Kimlik.Deger(sayfa.Id),
                ["numara"] = sayfa.SheetNumber,
                ["ad"] = sayfa.Name,
                ["antet"] = antet != null ? TipTamAd(antet) : null,
                ["yerlesen"] = yerlesenler
            };
        }

        // =================================================================== //
        //  FLOORS & CEILINGS
        // ------------------------------------------------------------------- //

        static Element OlusturDosemeVeyaTavan(Baglam b, bool tavan, CurveLoop dongu, Level seviye, double? ofset)
        {
            // Each branch assigns e, which is why the null-forgiving return at the end is used.
            Element? e;
            if (tavan)
            {
                // The ceiling type is resolved by the "tip" name, constrained by category, class
                // and type group.
                ElementType tip = b.Tip(b.Metin("tip"), BuiltInCategory.OST_Ceilings, typeof(CeilingType), ElementTypeGroup.CeilingType);
                e = Ceiling.Create(b.Doc, new List<CurveLoop> { dongu }, tip.Id, seviye.Id);
                // The offset is written to the height-above-level parameter exactly as received.
                // Unlike the sill height in OlusturKapiPencere, no b.Ic conversion is applied
                // here.
                if (ofset != null) ParametreYaz(e, BuiltInParameter.CEILING_HEIGHTABOVELEVEL_PARAM, ofset.Value);
            }
            else
            {
                ElementType tip = b.Tip(b.Metin("tip"), BuiltInCategory.OST_Floors, typeof(FloorType), ElementTypeGroup.FloorType);
                e = Floor.Create(b.Doc, new List<CurveLoop> { dongu }, tip.Id, seviye.Id);
                if (ofset != null) ParametreYaz(e, BuiltInParameter.FLOOR_HEIGHTABOVELEVEL_PARAM, ofset.Value);
                // The floor is marked structural only when "tasiyici" is true (default false). If
                // the parameter is missing, the null-conditional skips the Set.
                if (b.Mantik("tasiyici", false))
                    e.get_Parameter(BuiltInParameter.FLOOR_PARAM_IS_STRUCTURAL)?.Set(1);
            }
            // Regenerate runs so that the returned element's geometry and parameters are current
            // for the caller's summary.
            b.Doc.Regenerate();
            return e!;
        }

        // =================================================================== //
        //  ROOFS
        // ------------------------------------------------------------------- //

        static FootPrintRoof OlusturCati(Baglam b, CurveLoop dongu, Level seviye, RoofType tip,
            double egim, List<int> kenarlar, double? ofset)
        {
            // The loop's curves are copied in order, and that order decides which footprint edge
            // gets which index below.
            CurveArray profil = new CurveArray();
            foreach (Curve c in dongu) profil.Append(c);

            ModelCurveArray mcerceve;
            // NewFootPrintRoof returns one model curve per footprint edge through mcerceve. Slopes
            // are set on those curves, not on the input curves.
            FootPrintRoof cati = b.Doc.Create.NewFootPrintRoof(profil, seviye, tip, out mcerceve);

            int idx = 0;
            foreach (ModelCurve mc in mcerceve)
            {
                // An edge slopes only when egim > 0. An empty kenarlar list makes every edge
                // slope; otherwise only the listed indices do. With egim = 0, every edge is set to
                // not define a slope.
                bool egimli = egim > 0 && (kenarlar.Count == 0 || kenarlar.Contains(idx));
                cati.set_DefinesSlope(mc, egimli);
                if (egimli)
                    cati.set_SlopeAngle(mc, Math.Tan(Baglam.Rad(egim)));
                idx++;
            }
            if (ofset != null)
                ParametreYaz(cati, BuiltInParameter.ROOF_LEVEL_OFFSET_PARAM, ofset.Value);
            return cati;
        }

        // =================================================================== //
        //  WALL-HOSTED ELEMENTS (doors, windows)
        // ------------------------------------------------------------------- //

        static FamilyInstance OlusturKapiPencere(Baglam b, BuiltInCategory kat, XYZ p, Wall duvar, Level seviye)
        {
            // The door or window type is resolved by name within the given category.
            FamilySymbol tip = b.AileTipi(b.Metin("tip"), kat);
            // The instance is hosted in the wall at point p on the given level and is always
            // non-structural.
            FamilyInstance fi = b.Doc.Create.NewFamilyInstance(p, tip, duvar, seviye, StructuralType.NonStructural);
            // Sill height is written only when "parapet" is given. It passes through b.Ic first,
            // unlike the offsets elsewhere in this class.
            if (b.SayiN("parapet") is double y)
                ParametreYaz(fi, BuiltInParameter.INSTANCE_SILL_HEIGHT_PARAM, b.Ic(y));
            // Both flips are optional and default to false; facing is flipped before hand.
            if (b.Mantik("yuzu_cevir", false)) fi.flipFacing();
            if (b.Mantik("eli_cevir", false)) fi.flipHand();
            return fi;
        }

        // =================================================================== //
        //  GENERIC ELEMENTS
        // ------------------------------------------------------------------- //

        static List<ElementId> OlusturOgeleri(Baglam b, BuiltInCategory? kat, List<XYZ> noktalar, XYZ? bitis,
            Level seviye, Element? host, double? ofset, double donus)
        {
            // kat may be null, in which case type lookup is left to AileTipi without a category
            // constraint.
            FamilySymbol tip = b.AileTipi(b.Metin("tip"), kat);
            // The family's placement type decides which creation overload the switch below uses.
            FamilyPlacementType yerlesim = tip.Family.FamilyPlacementType;
            // Structural columns become Column, structural framing becomes Beam, and every other
            // category is NonStructural.
            StructuralType yapi = Kimlik.Kategori(tip.Category) == BuiltInCategory.OST_StructuralColumns ? StructuralType.Column
                : Kimlik.Kategori(tip.Category) == BuiltInCategory.OST_StructuralFraming ? StructuralType.Beam
                : StructuralType.NonStructural;

            List<ElementId> ids = new List<ElementId>();
            // One instance is created per point, and ids are returned in the same order as the
            // points.
            foreach (XYZ p in noktalar)
            {
                FamilyInstance fi;
                switch (yerlesim)
                {
                    case FamilyPlacementType.CurveBased:
                    case FamilyPlacementType.CurveBasedDetail:
                        // Every point gets a line from itself to the same bitis point. A missing
                        // bitis throws before the first instance, but a throw later in the loop
                        // leaves earlier instances in place as far as this method goes.
                        if (bitis == null) throw new AracHatasi("Bu aile çizgi tabanlı; `bitis` noktası gerekli.");
                        fi = b.Doc.Create.NewFamilyInstance(Line.CreateBound(p, bitis), tip, seviye, yapi);
                        break;
                    case FamilyPlacementType.ViewBased:
                        // View-based families are placed in the active view.
                        fi = b.Doc.Create.NewFamilyInstance(p, tip, b.UiDoc.ActiveView);
                        break;
                    case FamilyPlacementType.Adaptive:
                        // An adaptive instance is made with its own placement points, then moved so
                        // that its first placement point lands on the point.
                        fi = AdaptiveComponentInstanceUtils.CreateAdaptiveComponentInstance(b.Doc, tip);
                        // Only the first placement point is used. For example, with that point at
                        // (1,0,0) and p at (5,2,0), the instance is translated by (4,2,0).
                        var ilkNokta = (ReferencePoint)b.Doc.GetElement(AdaptiveComponentInstanceUtils.GetInstancePlacementPointElementRefIds(fi)[0]);
                        AdaptiveComponentInstanceUtils.MoveAdaptiveComponentInstance(fi, Transform.CreateTranslation(p - ilkNokta.Position), false);
                        break;
                    case FamilyPlacementType.OneLevelBasedHosted:
                        // One-level hosted families cannot be placed without a host, so a missing
                        // host throws.
                        if (host == null) throw new AracHatasi("Bu aile bir ev sahibi (duvar/tavan/döşeme) ister; `host` id'si ver.");
                        fi = b.Doc.Create.NewFamilyInstance(p, tip, host, seviye, yapi);
                        break;
                    case FamilyPlacementType.WorkPlaneBased:
                        // Without a host, a work-plane family is placed on the level's plane, with
                        // X as its reference direction.
                        fi = host != null ? b.Doc.Create.NewFamilyInstance(p, tip, host, seviye, yapi)
                            : b.Doc.Create.NewFamilyInstance(seviye.GetPlaneReference(), p, XYZ.BasisX, tip);
                        break;
                    default:
                        // Any other placement type uses the host when one is given, otherwise the
                        // level.
                        fi = host != null ? b.Doc.Create.NewFamilyInstance(p, tip, host, seviye, yapi)
                            : b.Doc.Create.NewFamilyInstance(p, tip, seviye, yapi);
                        break;
                }

                if (ofset != null)
                {
                    // The elevation parameter is tried first, then the free host offset. If
                    // neither exists or the one found is read-only, the offset is silently
                    // skipped.
                    Parameter? pr = fi.get_Parameter(BuiltInParameter.INSTANCE_ELEVATION_PARAM)
                                 ?? fi.get_Parameter(BuiltInParameter.INSTANCE_FREE_HOST_OFFSET_PARAM);
                    if (pr != null && !pr.IsReadOnly) pr.Set(ofset.Value);
                }
                // Rotation is applied only for a non-negligible angle. It turns about a vertical
                // axis through the instance's own point p.
                if (Math.Abs(donus) > 1e-9)
                    ElementTransformUtils.RotateElement(b.Doc, fi.Id,
                        Line.CreateBound(p, p + XYZ.BasisZ), Baglam.Rad(donus));

                ids.Add(fi.Id);
            }
            return ids;
        }

        /// <summary>Oluşturulan elemanın özeti.</summary>
        static object OgeOzeti(Baglam b, ElementId id)
        {
            // Returns whatever b.Ozet produces for the element with this id.
            return b.Ozet(b.Doc.GetElement(id));
        }

        // =================================================================== //
        //  CURVES (model / detail)
        // ------------------------------------------------------------------- //

        static XYZ Duzlestir(XYZ p, bool detay, double z) => new XYZ(p.X, p.Y, detay ? z : p.Z);

        /// <summary>Noktalardan eğri dizisi oluşturur. <c>detay</c> ise DetailCurve, yoksa ModelCurve.</summary>
        static List<ElementId> OlusturEgriler(Baglam b, List<XYZ> noktalar, View? gorunus, double z, bool detay)
        {
            // Model curves need a sketch plane, so a horizontal plane at height z is created
            // first. Detail curves are drawn in the view instead and need none.
            SketchPlane? sp = detay ? null : SketchPlane.Create(b.Doc, Plane.CreateByNormalAndOrigin(XYZ.BasisZ, new XYZ(0, 0, z)));
            List<ElementId> ids = new List<ElementId>();
            // Curves join consecutive points, so n points give at most n - 1 curves. Fewer than
            // two points return an empty list.
            for (int i = 0; i + 1 < noktalar.Count; i++)
            {
                XYZ p1 = noktalar[i];
                // For model curves, the end point takes the start point's Z, so every segment is
                // horizontal. Detail curves keep both points as given.
                XYZ p2 = detay ? noktalar[i + 1] : new XYZ(noktalar[i + 1].X, noktalar[i + 1].Y, p1.Z);
                // Segments shorter than 1e-3 are skipped because Line.CreateBound rejects curves
                // that are too short.
                if (p1.DistanceTo(p2) < 1e-3) continue;

                Line cizgi = Line.CreateBound(p1, p2);
                // When a segment starts off the current plane's height, a new plane is created at
                // its own Z. That plane stays in use for the segments that follow at that height.
                if (!detay && Math.Abs(p1.Z - sp!.GetPlane().Origin.Z) > 1e-6)
                    sp = SketchPlane.Create(b.Doc, Plane.CreateByNormalAndOrigin(XYZ.BasisZ, new XYZ(0, 0, p1.Z)));

                // The detail branch relies on gorunus being non-null; the caller must pass a view
                // when detay is true.
                ids.Add(detay
                    ? b.Doc.Create.NewDetailCurve(gorunus!, cizgi).Id
                    : b.Doc.Create.NewModelCurve(cizgi, sp!).Id);
            }
            return ids;
        }

        // =================================================================== //
        //  LEVELS
        // ------------------------------------------------------------------- //

        /// <summary>Eleman verilen seviyede mi (duvarlarda taban kısıtı da sayılır).</summary>
        static bool SeviyedeMi(Level l, Element e)
        {
            // A direct LevelId match is checked first.
            if (e.LevelId == l.Id) return true;
            // Walls are also matched through their base constraint. Elements without that
            // parameter yield null, which never equals the level id, so they return false.
            return e.get_Parameter(BuiltInParameter.WALL_BASE_CONSTRAINT)?.AsElementId() == l.Id;
        }

        // =================================================================== //
        //  CATALOG
        // ------------------------------------------------------------------- //

        /// <summary>Arama metni yoksa ya da ad onu içeriyorsa true.</summary>
        static bool AdUyar(string? ara, string? ad)
        {
            // A null search term matches everything.
            if (ara == null) return true;
            // The match is ordinal and case-insensitive. A null name counts as empty, so it
            // matches only an empty search term, since IndexOf("") is 0.
            return (ad ?? "").IndexOf(ara, StringComparison.OrdinalIgnoreCase) >= 0;
        }

        static bool MalzemeUyar(string? ara, Material x) => AdUyar(ara, x.Name);

        /// <summary>
        /// Types are matched against their full name from TipTamAd, not just the type name.
        /// </summary>
        static bool TipUyar(string? ara, ElementType t) => AdUyar(ara, TipTamAd(t));

        internal static object TipOzeti(Baglam b, ElementType t)
        {
            // Every summary gets id and tam_ad. The checks below are exclusive, and WallType is
            // tested before the HostObjAttributes base class so that walls report width and kind.
            JNesne o = new JNesne { ["id"] = Kimlik.Deger(t.Id), ["tam_ad"] = TipTamAd(t) };

            // duvar / tavan / döşeme / çatı kalınlığı
            if (t is WallType wt) { o["kalinlik"] = b.Dis(wt.Width); o["tur"] = wt.Kind.ToString(); }
            else if (t is HostObjAttributes h && h.GetCompoundStructure() is CompoundStructure cs) o["kalinlik"] = b.Dis(cs.GetWidth());
            else if (t is ViewFamilyType vft) o["gorunus_ailesi"] = vft.ViewFamily.ToString();
            else if (t is FamilySymbol fs)
            {
                // The first non-null width among the generic, furniture and casework parameters is
                // used; height follows the same order.
                Parameter? wid = fs.get_Parameter(BuiltInParameter.GENERIC_WIDTH) ?? fs.get_Parameter(BuiltInParameter.FURNITURE_WIDTH) ?? fs.get_Parameter(BuiltInParameter.CASEWORK_WIDTH);
                Parameter? hei = fs.get_Parameter(BuiltInParameter.GENERIC_HEIGHT) ?? fs.get_Parameter(BuiltInParameter.FURNITURE_HEIGHT) ?? fs.get_Parameter(BuiltInParameter.CASEWORK_HEIGHT);
                // Width and height are added only when the parameter has a value stored as a
                // double.
                if (wid != null && wid.HasValue && wid.StorageType == StorageType.Double) o["genislik"] = b.Dis(wid.AsDouble());
                if (hei != null && hei.HasValue && hei.StorageType == StorageType.Double) o["yukseklik"] = b.Dis(hei.AsDouble());
                // The placement type is reported as a string, or null when the symbol has no
                // family.
                o["yerlesim"] = fs.Family?.FamilyPlacementType.ToString();
            }
            return o;
        }

        // =================================================================== //
        //  QUERY
        // ------------------------------------------------------------------- //

        /// <summary>Gruplama anahtarına göre elemanın grup adı.</summary>
        static string GrupAnahtari(Document doc, Element e, string? grupla)
        {
            // "yok" puts everything in one group, "tip" groups by type name and "seviye" by level
            // name. Any other key is treated as a parameter name.
            switch (grupla)
            {
                case "yok": return "hepsi";
                case "tip": return ElemanTipi(doc, e);
                case "seviye": return ElemanSeviyeAdi(doc, e) ?? "(seviyesiz)";
                default:
                    Parameter? p = ParametreBul(e, grupla, false);
                    // Elements without a readable value for that parameter fall into the "(boş)"
                    // group.
                    return ParametreDegeri(doc, p) ?? "(boş)";
            }
        }

        static bool SeviyesiEsit(Document doc, Element e, string? sev)
        {
            // Level names are compared with case-sensitive string equality.
            return ElemanSeviyeAdi(doc, e) == sev;
        }

        /// <summary>Bir elemanın satır özeti: kimlik, tip/ad, seviye, ölçüler ve istenen parametreler.</summary>
        static object ElemanSatiri(Baglam b, Document doc, Element e, List<string> parametreler)
        {
            JNesne o = new JNesne { ["id"] = Kimlik.Deger(e.Id) };
            // Rooms are described by number and name instead of a type name.
            if (e is Room mekan)
            {
                o["numara"] = mekan.Number;
                o["ad"] = mekan.Name;
            }
            else
            {
                o["tip"] = ElemanTipi(doc, e);
            }
            o["seviye"] = ElemanSeviyeAdi(doc, e);

            // Area, volume and length are each added only when the element yields a value,
            // converted for output through b.
            if (ElemanAlani(e) is double alan) o["alan"] = b.AlanDis(alan);
            if (ElemanHacmi(e) is double hacim) o["hacim"] = b.HacimDis(hacim);
            if (ElemanUzunlugu(e) is double uzunluk) o["uzunluk"] = b.Dis(uzunluk);

            foreach (string ad in parametreler)
            {
                Parameter? p = ParametreBul(e, ad, false);
                if (p == null)
                {
                    // A parameter missing on the instance is looked up on its type element.
                    Element? t = doc.GetElement(e.GetTypeId());
                    p = t != null ? ParametreBul(t, ad, false) : null;
                }
                // The key is always written for each requested name, even when neither the
                // instance nor its type has the parameter.
                o[ad] = ParametreDegeri(doc, p);
            }
            return o;
        }
    }
}

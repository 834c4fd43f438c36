// Stand-in of the Revit API (Revit, the host CAD program, is not rebuilt): the in-memory document,
// its collector, transactions with snapshot rollback and an undo stack, failures and deletion.
using Autodesk.Revit.DB.Architecture;

namespace Autodesk.Revit.DB
{
    public partial class Document
    {
        internal readonly Dictionary<long, Element> Elemanlar = new();
        internal long sonrakiId = 1000;
        internal Transaction islem;
        internal readonly Stack<(string Ad, Durum Once, Durum Sonra)> geriAl = new();
        internal readonly Stack<(string Ad, Durum Once, Durum Sonra)> yinele = new();
        internal string baslik = "Project1";
        private readonly Units birimler = new(UnitSystem.Metric);

        internal Document(Autodesk.Revit.ApplicationServices.Application app) { Application = app; Create = new Autodesk.Revit.Creation.Document(this); }

        public Autodesk.Revit.ApplicationServices.Application Application { get; }
        public Autodesk.Revit.Creation.Document Create { get; }
        public string PathName { get; internal set; } = "";
        public string Title => PathName.Length > 0 ? Path.GetFileNameWithoutExtension(PathName) : baslik;
        /// <summary>
        /// Fixed at false in this stub, as are IsWorkshared and IsReadOnly, unlike Revit, where
        /// they follow the open document.
        /// </summary>
        public bool IsFamilyDocument => false;
        public bool IsWorkshared => false;
        public bool IsReadOnly => false;
        public bool IsModifiable => islem != null;
        public bool IsModified { get; internal set; }
        public Settings Settings { get; } = new Settings();
        public ProjectInfo ProjectInformation => Elemanlar.Values.OfType<ProjectInfo>().FirstOrDefault();
        /// <summary>
        /// Always the same metric Units object here, unlike Revit, where a document's units can be
        /// changed with SetUnits.
        /// </summary>
        public Units GetUnits() => birimler;
        public Element GetElement(ElementId id) => id != null && Elemanlar.TryGetValue(id.Value, out var e) ? e : null;
        public Element GetElement(Reference r) => r == null ? null : GetElement(r.ElementId);
        /// <summary>
        /// This stub only checks for an open transaction and sets IsModified. Unlike Revit, no
        /// geometry or dependent values are recomputed.
        /// </summary>
        public void Regenerate() => DegisiklikKontrol();

        internal void DegisiklikKontrol()
        {
            if (islem == null)
                throw new Autodesk.Revit.Exceptions.ModificationOutsideTransactionException("Attempt to modify the model outside of transaction.");
            IsModified = true;
        }

        internal T Ekle<T>(T e) where T : Element
        {
            DegisiklikKontrol();
            e.id = new ElementId(sonrakiId++);
            e.belge = this;
            Elemanlar[e.id.Value] = e;
            return e;
        }

        // ---- snapshots for rollback and undo ----
        internal sealed class Durum
        {
            public Dictionary<long, Element> Elemanlar;
            public long SonrakiId;
        }
        internal Durum Yakala() => new() { Elemanlar = Elemanlar.ToDictionary(k => k.Key, k => k.Value.Kopya()), SonrakiId = sonrakiId };
        internal void Geri(Durum d)
        {
            Elemanlar.Clear();
            foreach (var k in d.Elemanlar) Elemanlar[k.Key] = k.Value.Kopya();
            sonrakiId = d.SonrakiId;
        }
        /// <summary>Undo (or redo) of the last committed transaction, as the Undo/Redo commands do.</summary>
        internal bool GeriAl(bool ileri)
        {
            var kaynak = ileri ? yinele : geriAl;
            if (islem != null || kaynak.Count == 0) return false;
            var kayit = kaynak.Pop();
            Geri(ileri ? kayit.Sonra : kayit.Once);
            (ileri ? geriAl : yinele).Push(kayit);
            return true;
        }

        // ---- deletion ----
        public ICollection<ElementId> Delete(ElementId id) => Delete(new List<ElementId> { id });
        public ICollection<ElementId> Delete(ICollection<ElementId> ids)
        {
            DegisiklikKontrol();
            var silinen = new HashSet<long>();
            foreach (var id in ids)
            {
                if (!Elemanlar.ContainsKey(id.Value))
                    throw new Autodesk.Revit.Exceptions.ArgumentException("The element " + id + " does not exist in the document.");
                silinen.Add(id.Value);
            }
            // Elements that hang on a deleted one (instances of a type, inserts of a host, view-owned
            // elements, elements on a level) go with it.
            bool degisti = true;
            while (degisti)
            {
                degisti = false;
                foreach (var e in Elemanlar.Values)
                    if (!silinen.Contains(e.id.Value) && e.Bagli().Any(silinen.Contains)) { silinen.Add(e.id.Value); degisti = true; }
            }
            foreach (long s in silinen) Elemanlar.Remove(s);
            return silinen.Select(s => new ElementId(s)).ToList();
        }

        // ---- defaults ----
        public ElementId GetDefaultElementTypeId(ElementTypeGroup g)
        {
            Type t = g switch
            {
                ElementTypeGroup.WallType => typeof(WallType), ElementTypeGroup.FloorType => typeof(FloorType),
                ElementTypeGroup.CeilingType => typeof(CeilingType), ElementTypeGroup.RoofType => typeof(RoofType),
                ElementTypeGroup.TextNoteType => typeof(TextNoteType), _ => null,
            };
            // This stub takes the element of the group's type with the lowest id, unlike Revit,
            // which keeps a chosen default type for each group.
            return Elemanlar.Values.Where(e => t != null && t.IsInstanceOfType(e)).OrderBy(e => e.id.Value).FirstOrDefault()?.Id ?? ElementId.InvalidElementId;
        }
        public ElementId GetDefaultFamilyTypeId(ElementId categoryId) =>
            Elemanlar.Values.OfType<FamilySymbol>().Where(s => (long)s.kat == categoryId.Value).OrderBy(s => s.id.Value).FirstOrDefault()?.Id ?? ElementId.InvalidElementId;

        // ---- materials on faces ----
        public void Paint(ElementId elementId, Face face, ElementId materialId)
        {
            DegisiklikKontrol();
            var e = GetElement(elementId);
            if (e == null || face?.Reference?.ElementId != elementId || GetElement(materialId) is not Material)
                throw new Autodesk.Revit.Exceptions.ArgumentException("The face cannot be painted.");
            e.boyalar[face.Sira] = materialId.Value;
        }
        public bool IsPainted(ElementId elementId, Face face) => GetElement(elementId)?.boyalar.ContainsKey(face.Sira) == true;

        // ---- warnings computed from the model ----
        public IList<FailureMessage> GetWarnings()
        {
            var l = new List<FailureMessage>();
            var duvarlar = Elemanlar.Values.OfType<Wall>().OrderBy(w => w.id.Value).ToList();
            for (int i = 0; i < duvarlar.Count; i++)
                for (int j = i + 1; j < duvarlar.Count; j++)
                    if (duvarlar[i].seviyeId == duvarlar[j].seviyeId && Wall.Ortusur(duvarlar[i].EgriAl(), duvarlar[j].EgriAl()))
                        l.Add(new FailureMessage("Highlighted walls overlap. One of them may be ignored when Revit finds room boundaries. Use Cut Geometry to embed one wall within the other.",
                            new[] { duvarlar[i].Id, duvarlar[j].Id }));
            var ornekler = Elemanlar.Values.OfType<FamilyInstance>().Where(f => f.konum is LocationPoint).OrderBy(f => f.id.Value).ToList();
            for (int i = 0; i < ornekler.Count; i++)
                for (int j = i + 1; j < ornekler.Count; j++)
                    if (ornekler[i].tipId == ornekler[j].tipId && ((LocationPoint)ornekler[i].konum).Nokta.IsAlmostEqualTo(((LocationPoint)ornekler[j].konum).Nokta, 1e-6))
                        l.Add(new FailureMessage("There are identical instances in the same place. This will result in double counting in schedules.",
                            new[] { ornekler[i].Id, ornekler[j].Id }));
            foreach (var r in Elemanlar.Values.OfType<Room>().OrderBy(r => r.id.Value))
                if (r.konum != null && r.Area <= 0)
                    l.Add(new FailureMessage("Room is not in a properly enclosed region", new[] { r.Id }));
            return l;
        }
    }

    public enum ElementTypeGroup { WallType, FloorType, CeilingType, RoofType, TextNoteType }

    public enum FailureSeverity { None, Warning, Error, DocumentCorruption }

    public class FailureMessage
    {
        private readonly string metin;
        private readonly List<ElementId> elemanlar;
        internal FailureMessage(string metin, IEnumerable<ElementId> elemanlar) { this.metin = metin; this.elemanlar = elemanlar.ToList(); }
        public string GetDescriptionText() => metin;
        /// <summary>
        /// Always Warning in this stub, unlike Revit, where a failure can also be an error, so
        /// DeleteAllWarnings here removes every message.
        /// </summary>
        public FailureSeverity GetSeverity() => FailureSeverity.Warning;
        public ICollection<ElementId> GetFailingElements() => elemanlar.Take(1).ToList();
        public ICollection<ElementId> GetAdditionalElements() => elemanlar.Skip(1).ToList();
        internal string Anahtar => metin + string.Join(",", elemanlar);
    }

    public class FailureMessageAccessor
    {
        internal readonly FailureMessage Mesaj;
        internal FailureMessageAccessor(FailureMessage m) { Mesaj = m; }
        public string GetDescriptionText() => Mesaj.GetDescriptionText();
        public FailureSeverity GetSeverity() => Mesaj.GetSeverity();
        public ICollection<ElementId> GetFailingElementIds() => Mesaj.GetFailingElements();
    }

    public class FailuresAccessor
    {
        private readonly List<FailureMessageAccessor> mesajlar;
        internal FailuresAccessor(IEnumerable<FailureMessage> m) { mesajlar = m.Select(x => new FailureMessageAccessor(x)).ToList(); }
        public IList<FailureMessageAccessor> GetFailureMessages() => mesajlar.ToList();
        public void DeleteWarning(FailureMessageAccessor m) => mesajlar.Remove(m);
        public void DeleteAllWarnings() => mesajlar.RemoveAll(m => m.GetSeverity() == FailureSeverity.Warning);
    }

    public enum FailureProcessingResult { Continue, ProceedWithCommit, WaitForUserInput, ProceedWithRollBack }

    public interface IFailuresPreprocessor
    {
        FailureProcessingResult PreprocessFailures(FailuresAccessor failuresAccessor);
    }

    public class FailureHandlingOptions
    {
        internal IFailuresPreprocessor Onisleyici;
        internal bool TemizleGeriAlinca;
        public FailureHandlingOptions SetFailuresPreprocessor(IFailuresPreprocessor p) { Onisleyici = p; return this; }
        /// <summary>
        /// The flag is stored, but neither Commit nor RollBack in this stub reads it, unlike Revit,
        /// where it clears the failures after a rollback.
        /// </summary>
        public FailureHandlingOptions SetClearAfterRollback(bool v) { TemizleGeriAlinca = v; return this; }
        /// <summary>
        /// Ignored in this stub, unlike Revit, where it decides whether failures are handled
        /// modally.
        /// </summary>
        public FailureHandlingOptions SetForcedModalHandling(bool v) => this;
    }

    public enum TransactionStatus { Uninitialized, Started, RolledBack, Committed, Pending, Error }

    public class Transaction : IDisposable
    {
        private readonly Document doc;
        private Document.Durum once;
        private HashSet<string> oncekiUyarilar;
        private FailureHandlingOptions secenekler = new();
        private TransactionStatus durum = TransactionStatus.Uninitialized;
        public Transaction(Document doc, string name) { this.doc = doc; Name = name; }
        public Transaction(Document doc) : this(doc, "") { }
        public string Name { get; set; }
        public bool HasStarted() => durum != TransactionStatus.Uninitialized;
        public bool HasEnded() => durum == TransactionStatus.Committed || durum == TransactionStatus.RolledBack;
        public TransactionStatus GetStatus() => durum;
        public FailureHandlingOptions GetFailureHandlingOptions() => secenekler;
        public void SetFailureHandlingOptions(FailureHandlingOptions o) => secenekler = o;
        public TransactionStatus Start()
        {
            if (doc.islem != null) throw new Autodesk.Revit.Exceptions.InvalidOperationException("Another transaction is already open in the document.");
            if (string.IsNullOrEmpty(Name)) throw new Autodesk.Revit.Exceptions.InvalidOperationException("The transaction has no name.");
            once = doc.Yakala();
            oncekiUyarilar = doc.GetWarnings().Select(w => w.Anahtar).ToHashSet();
            doc.islem = this;
            return durum = TransactionStatus.Started;
        }
        public TransactionStatus Start(string name) { Name = name; return Start(); }
        public TransactionStatus Commit()
        {
            if (durum != TransactionStatus.Started) throw new Autodesk.Revit.Exceptions.InvalidOperationException("The transaction has not been started.");
            var yeni = doc.GetWarnings().Where(w => !oncekiUyarilar.Contains(w.Anahtar)).ToList();
            // Only warnings that are new since Start reach the preprocessor, and only
            // ProceedWithRollBack changes the outcome. Deleting warnings through the accessor has
            // no effect. Without a preprocessor, new warnings are passed over without notice,
            // where Revit would show them to the user.
            if (yeni.Count > 0 && secenekler.Onisleyici != null &&
                secenekler.Onisleyici.PreprocessFailures(new FailuresAccessor(yeni)) == FailureProcessingResult.ProceedWithRollBack)
                return RollBack();
            doc.islem = null;
            doc.geriAl.Push((Name, once, doc.Yakala()));
            doc.yinele.Clear();
            return durum = TransactionStatus.Committed;
        }
        public TransactionStatus RollBack()
        {
            if (durum != TransactionStatus.Started) throw new Autodesk.Revit.Exceptions.InvalidOperationException("The transaction has not been started.");
            doc.Geri(once);
            doc.islem = null;
            return durum = TransactionStatus.RolledBack;
        }
        public void Dispose()
        {
            if (durum == TransactionStatus.Started) RollBack();
        }
    }

    public class FilteredElementCollector : IEnumerable<Element>
    {
        private IEnumerable<Element> kume;
        public FilteredElementCollector(Document doc)
        {
            kume = doc.Elemanlar.Values.OrderBy(e => e.id.Value).ToList();
        }
        public FilteredElementCollector(Document doc, ElementId viewId)
        {
            var v = doc.GetElement(viewId) as View ?? throw new Autodesk.Revit.Exceptions.ArgumentException("viewId is not a view.");
            // Elements visible in a view: its own view-specific elements, and model elements that are
            // not hidden in it (plan views show what stands on their level or on none).
            kume = doc.Elemanlar.Values.OrderBy(e => e.id.Value).Where(e => !(e is ElementType) && !(e is View) && !e.IsHidden(v)
                && (e.gorunusId == viewId || (e.gorunusId == ElementId.InvalidElementId && e.Category != null
                    && (v is not ViewPlan p || e.seviyeId == ElementId.InvalidElementId || e.seviyeId == p.seviyeId || e is Grid || e is Level))))
                .ToList();
        }
        private FilteredElementCollector Suz(Func<Element, bool> f) { kume = kume.Where(f).ToList(); return this; }
        public FilteredElementCollector OfClass(Type t) => Suz(t.IsInstanceOfType);
        public FilteredElementCollector OfCategory(BuiltInCategory c) => Suz(e => e.kat == c);
        public FilteredElementCollector OfCategoryId(ElementId id) => Suz(e => (long)e.kat == id.Value);
        public FilteredElementCollector WhereElementIsElementType() => Suz(e => e is ElementType);
        public FilteredElementCollector WhereElementIsNotElementType() => Suz(e => e is not ElementType);
        public FilteredElementCollector Excluding(ICollection<ElementId> ids) => Suz(e => !ids.Contains(e.Id));
        public int GetElementCount() => kume.Count();
        public Element FirstElement() => kume.FirstOrDefault();
        /// <summary>
        /// Gives null when nothing matches, unlike Revit, which gives ElementId.InvalidElementId.
        /// </summary>
        public ElementId FirstElementId() => FirstElement()?.Id;
        public ICollection<ElementId> ToElementIds() => kume.Select(e => e.Id).ToList();
        public IList<Element> ToElements() => kume.ToList();
        public IEnumerator<Element> GetEnumerator() => kume.GetEnumerator();
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();
    }
}

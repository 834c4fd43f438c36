// Stand-in of the Revit API UI (Revit, the host CAD program, is not rebuilt): UI application and
// document, ribbon and dockable panes kept as records, external events run on one API thread.
using System.Collections.Concurrent;
using Autodesk.Revit.DB;

namespace Autodesk.Revit.UI
{
    public enum Result { Cancelled = 1, Succeeded = 0, Failed = -1 }
    public enum PostableCommand { Undo, Redo }
    public enum DockPosition { Top, Left, Right, Bottom, Floating, Tabbed }
    public enum ExternalEventRequest { Accepted, Pending, Denied, TimedOut }

    public interface IExternalApplication { Result OnStartup(UIControlledApplication application); Result OnShutdown(UIControlledApplication application); }
    public interface IExternalCommand { Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements); }
    public interface IExternalCommandAvailability { bool IsCommandAvailable(UIApplication applicationData, CategorySet selectedCategories); }
    public interface IExternalEventHandler { void Execute(UIApplication app); string GetName(); }
    public interface IDockablePaneProvider { void SetupDockablePane(DockablePaneProviderData data); }

    public class ExternalCommandData { public UIApplication Application { get; set; } }

    public class RevitCommandId
    {
        internal PostableCommand Komut;
        public static RevitCommandId LookupPostableCommandId(PostableCommand c) => new RevitCommandId { Komut = c };
    }

    public class DockablePaneId { public DockablePaneId(Guid g) { Guid = g; } public Guid Guid { get; } }
    public class DockablePaneState { public DockPosition DockPosition { get; set; } }
    public class DockablePaneProviderData { public object FrameworkElement { get; set; } public DockablePaneState InitialState { get; set; } }
    public class DockablePane
    {
        internal DockablePane(string baslik) { Title = baslik; }
        public string Title { get; }
        public bool Gorunur { get; private set; }
        public void Show() => Gorunur = true;
        public void Hide() => Gorunur = false;
        public bool IsShown() => Gorunur;
    }

    public class PushButtonData
    {
        public PushButtonData(string name, string text, string assemblyName, string className) { Name = name; Text = text; AssemblyName = assemblyName; ClassName = className; }
        public string Name { get; } public string Text { get; } public string AssemblyName { get; } public string ClassName { get; }
        public string ToolTip { get; set; } public string LongDescription { get; set; } public string AvailabilityClassName { get; set; }
        public object LargeImage { get; set; } public object Image { get; set; }
    }
    public class RibbonItem { public string Name { get; internal set; } public PushButtonData Veri { get; internal set; } }
    public class PushButton : RibbonItem { }
    public class RibbonPanel
    {
        internal RibbonPanel(string sekme, string ad) { Sekme = sekme; Name = ad; }
        public string Sekme { get; }
        public string Name { get; }
        public List<RibbonItem> Ogeler { get; } = new();
        public RibbonItem AddItem(PushButtonData d) { var b = new PushButton { Name = d.Name, Veri = d }; Ogeler.Add(b); return b; }
    }

    /// <summary>What Revit hands an external application at startup; the host side records the ribbon and panes.</summary>
    public class UIControlledApplication
    {
        public UIControlledApplication(UIApplication uiApplication) { Uyg = uiApplication; }
        public UIApplication Uyg { get; }
        public Autodesk.Revit.ApplicationServices.ControlledApplication ControlledApplication { get; } = new();
        /// <summary>
        /// Always IntPtr.Zero in this stub, unlike Revit, which gives the handle of its main
        /// window, so dialogs parented on it get no owner here.
        /// </summary>
        public IntPtr MainWindowHandle => IntPtr.Zero;
        public List<string> Sekmeler { get; } = new();
        public List<RibbonPanel> Paneller { get; } = new();
        public event EventHandler<Autodesk.Revit.UI.Events.IdlingEventArgs> Idling { add => Uyg.Idling += value; remove => Uyg.Idling -= value; }
        public void CreateRibbonTab(string name)
        {
            if (Sekmeler.Contains(name)) throw new Autodesk.Revit.Exceptions.ArgumentException("The tab already exists: " + name);
            Sekmeler.Add(name);
        }
        public RibbonPanel CreateRibbonPanel(string tab, string name)
        {
            if (!Sekmeler.Contains(tab)) throw new Autodesk.Revit.Exceptions.ArgumentException("No tab named " + tab);
            var p = new RibbonPanel(tab, name);
            Paneller.Add(p);
            return p;
        }
        public void RegisterDockablePane(DockablePaneId id, string title, IDockablePaneProvider provider)
        {
            if (Uyg.Bolmeler.ContainsKey(id.Guid)) throw new Autodesk.Revit.Exceptions.InvalidOperationException("The pane is already registered.");
            var veri = new DockablePaneProviderData();
            // The provider fills the data, but this stub drops its FrameworkElement and
            // InitialState. Unlike Revit, no pane content or dock position is kept, only a title
            // and a shown flag.
            provider.SetupDockablePane(veri);
            Uyg.Bolmeler[id.Guid] = new DockablePane(title);
        }
    }

    public class UIApplication
    {
        public UIApplication(Autodesk.Revit.ApplicationServices.Application app) { Application = app; }
        public Autodesk.Revit.ApplicationServices.Application Application { get; }
        public UIDocument ActiveUIDocument { get; set; }
        public IntPtr MainWindowHandle => IntPtr.Zero;
        internal readonly Dictionary<Guid, DockablePane> Bolmeler = new();
        internal readonly ConcurrentQueue<RevitCommandId> Komutlar = new();
        public event EventHandler<Autodesk.Revit.UI.Events.IdlingEventArgs> Idling;
        public DockablePane GetDockablePane(DockablePaneId id) =>
            Bolmeler.TryGetValue(id.Guid, out var p) ? p : throw new Autodesk.Revit.Exceptions.InvalidOperationException("The pane is not registered.");
        /// <summary>Queued; the API thread runs it once the current handler returns.</summary>
        public void PostCommand(RevitCommandId id) => Komutlar.Enqueue(id);
        /// <summary>Opens the file, or takes the document already open from it, and makes it the active one.</summary>
        public UIDocument OpenAndActivateDocument(string fileName)
        {
            if (ActiveUIDocument?.Document.IsModifiable == true) throw new Autodesk.Revit.Exceptions.InvalidOperationException("The active document is modifiable.");
            var d = Application.OpenDocumentFile(fileName);
            if (ActiveUIDocument?.Document != d) ActiveUIDocument = new UIDocument(d);
            return ActiveUIDocument;
        }
        /// <summary>
        /// This stub ignores openOptions and detachAndPrompt, unlike Revit, which applies them. The
        /// model path is only turned into a user-visible path and opened as a plain file name.
        /// </summary>
        public UIDocument OpenAndActivateDocument(ModelPath modelPath, OpenOptions openOptions, bool detachAndPrompt) =>
            OpenAndActivateDocument(ModelPathUtils.ConvertModelPathToUserVisiblePath(modelPath));
        internal void BostaOl() => Idling?.Invoke(this, new Autodesk.Revit.UI.Events.IdlingEventArgs());
    }

    public class UIDocument
    {
        public UIDocument(Document doc) { Document = doc; Selection = new Autodesk.Revit.UI.Selection.Selection(this); }
        public Document Document { get; }
        public Autodesk.Revit.UI.Selection.Selection Selection { get; }
        private ElementId aktif = ElementId.InvalidElementId;
        internal View istenen;
        public View ActiveView
        {
            get => Document.GetElement(aktif) as View ?? Document.Elemanlar.Values.OfType<ViewPlan>().OrderBy(v => v.id.Value).FirstOrDefault();
            set => aktif = value?.Id ?? ElementId.InvalidElementId;
        }
        /// <summary>Takes effect after the current handler returns, on the API thread.</summary>
        public void RequestViewChange(View v)
        {
            if (v == null || v.Document != Document) throw new Autodesk.Revit.Exceptions.ArgumentException("The view is not in this document.");
            istenen = v;
        }
        internal void IstekleriUygula() { if (istenen != null) { ActiveView = istenen; istenen = null; } }
        public void ShowElements(ICollection<ElementId> ids)
        {
            // This stub only checks the ids. Unlike Revit, no view is switched, zoomed or
            // highlighted.
            if (ids.Count == 0 || ids.Any(i => Document.GetElement(i) == null)) throw new Autodesk.Revit.Exceptions.ArgumentException("No elements to show.");
        }
        public void ShowElements(ElementId id) => ShowElements(new List<ElementId> { id });
    }

    /// <summary>Runs handlers on the single API thread; when no request waits it raises Idling about five times a second.</summary>
    public class ExternalEvent : IDisposable
    {
        private static readonly BlockingCollection<ExternalEvent> istekler = new();
        private static Thread apiIsi;
        private static UIApplication uygulama;
        private readonly IExternalEventHandler isleyici;
        private int bekliyor;
        private ExternalEvent(IExternalEventHandler h) { isleyici = h; }

        /// <summary>Host side: starts the API thread for this UI application.</summary>
        public static void Baslat(UIApplication app)
        {
            uygulama = app;
            if (apiIsi != null) return;
            apiIsi = new Thread(Dongu) { IsBackground = true, Name = "Revit API" };
            apiIsi.Start();
        }
        /// <summary>Host side: runs an action on the API thread and waits for it.</summary>
        public static void ApiIleCalistir(Action is_)
        {
            var h = new Tek(is_);
            var olay = new ExternalEvent(h);
            olay.Raise();
            h.Bitti.Wait();
            if (h.Hata != null) throw h.Hata;
        }
        private sealed class Tek : IExternalEventHandler
        {
            private readonly Action a; public readonly ManualResetEventSlim Bitti = new(); public Exception Hata;
            public Tek(Action a) { this.a = a; }
            public void Execute(UIApplication app) { try { a(); } catch (Exception e) { Hata = e; } finally { Bitti.Set(); } }
            public string GetName() => "host";
        }
        private static void Dongu()
        {
            while (true)
            {
                if (istekler.TryTake(out var e, 200))
                {
                    Interlocked.Exchange(ref e.bekliyor, 0);
                    try { e.isleyici.Execute(uygulama); } catch (Exception) { }
                    // Requested view changes and posted commands are applied only here, after an
                    // external event handler. Unlike Revit, which applies them when any API
                    // context returns, they are not applied after an Idling callback or a command.
                    SonrakiIsler();
                }
                else
                {
                    try { uygulama?.BostaOl(); } catch (Exception) { }
                }
            }
        }
        private static void SonrakiIsler()
        {
            var ui = uygulama?.ActiveUIDocument;
            ui?.IstekleriUygula();
            while (uygulama != null && uygulama.Komutlar.TryDequeue(out var k))
                ui?.Document.GeriAl(k.Komut == PostableCommand.Redo);
        }
        public static ExternalEvent Create(IExternalEventHandler handler) => new ExternalEvent(handler ?? throw new Autodesk.Revit.Exceptions.ArgumentNullException("handler"));
        public ExternalEventRequest Raise()
        {
            if (Interlocked.Exchange(ref bekliyor, 1) == 1) return ExternalEventRequest.Pending;
            istekler.Add(this);
            return ExternalEventRequest.Accepted;
        }
        public bool IsPending => bekliyor == 1;
        public void Dispose() { }
    }
}

namespace Autodesk.Revit.UI.Selection
{
    public class Selection
    {
        private readonly UIDocument ui;
        private List<ElementId> secili = new();
        internal Selection(UIDocument ui) { this.ui = ui; }
        public ICollection<ElementId> GetElementIds() => secili.Where(i => ui.Document.GetElement(i) != null).ToList();
        public void SetElementIds(ICollection<ElementId> ids) => secili = ids.ToList();
    }
}

namespace Autodesk.Revit.UI.Events
{
    /// <summary>
    /// The body is empty in this stub, unlike Revit, where this has Idling raised again without
    /// delay. Here the loop still waits up to 200 ms for a request between Idling calls.
    /// </summary>
    public class IdlingEventArgs : EventArgs { public void SetRaiseWithoutDelay() { } }
}

namespace Autodesk.Revit.DB
{
    public class ElementSet : IEnumerable<Element>
    {
        private readonly List<Element> l = new();
        public void Insert(Element e) => l.Add(e);
        public int Size => l.Count;
        public IEnumerator<Element> GetEnumerator() => l.GetEnumerator();
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();
    }
    public class CategorySet : IEnumerable<Category>
    {
        private readonly List<Category> l = new();
        public void Insert(Category c) => l.Add(c);
        public IEnumerator<Category> GetEnumerator() => l.GetEnumerator();
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();
    }
}

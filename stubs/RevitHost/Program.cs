// Stand-in of the Revit host program (Revit is not rebuilt): it does what Revit does for the add-in
// and no more. It creates the UI application, calls Uygulama.OnStartup on the API thread, opens a
// project (the .rvt given as argument, else a new one from the built-in template) and makes it
// active, raises ApplicationInitialized, then runs until standard input closes or a line is typed,
// and calls OnShutdown.
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;

var uygulama = new Application();
var ui = new UIApplication(uygulama);
ExternalEvent.Baslat(ui);
var kontrollu = new UIControlledApplication(ui);
var eklenti = new RalnoRel.Uygulama();

ExternalEvent.ApiIleCalistir(() => eklenti.OnStartup(kontrollu));
ExternalEvent.ApiIleCalistir(() =>
{
    var belge = args.Length > 0 ? uygulama.OpenDocumentFile(args[0]) : uygulama.NewProjectDocument(UnitSystem.Metric);
    ui.ActiveUIDocument = new UIDocument(belge);
});
ExternalEvent.ApiIleCalistir(() => kontrollu.ControlledApplication.RaiseApplicationInitialized(uygulama));
Console.WriteLine("Revit stand-in: project \"" + ui.ActiveUIDocument.Document.Title + "\" is open; ribbon tabs: "
    + string.Join(", ", kontrollu.Sekmeler) + ". Press Enter (or close input) to shut down.");
Console.ReadLine();
ExternalEvent.ApiIleCalistir(() => eklenti.OnShutdown(kontrollu));

// Stand-in of the Revit API: placeholder, replaced by the real stand-in files.
namespace Autodesk.Revit.DB { }

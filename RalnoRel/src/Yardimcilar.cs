using System;
using System.Collections.Generic;
using Autodesk.Revit.DB;

namespace RalnoRel;

/// <summary>Revit birimlerinin sembolleri: "mm", "cm", "m", "ft", "mm²", "m²", "ft²", "mm³", "m³", "L", "°", "rad"...</summary>
public static class Birimler
{
    // Revit'in ForgeTypeId kimliğindeki kısa ad → okunur sembol
    private static readonly Dictionary<string, string> semboller = new()
    {
        ["millimeters"] = "mm", ["centimeters"] = "cm", ["decimeters"] = "dm", ["meters"] = "m",
        ["metersCentimeters"] = "m", ["feet"] = "ft", ["feetFractionalInches"] = "ft", ["inches"] = "in",
        ["fractionalInches"] = "in", ["usSurveyFeet"] = "ft",
        ["squareMillimeters"] = "mm²", ["squareCentimeters"] = "cm²", ["squareMeters"] = "m²",
        ["squareFeet"] = "ft²", ["squareInches"] = "in²", ["hectares"] = "ha", ["acres"] = "acre",
        ["cubicMillimeters"] = "mm³", ["cubicCentimeters"] = "cm³", ["cubicMeters"] = "m³",
        ["cubicFeet"] = "ft³", ["cubicInches"] = "in³", ["liters"] = "L", ["cubicYards"] = "yd³",
        ["degrees"] = "°", ["radians"] = "rad"
    };

    public static string Sembol(ForgeTypeId birim)
    {
        // A null unit becomes an empty id, which matches no entry and so returns an empty symbol.
        var kimlik = birim?.TypeId ?? "";
        // "autodesk.unit.unit:millimeters-1.0.1" → "millimeters"
        int bas = kimlik.IndexOf(':');
        int son = kimlik.LastIndexOf('-');
        // Without both a colon and a following dash, the whole id is used as the lookup key.
        var kisa = bas >= 0 && son > bas ? kimlik.Substring(bas + 1, son - bas - 1) : kimlik;
        // Units not in the table fall back to their short name, such as "millimeters" when it is
        // missing.
        return semboller.TryGetValue(kisa, out var s) ? s : kisa;
    }
}

/// <summary>Revit öğeleri için kimlik yardımcıları.</summary>
public static class Kimlik
{
    public static long Deger(ElementId id) => id.Value;
    public static ElementId Yap(long deger) => new ElementId(deger);

    /// <summary>Kategorinin yerleşik kategori değeri; kategori yoksa null.</summary>
    public static BuiltInCategory? Kategori(Category c) => c == null ? null : c.BuiltInCategory;
}

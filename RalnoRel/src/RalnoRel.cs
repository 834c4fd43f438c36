/*
 * Declares a message-only exception and a list holding items of any type.
 */
using System;
using System.Collections.Generic;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Electrical;
using Autodesk.Revit.DB.Structure;

namespace RalnoRel
{
    public class AracHatasi : Exception
    {
        public AracHatasi(string mesaj) : base(mesaj)
        {
        }
    }

    /// <summary>
    /// Callers must cast each item back from object.
    /// </summary>
    public class Icerik : List<object> 
    {
        public Icerik() { }
    }
}

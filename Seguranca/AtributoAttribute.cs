using System;

namespace Seguranca
{
    /// <summary>
    /// Marks a property of a library class as the table's key (IsPk, filled by the identity on
    /// InsertObj) or as a foreign key (IsFk, saved as NULL while it is 0).
    /// </summary>
    public class AtributoAttribute : Attribute
    {
        public bool IsPk { get; set; }
        public bool IsFk { get; set; }
    }
}

/*
 * Plain holder for a report template's code, description and date.
 */
using System;
using System.Web;

namespace Seguranca
{
    public class cRelatorios
    {
        public int CodModelo { get; set; }
        public string DesModelo { get; set; }
        public DateTime DatModelo { get; set; }
    }
}

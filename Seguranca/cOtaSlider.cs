/*
 * Lists the sliders of OtaSlider that are active and within their date window, for a requested
 * dstipo plus those with an empty dstipo.
 */
using System;
using System.Data;
using System.Data.SqlClient;

namespace Seguranca
{
    public class cOtaSlider : cGeradorSql
    {
        public cOtaSlider() : base("OtaSlider") { }
        public cOtaSlider(SqlTransaction ttransacao) : base("OtaSlider")
        {
            if (ttransacao != null)
            {
                this.trasacao = ttransacao;
                this.conexao = ttransacao.Connection;
            }
        }

        /// <summary>
        /// A null dstipo is treated as empty and its single quotes are doubled before being placed
        /// inside the SQL literal. For example, "home" returns rows typed 'home' and rows typed '',
        /// while null returns only the '' rows.
        /// </summary>
        public DataTable listaSliders(string dstipo)
        {

            DataTable _dt = new DataTable();

            string _sql = @"SELECT idslider, imgslider,dsslider, flativo, dtperiodode, dtperiodoate,dslink
                        FROM OtaSlider
                        WHERE dtperiodode <= GETDATE() AND dtperiodoate >= GETDATE()
                        AND flativo = 1
                        AND (dstipo = '"+(dstipo ?? "").Replace("'", "''")+@"' OR dstipo = '');
            ";

            _dt = this.executaQuerySql(_sql);
            return _dt;
        }
    }
}

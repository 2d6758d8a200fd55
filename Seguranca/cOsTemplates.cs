/*
 * Creates OS records from the active rows of the ostemplates table whose schedule matches the
 * current date. geraOsPeriodicas reads every active template and splits its comma-separated
 * dsfrequencia list. It then uses dsperiodicidade to decide whether the template fires today:
 * daily always fires, weekly matches the day-of-week number, monthly the two-digit day and yearly
 * the day/month. Each firing inserts the OS, then a movement that points at the new OS key, then
 * one OS attachment per template attachment, each pointing at the movement key. The helper objects
 * are built from one another's trasacao, so they share whatever transaction and connection the
 * first one holds.
 */
using RestSharp.Extensions;
using System;
using System.Data;
using System.Data.SqlClient;

namespace Seguranca
{
    public class cOsTemplates: cGeradorSql
    {
        public cOsTemplates() : base("ostemplates") { }

        /// <summary>
        /// Adopts the caller's transaction and its connection so this object's statements run
        /// inside it; a null argument leaves the base class defaults in place.
        /// </summary>
        public cOsTemplates(SqlTransaction ttransacao) : base("ostemplates")
        {
            if (ttransacao != null)
            {
                this.trasacao = ttransacao;
                this.conexao = ttransacao.Connection;
            }
        }


        /// <summary>
        /// Runs one generation pass over all active templates. A template fires at most once per
        /// matching frequency entry, and nothing records that it already ran, so each call inserts
        /// again for every template that matches.
        /// </summary>
        public void geraOsPeriodicas()
        {
            // Each object below is constructed with the previous one's trasacao, chaining them
            // onto one transaction; the constructor ignores a null one.
            cOsTemplates        _template   = new cOsTemplates();
            cOsTemplateAnexos   _anexoTpl   = new cOsTemplateAnexos(_template.trasacao);
            cOs                 _os         = new cOs(_anexoTpl.trasacao);
            cOsMovimentacoes    _movOs      = new cOsMovimentacoes(_os.trasacao);
            cOsAnexos           _anexoOs    = new cOsAnexos(_movOs.trasacao);
            DataTable           _dt         = new DataTable();

            // Restricts the template read to rows with flativo = 1; the filter must be added
            // before getTodosRegistros runs.
            _template.addWhere("flativo", "1");
        
            _dt = _template.getTodosRegistros();

            try
            {
                foreach (DataRow _linhas in _dt.Rows)
                {
                    // Frequency entries are split once per template; the daily branch ignores
                    // them, the others compare each entry with today's date.
                    string[] _arr = _linhas["dsfrequencia"].ToString().Split(',');
                    // The periodicity is trimmed and upper-cased, so "d" or " D " count as daily;
                    // any other value, including empty, reaches default.
                    switch (_linhas["dsperiodicidade"].ToString().Trim().ToUpper())
                    {
                        case "D":
                            try
                            {
                                // Clears the fields of the previous template's OS so that only
                                // this template's values are inserted.
                                _os.camposClean();
                                _os.addCampo("dstitulo", _linhas["dstitulo"].ToString());
                                _os.addCampo("dsos", _linhas["dsos"].ToString());
                                _os.addCampo("idusuarioabertura", _linhas["idusuariocriacao"].ToString());
                                // The timestamp is today's date as yyyy-MM-dd, a space, then the
                                // template's dshora text as stored, e.g. "08:00" gives today's
                                // date followed by " 08:00".
                                _os.addCampo("dthoraabertura", DateTime.Now.ToString("yyyy-MM-dd ") + _linhas["dshora"].ToString());
                                _os.addCampo("idnivel", _linhas["idnivel"].ToString());

                                // Convert.ToInt16 throws OverflowException when the creator id is
                                // above 32767, and FormatException when it is not numeric.
                                _os.Insert(Convert.ToInt16(_linhas["idusuariocriacao"]));

                                _movOs.camposClean();
                                _movOs.addCampo("dsmovimentacao", _linhas["dsmovimentacao"]);
                                _movOs.addCampo("idusuariomovimentacao", _linhas["idusuariocriacao"]);
                                // The OS must be inserted first because the movement's idos takes
                                // the key that Insert leaves in _os.chave.
                                _movOs.addCampo("idos", _os.chave);
                                _movOs.addCampo("idetapadestino", _linhas["idetapadadestino"]);
                                _movOs.addCampo("dthoramovimentacaosaida", DateTime.Now.ToString("yyyy-MM-dd ") + _linhas["dshora"].ToString());
                                _movOs.addCampo("idusuariodestino", _linhas["idusuariodestino"]);

                                _movOs.Insert(Convert.ToInt16(_linhas["idusuariocriacao"]));

                                DataTable _dtAnexo = new DataTable();
                                // Resets the filter left by the previous template, so only this
                                // template's attachments are read.
                                _anexoTpl.WhereClean();
                                // Template attachments are matched by their idos column against
                                // the template's idtemplate.
                                _anexoTpl.addWhere("idos", _linhas["idtemplate"].ToString());
                                _dtAnexo = _anexoTpl.getTodosRegistros();
                                foreach (DataRow _linhasAnexo in _dtAnexo.Rows)
                                {
                                    _anexoOs.camposClean();
                                    _anexoOs.addCampo("dsarquivo", _linhasAnexo["dsarquivo"]);
                                    // Each attachment hangs on the movement just inserted, so the
                                    // movement Insert must come before this loop.
                                    _anexoOs.addCampo("idmovimentacao", _movOs.chave);
                                    _anexoOs.addCampo("dthoraanexo", DateTime.Now.ToString("yyyy-MM-dd ") + _linhas["dshora"].ToString());

                                    _anexoOs.Insert(Convert.ToInt16(_linhas["idusuariocriacao"]));
                                }
                            }
                            catch
                            {
                                // A failure in a daily template cancels the shared transaction
                                // through the attachment object, and the loop then goes on with
                                // the next template instead of rethrowing.
                                _anexoOs.cancelaTransacao();
                            }
                            break;
                        case "S":
                            // Weekly templates get new OS, movement and attachment objects for
                            // each template row, all bound to the template-attachment object's
                            // transaction.
                            cOs                 _osSemana       = new cOs(_anexoTpl.trasacao);
                            cOsMovimentacoes    _movOsSemana    = new cOsMovimentacoes(_osSemana.trasacao);
                            cOsAnexos           _anexoOsSemana  = new cOsAnexos(_movOsSemana.trasacao);
                            // DayOfWeek as an int counts Sunday as 0 through Saturday as 6. For
                            // example, a dsfrequencia of "1,3" fires on Monday and Wednesday.
                            int _semana = (int)DateTime.Now.DayOfWeek;
                            foreach(string s in _arr)
                            {
                                // Convert.ToInt16 tolerates surrounding spaces but throws on a
                                // non-numeric entry, and the outer catch turns that into a
                                // cancelled run. Each matching entry inserts, so a day listed
                                // twice creates two OS.
                                if (Convert.ToInt16(s) == _semana)
                                {
                                    _osSemana.addCampo("dstitulo", _linhas["dstitulo"].ToString());
                                    _osSemana.addCampo("dsos", _linhas["dsos"].ToString());
                                    _osSemana.addCampo("idusuarioabertura", _linhas["idusuariocriacao"].ToString());
                                    _osSemana.addCampo("dthoraabertura", DateTime.Now.ToString("yyyy-MM-dd ") + _linhas["dshora"].ToString());
                                    _osSemana.addCampo("idnivel", _linhas["idnivel"].ToString());

                                    _osSemana.Insert(Convert.ToInt16(_linhas["idusuariocriacao"]));

                                    _movOsSemana.addCampo("dsmovimentacao", _linhas["dsmovimentacao"]);
                                    _movOsSemana.addCampo("idusuariomovimentacao", _linhas["idusuariocriacao"]);
                                    // Links the movement to the OS key produced by the Insert just
                                    // above.
                                    _movOsSemana.addCampo("idos", _osSemana.chave);
                                    _movOsSemana.addCampo("idetapadestino", _linhas["idetapadadestino"]);
                                    _movOsSemana.addCampo("dthoramovimentacaosaida", DateTime.Now.ToString("yyyy-MM-dd ") + _linhas["dshora"].ToString());
                                    _movOsSemana.addCampo("idusuariodestino", _linhas["idusuariodestino"]);

                                    _movOsSemana.Insert(Convert.ToInt16(_linhas["idusuariocriacao"]));

                                    DataTable _dtAnexoSemana = new DataTable();
                                    // Clears the attachment filter before filtering by this
                                    // template again.
                                    _anexoTpl.WhereClean();
                                    _anexoTpl.addWhere("idos", _linhas["idtemplate"].ToString());
                                    _dtAnexoSemana = _anexoTpl.getTodosRegistros();
                                    foreach (DataRow _linhasAnexo in _dtAnexoSemana.Rows)
                                    {
                                        _anexoOsSemana.addCampo("dsarquivo", _linhasAnexo["dsarquivo"]);
                                        _anexoOsSemana.addCampo("idmovimentacao", _movOsSemana.chave);
                                        _anexoOsSemana.addCampo("dthoraanexo", DateTime.Now.ToString("yyyy-MM-dd ") + _linhas["dshora"].ToString());

                                        _anexoOsSemana.Insert(Convert.ToInt16(_linhas["idusuariocriacao"]));
                                    }

                                }
                            }
                            break;
                        case "M":
                            // Uses the two-digit day, so a monthly entry must be written "05", not
                            // "5", to fire on the fifth. Entries are compared exactly, without
                            // trimming.
                            string              _dia            = DateTime.Now.ToString("dd");
                            cOs                 _osMensal       = new cOs(_anexoTpl.trasacao);
                            cOsMovimentacoes    _movOsMensal    = new cOsMovimentacoes(_osMensal.trasacao);
                            cOsAnexos           _anexoOsMensal  = new cOsAnexos(_movOsMensal.trasacao);
                            foreach (string d in _arr)
                            {
                                // Plain string equality, so " 05" with a leading space never
                                // matches.
                                if (d == _dia)
                                {
                                    _osMensal.addCampo("dstitulo", _linhas["dstitulo"].ToString());
                                    _osMensal.addCampo("dsos", _linhas["dsos"].ToString());
                                    _osMensal.addCampo("idusuarioabertura", _linhas["idusuariocriacao"].ToString());
                                    _osMensal.addCampo("dthoraabertura", DateTime.Now.ToString("yyyy-MM-dd ") + _linhas["dshora"].ToString());
                                    _osMensal.addCampo("idnivel", _linhas["idnivel"].ToString());
                                
                                    _osMensal.Insert(Convert.ToInt16(_linhas["idusuariocriacao"]));

                                    _movOsMensal.addCampo("dsmovimentacao", _linhas["dsmovimentacao"]);
                                    _movOsMensal.addCampo("idusuariomovimentacao", _linhas["idusuariocriacao"]);
                                    _movOsMensal.addCampo("idos", _osMensal.chave);
                                    _movOsMensal.addCampo("idetapadestino", _linhas["idetapadadestino"]);
                                    _movOsMensal.addCampo("dthoramovimentacaosaida", DateTime.Now.ToString("yyyy-MM-dd ") + _linhas["dshora"].ToString());
                                    _movOsMensal.addCampo("idusuariodestino", _linhas["idusuariodestino"]);

                                    _movOsMensal.Insert(Convert.ToInt16(_linhas["idusuariocriacao"]));

                                    DataTable _dtAnexoMensal = new DataTable();
                                    _anexoTpl.WhereClean();
                                    _anexoTpl.addWhere("idos", _linhas["idtemplate"].ToString());
                                    _dtAnexoMensal = _anexoTpl.getTodosRegistros();
                                    foreach (DataRow _linhasAnexo in _dtAnexoMensal.Rows)
                                    {
                                        _anexoOsMensal.addCampo("dsarquivo", _linhasAnexo["dsarquivo"]);
                                        _anexoOsMensal.addCampo("idmovimentacao", _movOsMensal.chave);
                                        _anexoOsMensal.addCampo("dthoraanexo", DateTime.Now.ToString("yyyy-MM-dd ") + _linhas["dshora"].ToString());

                                        _anexoOsMensal.Insert(Convert.ToInt16(_linhas["idusuariocriacao"]));
                                    }
                                }
                            }
                            break;
                        case "A":
                            // The "/" in the format is replaced by the current culture's date
                            // separator. Entries such as "25/12" match only when that separator is
                            // "/".
                            string _diames = DateTime.Now.ToString("dd/MM");
                            cOs _osAnual = new cOs(_anexoTpl.trasacao);
                            cOsMovimentacoes _movOsAnual = new cOsMovimentacoes(_osAnual.trasacao);
                            cOsAnexos _anexoOsAnual = new cOsAnexos(_movOsAnual.trasacao);
                            foreach (string d in _arr)
                            {
                                // Exact comparison, so the entry must match day and month with two
                                // digits each and no spaces.
                                if (d == _diames)
                                {
                                    _osAnual.addCampo("dstitulo", _linhas["dstitulo"].ToString());
                                    _osAnual.addCampo("dsos", _linhas["dsos"].ToString());
                                    _osAnual.addCampo("idusuarioabertura", _linhas["idusuariocriacao"].ToString());
                                    _osAnual.addCampo("dthoraabertura", DateTime.Now.ToString("yyyy-MM-dd ") + _linhas["dshora"].ToString());
                                    _osAnual.addCampo("idnivel", _linhas["idnivel"].ToString());

                                    _osAnual.Insert(Convert.ToInt16(_linhas["idusuariocriacao"]));

                                    _movOsAnual.addCampo("dsmovimentacao", _linhas["dsmovimentacao"]);
                                    _movOsAnual.addCampo("idusuariomovimentacao", _linhas["idusuariocriacao"]);
                                    _movOsAnual.addCampo("idos", _osAnual.chave);
                                    _movOsAnual.addCampo("idetapadestino", _linhas["idetapadadestino"]);
                                    _movOsAnual.addCampo("dthoramovimentacaosaida", DateTime.Now.ToString("yyyy-MM-dd ") + _linhas["dshora"].ToString());
                                    _movOsAnual.addCampo("idusuariodestino", _linhas["idusuariodestino"]);

                                    _movOsAnual.Insert(Convert.ToInt16(_linhas["idusuariocriacao"]));

                                    DataTable _dtAnexoAnual = new DataTable();
                                    _anexoTpl.WhereClean();
                                    _anexoTpl.addWhere("idos", _linhas["idtemplate"].ToString());
                                    _dtAnexoAnual = _anexoTpl.getTodosRegistros();
                                    foreach (DataRow _linhasAnexo in _dtAnexoAnual.Rows)
                                    {
                                        _anexoOsAnual.addCampo("dsarquivo", _linhasAnexo["dsarquivo"]);
                                        _anexoOsAnual.addCampo("idmovimentacao", _movOsAnual.chave);
                                        _anexoOsAnual.addCampo("dthoraanexo", DateTime.Now.ToString("yyyy-MM-dd ") + _linhas["dshora"].ToString());

                                        _anexoOsAnual.Insert(Convert.ToInt16(_linhas["idusuariocriacao"]));
                                    }
                                }
                            }
                            break;
                        default:
                            // Any periodicity other than D, S, M or A skips the template without
                            // inserting anything.
                            continue;
                    }

                }
            }
            catch
            {
                // An exception escaping a branch cancels the transaction shared by the chain, stops
                // the whole run and is passed to the caller.
                _anexoTpl.cancelaTransacao();
                throw;
            }
        }
    }
}

/*
 * Tests that geraOsPeriodicas opens an order for each active template that is due today, with one
 * movement and the template's attachments copied to that movement. The test seeds templates of
 * each period code, plus inactive, unknown-code and bad-hour ones. It runs the generator once,
 * then reads the orders joined to their movements, with an attachment count for each movement.
 * Last, it turns all templates off, adds a weekly one whose day is not a number, and expects the
 * run to throw.
 */
using System;
using System.Linq;
using Seguranca;
using Xunit;

namespace Tests
{
    public class OsTemplatesTests
    {
        /// <summary>
        /// Every template opens at 08:30 by default, with creator 5, target user 6, stage 2 and
        /// level 1; these are the values the assertion on the daily order checks.
        /// </summary>
        private static int Modelo(string titulo, string periodicidade, string frequencia, int ativo = 1, string hora = "08:30") =>
            Banco.Inserir("ostemplates", "dstitulo", titulo, "dsos", "FAZER " + titulo, "dsperiodicidade", periodicidade, "dsfrequencia", frequencia, "flativo", ativo,
                "dshora", hora, "dsmovimentacao", "ABERTA " + titulo, "idusuariocriacao", 5, "idusuariodestino", 6, "idetapadadestino", 2, "idnivel", 1);

        [Fact]
        public void geraOsPeriodicas_abre_as_ordens_de_hoje_dos_modelos_ativos_com_movimento_e_anexos()
        {
            DateTime hoje = DateTime.Today;
            // A lowercase period code with an impossible hour; the list of opened titles below
            // shows it gets no order.
            Modelo("OS HORA ERRADA", "d", "", hora: "25:99");
            int diaria = Modelo("OS DIARIA", "D", "");
            // Weekly days are a comma list of DayOfWeek numbers (0 = Sunday). (today + 3) % 7 is
            // never today, so only the second entry is due; on a Tuesday (2) the list is "5,2".
            int semanal = Modelo("OS SEMANAL", "S", (((int)hoje.DayOfWeek + 3) % 7) + "," + (int)hoje.DayOfWeek);
            // (today + 1) % 7 is always another day, so this weekly template must stay closed.
            Modelo("OS OUTRO DIA", "S", (((int)hoje.DayOfWeek + 1) % 7).ToString());
            // Day 32 never occurs, so this monthly template is due only through today's two-digit
            // day.
            Modelo("OS MENSAL", "M", "32," + hoje.ToString("dd"));
            Modelo("OS ANUAL", "A", hoje.ToString("dd/MM"));
            Modelo("OS PARADA", "D", "", ativo: 0);
            Modelo("OS SEM PERIODO", "X", "");
            Banco.Inserir("ostemplatesanexos", "idos", diaria, "dsarquivo", "diaria-1.pdf");
            Banco.Inserir("ostemplatesanexos", "idos", diaria, "dsarquivo", "diaria-2.pdf");
            Banco.Inserir("ostemplatesanexos", "idos", semanal, "dsarquivo", "semanal.pdf");

            new cOsTemplates().geraOsPeriodicas();

            var ordens = Banco.Consultar("SELECT o.dstitulo, o.dsos, o.dthoraabertura, o.idusuarioabertura, o.idnivel, m.dsmovimentacao, m.idetapadestino, m.idusuariodestino, " +
                "m.idusuariomovimentacao, m.dthoramovimentacaosaida, (SELECT COUNT(*) FROM osanexos a WHERE a.idmovimentacao = m.idmovimentacao) AS anexos " +
                "FROM os o JOIN osmovimentacoes m ON m.idos = o.idos WHERE o.dstitulo LIKE 'OS %' ORDER BY o.dstitulo");
            // Only these four titles get orders; the wrong-day, inactive, unknown-period and
            // bad-hour templates get none. Ordering by title makes ordens[1] the daily order.
            Assert.Equal(new[] { "OS ANUAL 0", "OS DIARIA 2", "OS MENSAL 0", "OS SEMANAL 1" }, ordens.Select(o => $"{o["dstitulo"]} {o["anexos"]}"));
            var diariaAberta = ordens[1];
            // Both the opening time and the movement exit time are today plus 8.5 hours, from the
            // 08:30 hour. The opener and the mover are the creator (5), and the movement takes the
            // target stage (2) and user (6).
            Assert.Equal(new object[] { "FAZER OS DIARIA", hoje.AddHours(8.5), 5, 1, "ABERTA OS DIARIA", 2, 6, 5, hoje.AddHours(8.5) },
                new[] { "dsos", "dthoraabertura", "idusuarioabertura", "idnivel", "dsmovimentacao", "idetapadestino", "idusuariodestino", "idusuariomovimentacao", "dthoramovimentacaosaida" }
                    .Select(c => diariaAberta[c]));
            // Attachments are copied by file name, two for the daily order and one for the weekly.
            Assert.Equal(new[] { "diaria-1.pdf", "diaria-2.pdf", "semanal.pdf" }, Banco.Consultar("SELECT dsarquivo FROM osanexos ORDER BY dsarquivo").Select(a => a["dsarquivo"]));

            // A weekly day that is no number stops the run, and the caller is told.
            Banco.Executar("UPDATE ostemplates SET flativo = 0");
            Modelo("OS DIA ERRADO", "S", "X");
            Assert.ThrowsAny<Exception>(() => new cOsTemplates().geraOsPeriodicas());
        }
    }
}

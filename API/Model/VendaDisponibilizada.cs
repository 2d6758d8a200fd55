using System.Collections.Generic;

namespace API.Model
{
    /// <summary>
    /// A sale handed to a guide or driver: its main traveller and its services.
    /// </summary>
    public class VendaDisponibilizada
    {
        public string PaxPrincipal { get; set; }
        public List<ServicoVendaDisponibilizada> Servicos { get; set; }
    }

    public class ServicoVendaDisponibilizada
    {
        public string Servico { get; set; }
        public int totalPax { get; set; }
    }
}

using System.Collections.Specialized;

namespace Seguranca
{
    /// <summary>
    /// The request context the pages hand to the library: the fields of the posted form.
    /// </summary>
    public class CTX
    {
        public CTX(NameValueCollection form)
        {
            Form = new Formulario(form);
        }

        public Formulario Form { get; private set; }

        public class Formulario
        {
            private readonly NameValueCollection campos;

            public Formulario(NameValueCollection campos)
            {
                this.campos = campos;
            }

            /// <summary>
            /// The field as a whole number; 0 when it is missing or not a number.
            /// </summary>
            public int getInt32(string campo)
            {
                int valor;
                return int.TryParse(campos[campo], out valor) ? valor : 0;
            }
        }
    }
}

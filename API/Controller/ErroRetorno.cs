/*
 * Shapes an error reply, where erro_retorno wraps a list of ErrorMsg entries naming error,
 * description and parameter.
 */
using System.Collections.Generic;

namespace API.Controller
{
    public class ErrorMsg
    {
        public string error { get; set; }
        public string description { get; set; }
        public string parameter_name { get; set; }
    }

    public class erro_retorno
    {
        public List<ErrorMsg> error_messages { get; set; }
    }
}

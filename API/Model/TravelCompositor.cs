/*
 * Fetches TravelCompositor bookings for import checks and declares the JSON shapes the booking
 * data is read into. Both lookup methods first load the cWS row whose dsws equals
 * parametros.Integrador and whose flativo is 1. They then build a getBookings URL from that row's
 * dsurl2 and codintegrador plus a locator, and send a GET through Rest.GetRequest.
 * BuscarReservasTravelCompositor uses the response only to reject missing or failed bookings, then
 * asks cVendaItensEmissivo for reservations not yet imported. BuscarReservaPorID returns the
 * parsed booking itself, and ObterOSegmentoNovoHub turns a transport service's segments into a
 * route string and a final destination. The nested classes are Newtonsoft.Json targets for the
 * booking, agency, fee and hotel payloads.
 */
using Newtonsoft.Json;
using RestSharp;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using Seguranca;
using System.Web.Http;
using System.Net;
using API.Controller;

namespace API.Model
{
    public static partial class TravelCompositor
    {
        /// <summary>
        /// Returns the rows from SelecionarReservasNaoImportadas for the request's locator, and
        /// throws an Exception whose message starts with "#" for each rejection. The token argument
        /// is replaced by a new Token built from the integrator's trasacao, so after the call the
        /// caller holds that instance. An empty Localizador never returns normally: no request is
        /// sent and localizador stays empty, so the emptiness check inside the cVendaItensEmissivo
        /// block throws.
        /// </summary>
        public static List<Dictionary<string, object>> BuscarReservasTravelCompositor(IntegradorController.Parametros parametros, ref Token token)
        {

            cWS ws; List<Dictionary<string, object>> listadsreserva = new List<Dictionary<string, object>>();
            string vurl = "";
            TravelCompositorBooking _retornows = new TravelCompositorBooking();
            string localizador = "";
            using (ws = new cWS())
            {

                // If no row matches both filters, temregistro is false and the method stops before
                // any token or request is created.
                ws.addWhere("dsws", parametros.Integrador);
                ws.addWhere("flativo", 1);
                ws.CarregarObj();
                if (!ws.temregistro)
                    throw new Exception($"#Integrador {parametros.Integrador} não foi localizado.");


                // The token has to exist before Rest.GetRequest, which receives it. Passing it by
                // ref lets NovoToken swap the instance.
                token = new Token(ws.trasacao);
                token.NovoToken(parametros.Integrador, ref token);

                if (!string.IsNullOrEmpty(parametros.Localizador))
                {
                    // Builds the URL from dsurl2, codintegrador and the locator, for example base
                    // + "/booking/getBookings/" + code + "/" + locator. No URL is built, and no
                    // request is sent, when the locator is empty.
                    vurl = ws.dsurl2 + "/booking/getBookings/" + ws.codintegrador + "/" + parametros.Localizador;

                }
                // vurl stays "" when no locator was given, so response is null and the status
                // check below is skipped.
                var response = vurl == "" ? null : Rest.GetRequest(parametros.Integrador,"", vurl, token);

                // A body is parsed only when the status is not OK. A 200 response lets the flow
                // continue without reading its content.
                if (response != null && response.StatusCode != HttpStatusCode.OK)
                {
                    _retornows = JsonConvert.DeserializeObject<TravelCompositorBooking>(response.Content);

                    // A NOT_FOUND status quotes the first entry of error, so the body needs a
                    // non-empty error list in that case, or the indexing throws. Any other failure
                    // status gets a fixed message.
                    if (_retornows.status == "NOT_FOUND")
                    {
                        throw new Exception($"#Reserva {parametros.Localizador} não foi localizada. </br> " + _retornows.error[0]);
                    }
                    else
                        throw new Exception("#Portal InfoTravel retornou com erro.");
                }

                // For automatic imports the locator is passed on as SQL text that inserts it into
                // #temp_reservas_TC, not as a plain value. Single quotes are doubled, so a locator
                // AB'12 ends up as 'AB''12' inside the literal. Every other import type passes the
                // locator unchanged.
                if (!string.IsNullOrEmpty(parametros.Localizador) && (parametros.TipoImportacao == "Importação Automática"))
                {
                    localizador = $"insert into #temp_reservas_TC (reserva) values ('{parametros.Localizador.Replace("'", "''")}');";
                }
                else
                {
                    localizador = parametros.Localizador;
                }

                using (cVendaItensEmissivo tIT = new cVendaItensEmissivo())
                {
                    // The check sits inside the using, so the cVendaItensEmissivo instance is
                    // disposed when this throws.
                    if (string.IsNullOrEmpty(localizador))
                        throw new Exception("#Verifique o status da reserva se está confirmada.");

                    listadsreserva = tIT.SelecionarReservasNaoImportadas(localizador, parametros.TipoImportacao, false);
                    // An empty result is an error only for automatic imports. For any other type,
                    // the empty list is returned as is.
                    if (listadsreserva.Any() == false && parametros.TipoImportacao == "Importação Automática")
                        throw new Exception($"#Não tem reservas para importar {HttpStatusCode.BadRequest}");

                    // Any() is tested first, so listadsreserva[0] is never read on an empty list.
                    // Only the first row decides the outcome. Under "IMP.MANUAL", a situacao of 0
                    // or 1 rejects the reservation with a message naming that row's venda. The
                    // dynamic casts make the comparison happen at runtime, so situacao must hold a
                    // value that can be compared with an int.
                    if (listadsreserva.Any() == true && ((dynamic)listadsreserva[0]["situacao"] == 0 || (dynamic)listadsreserva[0]["situacao"] == 1) && parametros.TipoImportacao == "IMP.MANUAL")
                        throw new Exception($"#Reserva {parametros.Localizador} Importada para venda {listadsreserva[0]["venda"]}");

                }

            }

            // Both usings have disposed their objects by this point. The returned list is a
            // separate object held in a local variable.
            return listadsreserva;
        }

        /// <summary>
        /// Uses the same integrator lookup and URL shape as the public method. Here the locator
        /// comes from the argument, the token is used as given, and the parsed booking is returned.
        /// The request is sent even when the locator is empty.
        /// </summary>
        private static TravelCompositorBooking BuscarReservaPorID(IntegradorController.Parametros parametros, string localizador, Token token)
        {

            cWS ws;
            string url = "";
            TravelCompositorBooking _retornows = new TravelCompositorBooking();
            using (ws = new cWS())
            {

                ws.addWhere("dsws", parametros.Integrador);
                ws.addWhere("flativo", 1);
                ws.CarregarObj();
                if (!ws.temregistro)
                    throw new Exception($"#Integrador {parametros.Integrador} não foi localizado.");
                // url is a plain string, so it stays valid after ws is disposed at the end of this
                // block. The GET runs outside the block.
                url = ws.dsurl2 + "/booking/getBookings/" + ws.codintegrador + "/" + localizador;
            }

            var response = Rest.GetRequest(parametros.Integrador, "",url, token);

            // The body is parsed before the status is checked, so a body that cannot be
            // deserialized into TravelCompositorBooking makes this line throw, whatever the
            // status.
            _retornows = JsonConvert.DeserializeObject<TravelCompositorBooking>(response.Content);

            // Both failure branches quote error[0]. On a 200 response the booking is returned
            // without looking at its status or error members.
            if (response.StatusCode != HttpStatusCode.OK)
            {

                if (_retornows.status == "NOT_FOUND")
                {
                    throw new Exception($"#Reserva {parametros.Localizador} não foi localizada. </br> " + _retornows.error[0]);
                }
                else
                    throw new Exception("#Portal TravelCompositor - erro: </br> " + _retornows.error[0]);
            }
            return _retornows;
        }


        /// <summary>
        /// Returns the route text and the last arrival airport, reading segments in list order. For
        /// GRU→LIS then LIS→MAD, the loop builds "GRU / LIS / LIS / MAD / ", so a connecting
        /// airport appears twice, and destino_final is "MAD".
        /// </summary>
        internal static (string, string) ObterOSegmentoNovoHub(Transportservice transporte)
        {
            string segmento = "";
            var totalsegment = transporte.segment.Count();
            string destino_final = "";
            foreach (var trecho in transporte.segment)
            {
                segmento += trecho.departureAirport + " / " + trecho.arrivalAirport + " / ";
            }
            // Each segment appends a trailing " / ", which is three characters, the same count
            // passed here.
            segmento = funcoes.RemoverUltimosCaracteres(segmento, 3);
            // The destination is read at index Count - 1, so at least one segment is needed. With
            // no segments the index would be -1.
            destino_final = transporte.segment[totalsegment - 1].arrivalAirport;

            return (segmento, destino_final);
        }
        /// <summary>
        /// Target for the agency block of the JSON. Newtonsoft matches keys to these names without
        /// regard to case. An absent key leaves int, double and bool members at 0 or false. A JSON
        /// null sent for one of them makes deserialization throw.
        /// </summary>
        public class Agency
        {
            public string externalId { get; set; }
            public int agencyManagerId { get; set; }
            public string name { get; set; }
            public string addressText { get; set; }
            public string postalCode { get; set; }
            public string city { get; set; }
            public string province { get; set; }
            public Country country { get; set; }
            public string phoneNumber { get; set; }
            public string documentNumber { get; set; }
            public string contactPersonName { get; set; }
            public string contactPersonLastName { get; set; }
            public string email { get; set; }
            public Fee fee { get; set; }
            public double taxes { get; set; }
            public string invoiceType { get; set; }
            public bool active { get; set; }
            public bool deferredPaymentAllowed { get; set; }
            public int deferredDays { get; set; }
            public double deferredLimit { get; set; }
            /// <summary>
            /// Elements of a List&lt;object&gt; come back from Newtonsoft as JToken instances, not
            /// typed objects.
            /// </summary>
            public List<object> providerConfigs { get; set; }
            public string logoUrl { get; set; }
            public string logoContentType { get; set; }
            public SocialNetworks socialNetworks { get; set; }
            public string region { get; set; }
            public string businessName { get; set; }
        }

        /// <summary>
        /// Holds a microsite amount and an operator amount, each with its own currency.
        /// AgencyManagementFee, AgencyManagerFee, MicrositeFee, NetProvider, OperatorFee and the
        /// others below with these two members have the same shape.
        /// </summary>
        public class AgencyFee
        {
            public Microsite microsite { get; set; }
            /// <summary>
            /// The name is capitalized because "operator" is a C# keyword. Newtonsoft's
            /// case-insensitive matching still binds the JSON key "operator" to it.
            /// </summary>
            public Operator Operator { get; set; }
        }

        public class AgencyManagementFee
        {
            public Microsite microsite { get; set; }
            public Operator Operator { get; set; }
        }

        public class AgencyManagerFee
        {
            public Microsite microsite { get; set; }
            public Operator Operator { get; set; }
        }

        /// <summary>
        /// A money value paired with its currency code. Both policy classes below hold one.
        /// </summary>
        public class Amount
        {
            public double amount { get; set; }
            public string currency { get; set; }
        }

        public class AuditData
        {
            /// <summary>
            /// The timestamp is kept as the raw string and not parsed into a DateTime.
            /// </summary>
            public string timestamp { get; set; }
            public int processTime { get; set; }
            public string authToken { get; set; }
            public string traceId { get; set; }
            public string server { get; set; }
        }

        /// <summary>
        /// Has the same members as CancelPolicy. Hotelservice.cancelPolicy is declared with
        /// CancelPolicy, not this class.
        /// </summary>
        public class CancellationPolicy
        {
            public string date { get; set; }
            public Amount amount { get; set; }
        }

        public class CancelPolicy
        {
            public string date { get; set; }
            public Amount amount { get; set; }
        }

        public class ContactPerson
        {
            public string id { get; set; }
            public string name { get; set; }
            public string lastName { get; set; }
            /// <summary>
            /// requestedAge is an int, so a missing key reads as 0 and a JSON null throws during
            /// deserialization.
            /// </summary>
            public int requestedAge { get; set; }
            public string birthDate { get; set; }
            public string documentNumber { get; set; }
            public string courtesyTitle { get; set; }
            public string documentType { get; set; }
            public string email { get; set; }
            public string phoneCountryCode { get; set; }
            public string phone { get; set; }
            public string country { get; set; }
            public string countryId { get; set; }
            public string passportExpirationDate { get; set; }
        }

        public class Country
        {
            public string id { get; set; }
            public string name { get; set; }
        }

        public class Distribution
        {
            public string id { get; set; }
            public List<Person> person { get; set; }
        }

        /// <summary>
        /// The class has no members, so the default MissingMemberHandling of Newtonsoft ignores any
        /// keys inside this object.
        /// </summary>
        public class EmergencyContact
        {
        }

        /// <summary>
        /// Holds one member per product combination. Each of the fee classes it references here has
        /// amount, currency and perPassenger.
        /// </summary>
        public class Fee
        {
            public OnlyFlightTransportFee onlyFlightTransportFee { get; set; }
            public FlightHotelTransportFee flightHotelTransportFee { get; set; }
            public MultidestinationTransportFee multidestinationTransportFee { get; set; }
            public TripplannerTransportFee tripplannerTransportFee { get; set; }
            public OnlyFlightGroundFee onlyFlightGroundFee { get; set; }
            public OnlyHotelGroundFee onlyHotelGroundFee { get; set; }
            public FlightHotelGroundServicesFee flightHotelGroundServicesFee { get; set; }
            public MultidestinationGroundServicesFee multidestinationGroundServicesFee { get; set; }
            public TripplannerGroundServicesFee tripplannerGroundServicesFee { get; set; }
            public OnlyTicketFee onlyTicketFee { get; set; }
            public OnlyItemFee onlyItemFee { get; set; }
            public OnlyHotelInsuranceFee onlyHotelInsuranceFee { get; set; }
            public OnlyFlightInsuranceFee onlyFlightInsuranceFee { get; set; }
            public FlightHotelInsuranceFee flightHotelInsuranceFee { get; set; }
            public MultidestinationInsuranceFee multidestinationInsuranceFee { get; set; }
            public TripplannerInsuranceFee tripplannerInsuranceFee { get; set; }
            public OnlyTicketInsuranceFee onlyTicketInsuranceFee { get; set; }
            public OnlyHotelFee onlyHotelFee { get; set; }
            public FlightHotelHotelFee flightHotelHotelFee { get; set; }
            public MultidestinationHotelFee multidestinationHotelFee { get; set; }
            public TripPlannerHotelFee tripPlannerHotelFee { get; set; }
        }

        /// <summary>
        /// Shares its three-member shape with every other *Fee class in Fee.
        /// </summary>
        public class FlightHotelGroundServicesFee
        {
            public double amount { get; set; }
            public string currency { get; set; }
            public bool perPassenger { get; set; }
        }

        public class FlightHotelHotelFee
        {
            public double amount { get; set; }
            public string currency { get; set; }
            public bool perPassenger { get; set; }
        }

        public class FlightHotelInsuranceFee
        {
            public double amount { get; set; }
            public string currency { get; set; }
            public bool perPassenger { get; set; }
        }

        public class FlightHotelTransportFee
        {
            public double amount { get; set; }
            public string currency { get; set; }
            public bool perPassenger { get; set; }
        }

        public class FromPlace
        {
            public string type { get; set; }
            public string code { get; set; }
            public string name { get; set; }
        }

        /// <summary>
        /// Here microsite and Operator are plain strings, while in the fee classes they are objects
        /// with amount and currency.
        /// </summary>
        public class FromIdeaSharedByUser
        {
            public string username { get; set; }
            public string microsite { get; set; }
            public string Operator { get; set; }
            public string name { get; set; }
            public string surname { get; set; }
            public string email { get; set; }
            public string telephone { get; set; }
            public Country country { get; set; }
            public bool active { get; set; }
            public Agency agency { get; set; }
            public bool b2c { get; set; }
            public List<object> providerConfigs { get; set; }
        }

        public class Historical
        {
            public string message { get; set; }
            /// <summary>
            /// Newtonsoft parses the JSON date string into this DateTime.
            /// </summary>
            public DateTime dateTime { get; set; }
        }

        public class HotelData
        {
            public string address { get; set; }
            public string postalCode { get; set; }
            public string phoneNumber { get; set; }
            public string accomodationType { get; set; }
        }

        /// <summary>
        /// One hotel booking inside a reservation. startDate, endDate and lastUpdateDate are
        /// DateTime, so an absent key leaves them at DateTime.MinValue. A JSON null sent for them,
        /// or for the int members, throws during deserialization.
        /// </summary>
        public class Hotelservice
        {
            public string id { get; set; }
            public string bookingReference { get; set; }
            public string provider { get; set; }
            public string providerDescription { get; set; }
            public int providerConfigurationId { get; set; }
            public string priceType { get; set; }
            public DateTime startDate { get; set; }
            public DateTime endDate { get; set; }
            public DateTime lastUpdateDate { get; set; }
            public string status { get; set; }
            public string confirmationErrorCause { get; set; }
            public bool reav { get; set; }
            public string country { get; set; }
            /// <summary>
            /// amendments is left untyped, so each entry stays a JToken.
            /// </summary>
            public List<object> amendments { get; set; }
            public string hotelId { get; set; }
            public string hotelName { get; set; }
            public string providerHotelId { get; set; }
            public int globalMappingId { get; set; }
            public int nights { get; set; }
            public string mealPlan { get; set; }
            public string locationName { get; set; }
            public string destinationCode { get; set; }
            public string destinationName { get; set; }
            public HotelData hotelData { get; set; }
            public List<string> remarks { get; set; }
            public string category { get; set; }
            public Pricebreakdown pricebreakdown { get; set; }
            public List<CancelPolicy> cancelPolicy { get; set; }
            public List<Room> room { get; set; }
        }

        public class InvoiceInfo
        {
            public bool requested { get; set; }
        }

        /// <summary>
        /// Every category is a List&lt;object&gt;, so manual service entries are kept as raw JSON
        /// tokens with no typed fields.
        /// </summary>
        public class ManualServices
        {
            public List<object> accountingAdjustment { get; set; }
            public List<object> transport { get; set; }
            public List<object> hotel { get; set; }
            public List<object> closedTour { get; set; }
            public List<object> ticket { get; set; }
            public List<object> insurance { get; set; }
            public List<object> transfer { get; set; }
            public List<object> carRental { get; set; }
            public List<object> cruise { get; set; }
            public List<object> other { get; set; }
        }

        /// <summary>
        /// Holds an amount and a currency. The same type fills the microsite side of every fee pair
        /// above and below.
        /// </summary>
        public class Microsite
        {
            public double amount { get; set; }
            public string currency { get; set; }
        }

        public class MicrositeFee
        {
            public Microsite microsite { get; set; }
            public Operator Operator { get; set; }
        }

        public class MultidestinationGroundServicesFee
        {
            public double amount { get; set; }
            public string currency { get; set; }
            public bool perPassenger { get; set; }
        }

        public class MultidestinationHotelFee
        {
            public double amount { get; set; }
            public string currency { get; set; }
            public bool perPassenger { get; set; }
        }

        public class MultidestinationInsuranceFee
        {
            public double amount { get; set; }
            public string currency { get; set; }
            public bool perPassenger { get; set; }
        }

        public class MultidestinationTransportFee
        {
            public double amount { get; set; }
            public string currency { get; set; }
            public bool perPassenger { get; set; }
        }

        public class NetProvider
        {
            public Microsite microsite { get; set; }
            public Operator Operator { get; set; }
        }

        public class NetProviderPrice
        {
            public double amount { get; set; }
            public string currency { get; set; }
        }

        public class NonCommissionableNetPrice
        {
            public Microsite microsite { get; set; }
            public Operator Operator { get; set; }
        }

        public class OnlyFlightGroundFee
        {
            public double amount { get; set; }
            public string currency { get; set; }
            public bool perPassenger { get; set; }
        }

        public class OnlyFlightInsuranceFee
        {
            public double amount { get; set; }
            public string currency { get; set; }
            public bool perPassenger { get; set; }
        }

        public class OnlyFlightTransportFee
        {
            public double amount { get; set; }
            public string currency { get; set; }
            public bool perPassenger { get; set; }
        }

        public class OnlyHotelFee
        {
            public double amount { get; set; }
            public string currency { get; set; }
            public bool perPassenger { get; set; }
        }

        public class OnlyHotelGroundFee
        {
            public double amount { get; set; }
            public string currency { get; set; }
            public bool perPassenger { get; set; }
        }

        public class OnlyHotelInsuranceFee
        {
            public double amount { get; set; }
            public string currency { get; set; }
            public bool perPassenger { get; set; }
        }

        public class OnlyItemFee
        {
            public double amount { get; set; }
            public string currency { get; set; }
            public bool perPassenger { get; set; }
        }

        public class OnlyTicketFee
        {
            public double amount { get; set; }
            public string currency { get; set; }
            public bool perPassenger { get; set; }
        }

        public class OnlyTicketInsuranceFee
        {
            public double amount { get; set; }
            public string currency { get; set; }
            public bool perPassenger { get; set; }
        }

        /// <summary>
        /// Has the same members as Microsite and fills the operator side of the fee pairs. It is
        /// bound through the capitalized Operator properties.
        /// </summary>
        public class Operator
        {
            public double amount { get; set; }
            public string currency { get; set; }
        }

        public class OperatorFee
        {
            public Microsite microsite { get; set; }
            public Operator Operator { get; set; }
        }

        public class OperatorManagementFee
        {
            public Microsite microsite { get; set; }
            public Operator Operator { get; set; }
        }

        public partial class Payment
        {
            /// <summary>
            /// id is an int, so a JSON null there throws, while orderNumber is kept as a string.
            /// </summary>
            public int id { get; set; }
            public string orderNumber { get; set; }

        }


    }
   


}

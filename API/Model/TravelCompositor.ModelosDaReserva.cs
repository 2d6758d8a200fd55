/*
 * Declares plain data classes nested in the static partial class TravelCompositor that together
 * describe one booking: the booking itself, its payment, people, price breakdowns, and its ticket,
 * transfer and transport services with their flight segments. Every member shown is a public
 * auto-property, so nothing is validated, defaulted or computed when a value is set.
 * TravelCompositorBooking is the root the other types hang from. Pricebreakdown is reused both at
 * booking level and inside each service type. ValorTarifas and Tarifas form a separate pair built
 * on decimal, while the other types hold amounts as double.
 */
namespace API.Model
{
    using System;
    using System.Collections.Generic;
    using System.Data.SqlClient;
    using System.Net.Http;
    using System.Web;
    using System.Web.UI;
    using Microsoft.CSharp.RuntimeBinder;
    using Seguranca;
    using Binder = Microsoft.CSharp.RuntimeBinder.Binder;
    using CallSiteBinder = System.Runtime.CompilerServices.CallSiteBinder;
    using CallSite = System.Runtime.CompilerServices.CallSite;
    using Formatting = Newtonsoft.Json.Formatting;
    using JObject = Newtonsoft.Json.Linq.JObject;
    using JsonConvert = Newtonsoft.Json.JsonConvert;

    public static partial class TravelCompositor
    {
        public partial class Payment
        {
            /// <summary>
            /// amount is a double, as are deferredAmount and the fee amounts below, while Tarifas
            /// uses decimal, so moving a value between the two needs an explicit cast and brings
            /// binary floating-point rounding with it.
            /// </summary>
            public double amount { get; set; }
            public string currency { get; set; }
            public string paymentType { get; set; }
            public string paymentSystem { get; set; }
            public string paymentConfigurationId { get; set; }
            public string paymentConfigurationDescription { get; set; }
            /// <summary>
            /// deferredPayment, deferredAmount and remainderCount are independent properties;
            /// nothing here ties the amount or the count to the flag, so a reader must decide what
            /// a false flag with a non-zero amount means.
            /// </summary>
            public bool deferredPayment { get; set; }
            public bool manualSecondPayment { get; set; }
            public double deferredAmount { get; set; }
            public int remainderCount { get; set; }
            /// <summary>
            /// Elements are typed as object, so whatever fills the list decides their runtime type
            /// and readers must cast or inspect each item; the property starts as null, not as an
            /// empty list, and the same holds for every List&lt;object&gt; property below.
            /// </summary>
            public List<object> promotionCodes { get; set; }
            /// <summary>
            /// These dates and times are strings, so no parsing or format check happens here;
            /// secondPaymentDate and secondPaymentTime are stored apart and a caller needing one
            /// instant must combine them.
            /// </summary>
            public string deferredLimitDate { get; set; }
            public string secondPaymentDate { get; set; }
            public string secondPaymentTime { get; set; }
            public string secondPaymentOrderNumber { get; set; }
        }

        /// <summary>
        /// PaymentFee, Taxes and TotalPrice have the same two members, a Microsite and an Operator
        /// value, but are distinct types, so an instance of one cannot be assigned to a property
        /// typed as another.
        /// </summary>
        public class PaymentFee
        {
            public Microsite microsite { get; set; }
            public Operator Operator { get; set; }
        }

        public class Person
        {
            public string id { get; set; }
            public string name { get; set; }
            public string lastName { get; set; }
            /// <summary>
            /// requestedAge is an int kept beside birthDate as a string; neither is derived from
            /// the other, so they can disagree, and an unset age reads as 0.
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

        public class Price
        {
            public string code { get; set; }
            public string name { get; set; }
            /// <summary>
            /// quantity defaults to 0 and canBookAlone to false when not set, because both are
            /// value types.
            /// </summary>
            public int quantity { get; set; }
            public bool canBookAlone { get; set; }
        }

        /// <summary>
        /// Pricebreakdown is used by TravelCompositorBooking, Ticketservice, Transferservice and
        /// Transportservice, so adding or renaming a member here changes the shape of all four.
        /// </summary>
        public class Pricebreakdown
        {
            public NetProvider netProvider { get; set; }
            public OperatorFee operatorFee { get; set; }
            public OperatorManagementFee operatorManagementFee { get; set; }
            public PaymentFee paymentFee { get; set; }
            public MicrositeFee micrositeFee { get; set; }
            public AgencyFee agencyFee { get; set; }
            public AgencyManagerFee agencyManagerFee { get; set; }
            public AgencyManagementFee agencyManagementFee { get; set; }
            public TotalPrice totalPrice { get; set; }
            public NonCommissionableNetPrice nonCommissionableNetPrice { get; set; }
            public Taxes taxes { get; set; }
            public List<object> withHoldings { get; set; }
            public List<object> countryTaxes { get; set; }
            public ProviderNetPrice providerNetPrice { get; set; }
            /// <summary>
            /// The two exchange rates are bare doubles with no currency pair attached; which
            /// currencies they relate is not recorded in this type.
            /// </summary>
            public double exchangeRateMicrosite { get; set; }
            public double exchangeRateCommissionMicrosite { get; set; }
            public NetProviderPrice netProviderPrice { get; set; }
            public ProviderFee providerFee { get; set; }
        }

        /// <summary>
        /// ProviderFee and ProviderNetPrice have the same amount and currency shape but stay
        /// separate types, so one cannot be assigned where the other is expected.
        /// </summary>
        public class ProviderFee
        {
            public double amount { get; set; }
            public string currency { get; set; }
        }

        public class ProviderNetPrice
        {
            public double amount { get; set; }
            public string currency { get; set; }
        }

        public class Room
        {
            public string id { get; set; }
            public string roomTypeDescription { get; set; }
        }

        /// <summary>
        /// Root of the booking: scalar booking data first, then people, payment, the price
        /// breakdown and one list per service kind. Service kinds without a model class here are
        /// List&lt;object&gt;. Every reference-type property is null until set, so code looping
        /// over hotelservice or ticketservice must guard against null as well as empty.
        /// </summary>
        public class TravelCompositorBooking
        {
            public AuditData auditData { get; set; }
            public string id { get; set; }
            public string bookingReference { get; set; }
            public string customBookingReference { get; set; }
            public string status { get; set; }
            public string tripType { get; set; }
            public List<object> countryTaxes { get; set; }
            public int nightsCount { get; set; }
            public int destinationCount { get; set; }
            public DateTime creationDate { get; set; }
            public DateTime lastUpdateDate { get; set; }
            /// <summary>
            /// startDate, creationDate and lastUpdateDate are DateTime while endDate is a string,
            /// so comparing or subtracting them needs endDate parsed first; nightsCount is stored,
            /// not computed from the two dates.
            /// </summary>
            public DateTime startDate { get; set; }
            public string endDate { get; set; }
            /// <summary>
            /// adultCount, childCount and infantCount are separate totals; nothing here checks them
            /// against the entries in distribution.
            /// </summary>
            public int adultCount { get; set; }
            public int childCount { get; set; }
            public int infantCount { get; set; }
            public ContactPerson contactPerson { get; set; }
            public User user { get; set; }
            public FromIdeaSharedByUser fromIdeaSharedByUser { get; set; }
            public List<CancellationPolicy> cancellationPolicies { get; set; }
            public Payment payment { get; set; }
            public List<object> manualPayments { get; set; }
            public string notes { get; set; }
            public List<Historical> historical { get; set; }
            public InvoiceInfo invoiceInfo { get; set; }
            public string language { get; set; }
            public string salesChannel { get; set; }
            public List<object> pdfs { get; set; }
            public string ideaUrl { get; set; }
            public string voucherUrl { get; set; }
            public List<object> themesAssociated { get; set; }
            public string webSessionId { get; set; }
            public SourceMarket sourceMarket { get; set; }
            public EmergencyContact emergencyContact { get; set; }
            public Pricebreakdown pricebreakdown { get; set; }
            public List<Distribution> distribution { get; set; }
            public List<Hotelservice> hotelservice { get; set; }
            public List<Transportservice> transportservice { get; set; }
            public List<Ticketservice> ticketservice { get; set; }
            public List<object> insuranceservice { get; set; }
            public List<Transferservice> transferservice { get; set; }
            public List<object> carservice { get; set; }
            /// <summary>
            /// manualServices is a single object, unlike the list-valued service properties around
            /// it.
            /// </summary>
            public ManualServices manualServices { get; set; }
            public List<object> closedtourservice { get; set; }
            public List<object> cruiseservice { get; set; }
            public List<object> itemservice { get; set; }
            public List<object> invoices { get; set; }
            public List<object> clientrequest { get; set; }
            /// <summary>
            /// error is a list of strings; a null list and an empty list are distinct states a
            /// reader has to handle.
            /// </summary>
            public List<string> error { get; set; }
        }

        public class Segment
        {
            public string departureAirport { get; set; }
            public string arrivalAirport { get; set; }
            public string departureAirportName { get; set; }
            public string arrivalAirportName { get; set; }
            /// <summary>
            /// departureDate and arrivalDate are DateTime while durationInMinutes is stored on its
            /// own, so the duration is not recalculated from the two dates and need not match them.
            /// </summary>
            public DateTime departureDate { get; set; }
            public DateTime arrivalDate { get; set; }
            public string marketingAirlineCode { get; set; }
            public string operatingAirlineCode { get; set; }
            public string flightNumber { get; set; }
            public string cabinClass { get; set; }
            public int durationInMinutes { get; set; }
            public string transportType { get; set; }
            public string airlineReference { get; set; }
            public List<object> technicalStops { get; set; }
            public string segmentKey { get; set; }
            public List<object> seat { get; set; }
        }

        public class SocialNetworks
        {
            public string facebookUrl { get; set; }
            public string youtubeUrl { get; set; }
            public string instagramUrl { get; set; }
        }

        public class SourceMarket
        {
            public string id { get; set; }
            public string name { get; set; }
        }

        public class Taxes
        {
            public Microsite microsite { get; set; }
            public Operator Operator { get; set; }
        }

        /// <summary>
        /// Ticketservice, Transferservice and Transportservice repeat the same leading members,
        /// from id through amendments, without a shared base type, so a change to those common
        /// members has to be made in each class.
        /// </summary>
        public class Ticketservice
        {
            public string id { get; set; }
            public string bookingReference { get; set; }
            public string provider { get; set; }
            public string providerDescription { get; set; }
            public int providerConfigurationId { get; set; }
            public string priceType { get; set; }
            public DateTime startDate { get; set; }
            public DateTime endDate { get; set; }
            public string status { get; set; }
            public bool reav { get; set; }
            public string country { get; set; }
            public List<object> amendments { get; set; }
            public string ticketName { get; set; }
            public string modalitytName { get; set; }
            public string ticketModality { get; set; }
            public string ticketType { get; set; }
            public string ticketId { get; set; }
            public string duration { get; set; }
            public string meetingPoint { get; set; }
            public List<string> included { get; set; }
            public string description { get; set; }
            public string destination { get; set; }
            public List<string> remarks { get; set; }
            public string voucherUrl { get; set; }
            public string providerCode { get; set; }
            /// <summary>
            /// eventDate and eventTime are strings, unlike startDate and endDate in the same class,
            /// which are DateTime.
            /// </summary>
            public string eventDate { get; set; }
            public string eventTime { get; set; }
            public List<Price> prices { get; set; }
            public string eventLanguage { get; set; }
            public Pricebreakdown pricebreakdown { get; set; }
            public List<CancelPolicy> cancelPolicy { get; set; }
            public string providerBookingReference { get; set; }
        }

        public class ToPlace
        {
            public string type { get; set; }
            public string code { get; set; }
            public string name { get; set; }
        }

        /// <summary>
        /// Same two-member shape as PaymentFee and Taxes, kept as its own type.
        /// </summary>
        public class TotalPrice
        {
            public Microsite microsite { get; set; }
            public Operator Operator { get; set; }
        }

        public class Transferservice
        {
            public string id { get; set; }
            public string bookingReference { get; set; }
            public string provider { get; set; }
            public string providerDescription { get; set; }
            public int providerConfigurationId { get; set; }
            public string priceType { get; set; }
            public DateTime startDate { get; set; }
            public DateTime endDate { get; set; }
            public string status { get; set; }
            public bool reav { get; set; }
            public string country { get; set; }
            public List<object> amendments { get; set; }
            public FromPlace fromPlace { get; set; }
            public ToPlace toPlace { get; set; }
            public string destinationCode { get; set; }
            public string name { get; set; }
            public string transferType { get; set; }
            public string productType { get; set; }
            public string vehicleType { get; set; }
            public List<string> remarks { get; set; }
            /// <summary>
            /// An unset maximumWaitMinutes reads as 0 and cannot be told apart from an explicit
            /// zero; confirmedPickupTime likewise reads false when unset.
            /// </summary>
            public int maximumWaitMinutes { get; set; }
            public string telephoneAssistance { get; set; }
            public bool confirmedPickupTime { get; set; }
            public string providerTransferCode { get; set; }
            public string flightNumber { get; set; }
            public Pricebreakdown pricebreakdown { get; set; }
            public List<CancelPolicy> cancelPolicy { get; set; }
        }

        /// <summary>
        /// Transportservice adds lastUpdateDate and confirmationErrorCause beyond the members
        /// shared with the other service types, and holds its legs as a list of Segment.
        /// </summary>
        public class Transportservice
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
            public List<object> amendments { get; set; }
            public string providerBookingReference { get; set; }
            public string departureAirport { get; set; }
            public string arrivalAirport { get; set; }
            public bool onewayPrice { get; set; }
            public string includedBaggage { get; set; }
            public List<object> remarks { get; set; }
            public Pricebreakdown pricebreakdown { get; set; }
            public List<CancelPolicy> cancelPolicy { get; set; }
            public List<Segment> segment { get; set; }
            public List<object> baggage { get; set; }
        }

        /// <summary>
        /// The four fee classes here share amount, currency and perPassenger; perPassenger is only
        /// a flag, and these types do no multiplication by passenger count themselves.
        /// </summary>
        public class TripplannerGroundServicesFee
        {
            public double amount { get; set; }
            public string currency { get; set; }
            public bool perPassenger { get; set; }
        }

        public class TripPlannerHotelFee
        {
            public double amount { get; set; }
            public string currency { get; set; }
            public bool perPassenger { get; set; }
        }

        public class TripplannerInsuranceFee
        {
            public double amount { get; set; }
            public string currency { get; set; }
            public bool perPassenger { get; set; }
        }

        public class TripplannerTransportFee
        {
            public double amount { get; set; }
            public string currency { get; set; }
            public bool perPassenger { get; set; }
        }

        public class User
        {
            public string username { get; set; }
            /// <summary>
            /// microsite and Operator are strings on User, whereas Taxes, TotalPrice and PaymentFee
            /// hold Microsite and Operator objects under the same names, so code moving values
            /// between them cannot assign one to the other directly.
            /// </summary>
            public string microsite { get; set; }
            public string Operator { get; set; }
            public string name { get; set; }
            public string surname { get; set; }
            public string email { get; set; }
            public Country country { get; set; }
            public bool active { get; set; }
            public Agency agency { get; set; }
            public bool b2c { get; set; }
            public List<object> providerConfigs { get; set; }
        }

        /// <summary>
        /// ValorTarifas groups six Tarifas values plus its own cambio; each Tarifas carries a
        /// cambio too, so the value exists at both levels and nothing here keeps them equal.
        /// </summary>
        public class ValorTarifas
        {
            public Tarifas tarifa { get; set; }
            public Tarifas totalTarifa { get; set; }
            public Tarifas net { get; set; }
            public Tarifas totalNet { get; set; }
            public Tarifas operatorFee { get; set; }
            public Tarifas operatorFeePax { get; set; }

            /// <summary>
            /// decimal, like the amounts in Tarifas, so arithmetic within this pair stays in
            /// decimal and needs an explicit cast to meet the double amounts elsewhere.
            /// </summary>
            public decimal cambio { get; set; }
        }

        /// <summary>
        /// Tarifas pairs valor with moeda and valorMO with moedaMO; the moeda dictionaries are
        /// string-keyed with object values, so whatever fills them decides their keys and value
        /// types, and readers must check for missing keys and cast the values.
        /// </summary>
        public class Tarifas
        {
            public decimal valor { get; set; }
            public Dictionary<string, object> moeda { get; set; }
            public decimal valorMO { get; set; }
            public Dictionary<string, object> moedaMO { get; set; }
            public decimal cambio { get; set; }
        }
    }
}

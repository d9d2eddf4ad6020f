namespace Dalnovia.Common
{
    public class ApiConfig
    {
        public ApiConfig()
        {

        }
        /// <summary>
        /// Main API Root Address
        /// </summary>
        public static string DalnoviaApiUrl = "https://api.booking.example/api/";
        /// <summary>
        /// Third Api Root Address
        /// </summary>
        public static string ApiUrl = "https://api.booking-partner.example/api/";
        /// <summary>
        /// Main API Password
        /// </summary>
        public static string DalnoviaPassword = "YOUR_API_PASSWORD";
        /// <summary>
        /// Flight API Password
        /// </summary>
        public static string FlightPassword = "YOUR_API_PASSWORD";
        /// <summary>
        /// Hotel API Password
        /// </summary>
        public static string HotelPassword = "YOUR_API_PASSWORD";
        /// <summary>
        /// Train API Password
        /// </summary>
        public static string TrainPassword = "YOUR_API_PASSWORD";
    }
}

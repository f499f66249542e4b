/*
 * Loads a weather XML document from the address template in the WeatherUrl setting and maps its
 * current_conditions and forecast_conditions elements onto Conditions objects, reading each value
 * from a child element's data attribute. GetCurrentConditions and GetForecast each load the
 * document on their own, so calling both fetches it twice. Missing elements read as empty strings,
 * and icon paths are resolved against the service address.
 */
namespace GarlaFen
{
    using System;
    using System.Collections.Generic;
    using System.Configuration;
    using System.Linq;
    using System.Xml.Linq;

    /// <summary>
    /// The weather of a place, now (City .. Wind) or on one forecast day (DayOfWeek, High, Low in °F).
    /// </summary>
    public class Conditions
    {
        /// <summary>
        /// Every property holds the data attribute's text as given, so any units or labels in the
        /// feed stay in the string.
        /// </summary>
        public string City { get; set; }
        public string Condition { get; set; }
        public string TempF { get; set; }
        public string TempC { get; set; }
        public string Humidity { get; set; }
        public string Wind { get; set; }
        public string Icon { get; set; }
        public string DayOfWeek { get; set; }
        public string High { get; set; }
        public string Low { get; set; }
    }

    /// <summary>
    /// Asks the weather service, whose address (with {0} for the place) is the setting WeatherUrl.
    /// </summary>
    public static class clsWeather
    {
        /// <summary>
        /// The current conditions, or null when the service does not know the place.
        /// </summary>
        public static Conditions GetCurrentConditions(string strLocation)
        {
            string strUrl;
            XElement objWeather = GetWeather(strLocation, out strUrl);
            // problem_cause marks a place the service could not answer for; either that or a
            // missing current_conditions gives null rather than an empty object.
            XElement objCurrent = objWeather.Element("current_conditions");
            if (objWeather.Element("problem_cause") != null || objCurrent == null)
            {
                return null;
            }

            return new Conditions
            {
                City = strData(objWeather.Element("forecast_information"), "city"),
                Condition = strData(objCurrent, "condition"),
                TempF = strData(objCurrent, "temp_f"),
                TempC = strData(objCurrent, "temp_c"),
                Humidity = strData(objCurrent, "humidity"),
                Wind = strData(objCurrent, "wind_condition"),
                Icon = strIconUrl(strUrl, strData(objCurrent, "icon"))
            };
        }

        /// <summary>
        /// One Conditions a forecast day.
        /// </summary>
        public static List<Conditions> GetForecast(string strLocation)
        {
            string strUrl;
            // No problem_cause check here: a document without forecast_conditions simply yields an
            // empty list.
            return GetWeather(strLocation, out strUrl).Elements("forecast_conditions").Select(objDay => new Conditions
            {
                DayOfWeek = strData(objDay, "day_of_week"),
                Condition = strData(objDay, "condition"),
                High = strData(objDay, "high"),
                Low = strData(objDay, "low"),
                Icon = strIconUrl(strUrl, strData(objDay, "icon"))
            }).ToList();
        }

        private static XElement GetWeather(string strLocation, out string strUrl)
        {
            // The location is escaped before it fills {0}, so a place like "New York" goes in as
            // New%20York.
            strUrl = string.Format(ConfigurationManager.AppSettings["WeatherUrl"], Uri.EscapeDataString(strLocation));
            // Takes the first weather element, the root itself or one below it; with none, First
            // throws InvalidOperationException.
            return XDocument.Load(strUrl).Root.DescendantsAndSelf("weather").First();
        }

        private static string strData(XElement objParent, string strName)
        {
            XElement objNode = objParent == null ? null : objParent.Element(strName);
            // A missing parent or element gives an empty string; an element without a data
            // attribute gives null.
            return objNode == null ? string.Empty : (string)objNode.Attribute("data");
        }

        private static string strIconUrl(string strUrl, string strIcon)
        {
            // A relative icon such as /images/sun.gif takes the scheme and host of the service
            // address; an absolute one is kept as it is.
            return string.IsNullOrEmpty(strIcon) ? string.Empty : new Uri(new Uri(strUrl), strIcon).AbsoluteUri;
        }
    }
}

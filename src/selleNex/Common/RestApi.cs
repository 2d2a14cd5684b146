/*
 * Sends HTTP requests to a JSON service and maps the replies onto plain classes by reflection.
 * GetList issues a GET and turns a JSON array into a list; Post serializes an object's public
 * properties into a JSON body and maps the single reply object. Both read the whole body, treat a
 * non-200 status as an error that carries that body, and on WebException try to turn the error
 * body into a WebApiException before rethrowing. Mapping fills only string, int, long and double
 * properties whose names match JSON keys exactly.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Json;
using System.IO;
using System.Net;
using System.Reflection;
using System.Text;

namespace selleNex.Common
{    
    public class RestApi
    {
        private static readonly Type StringType = typeof(string);
        private static readonly Type IntType = typeof(int);
        private static readonly Type LongType = typeof(long);
        private static readonly Type DoubleType = typeof(double);
        
        public static List<T> GetList<T>(Uri uri) where T : class
        {
            // Sets the process-wide limit on concurrent connections per host on every call, which
            // affects all other HttpWebRequests in the process; the timeout is 300000 ms, five
            // minutes.
            ServicePointManager.DefaultConnectionLimit = 10;
            var server = (HttpWebRequest)WebRequest.Create(uri);
            server.Timeout = 300000;

            try
            {
                using (var response = (HttpWebResponse)server.GetResponse())
                {
                    var responseString = ReadResponseString(response);
                    // GetResponse already throws WebException for error statuses, so this check
                    // catches the remaining non-200 replies such as 204 and reports the status
                    // text plus the body.
                    if (response.StatusCode != HttpStatusCode.OK)
                    {
                        var statusException = new Exception(response.StatusDescription + "\n" + responseString);
                        response.Close();
                        throw statusException;
                    }
                    var retval = ParseJsonList<T>(responseString);
                    response.Close();
                    return retval;
                }
            }
            catch (WebException e)
            {
                ThrowWebExceptionResponse(e);
                // Reached when there was no error response, as on a timeout, or when the error
                // body held no ExceptionMessage; the original WebException is rethrown with its
                // stack.
                throw;
            }
        }

        public static T Post<T>(Uri uri, object payload) where T : class
        {
            ServicePointManager.DefaultConnectionLimit = 10;
            var server = (HttpWebRequest)WebRequest.Create(uri);
            server.Timeout = 300000;
            var payloadJson = ToJson(payload);
            // The body is the UTF-8 text of the JSON object, and ContentLength must be the byte
            // count, which can exceed the character count for non-ASCII values.
            var bytes = Encoding.UTF8.GetBytes(payloadJson.ToString());

            server.Method = "POST";
            server.ContentType = "application/json";
            server.ContentLength = bytes.Length;

            try
            { 
                // The using closes the request stream, so the body is complete before GetResponse
                // waits for the reply.
                using (var requestStream = server.GetRequestStream())
                    requestStream.Write(bytes, 0, bytes.Length);
                using (var response = (HttpWebResponse)server.GetResponse())
                {
                    var responseString = ReadResponseString(response);
                    if (response.StatusCode != HttpStatusCode.OK)
                    {
                        var statusException = new Exception(response.StatusDescription + "\n" + responseString);
                        response.Close();
                        throw statusException;
                    }
                    var retval = ParseJsonObject<T>(responseString);
                    response.Close();
                    return retval;
                }
            }
            catch (WebException e)
            {
                ThrowWebExceptionResponse(e);
                throw;
            }
        }

        private static void ThrowWebExceptionResponse(WebException e) //System.Net.WebException
        {
            // With no response, such as after a connect failure or timeout, nothing is read and
            // the caller rethrows the WebException.
            if (e.Response == null) return;
            using (var errorResponse = e.Response) //System.Net.WebResponse
            {
                var respText = ReadResponseString(errorResponse);
                WebiApiError respObject;
                try
                {
                    // An empty body gives null and a body without ExceptionMessage falls through,
                    // leaving the caller to rethrow; a body that is not JSON becomes an Exception
                    // that quotes the raw text.
                    respObject = ParseJsonObject<WebiApiError>(respText); 
                }
                catch (Exception parseException)
                {
                    throw new Exception("Parser Error for Exception " + parseException.GetType().Name + ": " + respText, parseException);
                }

                if (respObject != null && !string.IsNullOrEmpty(respObject.ExceptionMessage))
                {
                    throw new WebApiException(respObject);
                }
            }

        }

        private static string ReadResponseString(WebResponse response)
        {
            using (var responseStream = response.GetResponseStream())
            {
                // Returns null when there is no body stream; StreamReader decodes as UTF-8 by
                // default.
                if (responseStream != null)
                {
                    using (var sr = new StreamReader(responseStream))
                    {
                        return sr.ReadToEnd();
                    }
                }
            }
            return null;
        }

        private static List<T> ParseJsonList<T>(string s) where T : class
        {
            if (string.IsNullOrEmpty(s))
                return null;
            try
            {
                // A body that parses to anything but an array yields null instead of a list, while
                // an empty array yields an empty list.
                var objectArray = JsonValue.Parse(s) as JsonArray;
                if (objectArray == null) return null;
                var result = new List<T>();
                // Property metadata is read once and reused for every element.
                var propertyInfos = typeof(T).GetProperties();
                foreach (var jsonObject in objectArray)
                {
                    result.Add(ParseJsonObject<T>(jsonObject, propertyInfos));
                }
                return result;
            }
            catch (Exception e)
            {
                // Any failure in parsing or mapping is wrapped with the exception's type name and
                // the whole raw body.
                throw new Exception("Parser Error " + e.GetType().Name + ": " + s, e);
            }
        }

        /// <summary>
        /// Needs a public parameterless constructor on T. Only string, int, long and double
        /// properties are filled, matched by exact property name. Every other property keeps its
        /// default value. A value that is an object or array fails the JsonPrimitive cast.
        /// </summary>
        private static T ParseJsonObject<T>(JsonValue jsonObject, IEnumerable<PropertyInfo> properties) where T : class
        {
            var result = Activator.CreateInstance<T>();
            foreach (var propertyInfo in properties)
            {
                // definierte Werte parsen
                if (jsonObject.ContainsKey(propertyInfo.Name))
                {
                    var jsonValue = jsonObject[propertyInfo.Name];
                    if (jsonValue == null) continue;
                    // For string and int the boxed primitive is set as it is, so it must already
                    // have the property's type, unlike the long and double branch below, which
                    // converts.
                    if (propertyInfo.PropertyType == StringType || propertyInfo.PropertyType == IntType) 
                    {
                    	var jsonPrimitive = (JsonPrimitive)jsonValue;
                        propertyInfo.SetValue(result, jsonPrimitive.Value, null);
                    }
                    else if (propertyInfo.PropertyType == LongType || propertyInfo.PropertyType == DoubleType)
                    {
                        // A JSON number arrives as an int, a long or a double, so it is widened to
                        // the property's type.
                        var jsonPrimitive = (JsonPrimitive)jsonValue;
                        propertyInfo.SetValue(result, Convert.ChangeType(jsonPrimitive.Value, propertyInfo.PropertyType, CultureInfo.InvariantCulture), null);
                    }
                }
            }
            return result;
        }

        private static T ParseJsonObject<T>(string s) where T : class
        {
            if (string.IsNullOrEmpty(s))
                return null;
            // Unlike in ParseJsonList, parse and mapping exceptions here are not wrapped, so
            // callers see them directly.
            var jsonObject = JsonValue.Parse(s);
            if (jsonObject == null) return null;
            var propertyInfos = typeof(T).GetProperties();
            return ParseJsonObject<T>(jsonObject, propertyInfos);
        }

        private static JsonObject ToJson(object o)
        {
            var jsonPropertyList = new List<KeyValuePair<string, JsonValue>>();
            if (o != null)
            {
                // Reads the public properties of the runtime type, so a derived payload
                // contributes its extra properties; a null payload gives an empty object.
                var propertyInfos = o.GetType().GetProperties();
                foreach (var propertyInfo in propertyInfos)
                {
                    jsonPropertyList.Add(new KeyValuePair<string,JsonValue>(propertyInfo.Name, JsonValue.ToJsonValue(propertyInfo.GetValue(o, null))));
                }
            }
            // JsonObject sorts keys ordinally, so the body lists properties in that order, not in
            // declaration order.
            return new JsonObject(jsonPropertyList);
        }
    }
}

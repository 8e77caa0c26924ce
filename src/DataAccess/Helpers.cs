/*
 * Supplies Newtonsoft.Json extension methods that DataAccess uses for request bodies and
 * responses, plus the exception thrown when a response's request URI lacks "api".
 */
using Newtonsoft.Json;


namespace FenneLin.DataAccess
{
    class Helpers
    {

    }
    public class LanvaniaErrorConexion : System.Exception
    {
    }
    public static class Json
    {
        public static string ToJson(this object obj)
        {
            return JsonConvert.SerializeObject(obj);
        }

        public static T FromJson<T>(this string value)
        {
            return JsonConvert.DeserializeObject<T>(value);
        }
    }

}

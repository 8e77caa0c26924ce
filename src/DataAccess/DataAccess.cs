/*
 * Wraps a REST catalog service in static async calls for categories, products, orders, user
 * profiles, prices and image uploads. Each public method builds a relative route and passes it to
 * GetData or PostData, and PostImage is the multipart variant of the same pattern. These helpers
 * fill the URL template, send the request through a new HttpClient on ModernHttpClient's
 * NativeMessageHandler, and turn the status code into a deserialized value, a default value or an
 * exception. JSON conversion goes through the ToJson and FromJson extensions in Helpers. Requests
 * share no client, because each call creates its own.
 */
using System;
using System.Threading.Tasks;
using System.Net.Http;
using System.Net;
using FenneLin.Models;
using System.Text;
using ModernHttpClient;
using System.Collections.Generic;
using System.Net.Http.Headers;

namespace FenneLin.DataAccess
{
    public class DataAccess
    {
        /// <summary>
        /// URL template whose single {0} placeholder receives a route such as Cyvatix/Categorias,
        /// giving a URL ending in api/Cyvatix/Categorias.
        /// </summary>
        public const string ApiUriObtetoProductos = "https://catalog-api.example/api/{0}";
        private static System.Threading.ManualResetEvent evt = new System.Threading.ManualResetEvent(false);

        /// <summary>
        /// Posts objString as a UTF-8 application/json body and maps the reply by status. A 200 or
        /// 201 deserializes the body to T, and a 406 or 422 throws HttpRequestException with the
        /// raw body as its message. A 500 deserializes the body into an Exception and throws it.
        /// Any other status returns default(T), which is null for the model classes used here.
        /// </summary>
        static async Task<T> PostData<T>(string objString, string baseUri)
        {
            try
            {

                string uri = string.Format(ApiUriObtetoProductos, baseUri);

                var client = new HttpClient(new NativeMessageHandler());
                client.BaseAddress = new Uri(uri);
                client.BaseAddress = new Uri(ApiUriObtetoProductos);
                client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("*/*"));
                client.DefaultRequestHeaders.Add("JSON", "postValues");
                // PostAsync receives the absolute formatted uri, which takes precedence over
                // whatever BaseAddress holds.
                HttpResponseMessage response = await client.PostAsync(uri, new StringContent(objString, Encoding.UTF8, "application/json"));

                // The body is read before the switch because both the success and the error
                // branches use it.
                var responseserialized = await response.Content.ReadAsStringAsync();


                switch (response.StatusCode)
                {
                    case System.Net.HttpStatusCode.OK:
                    case System.Net.HttpStatusCode.Created:
                        {
                            return responseserialized.FromJson<T>();
                        }
                    case HttpStatusCode.NotAcceptable:
                    case (HttpStatusCode)422:
                        {
                            throw new HttpRequestException(responseserialized);
                        }
                    case System.Net.HttpStatusCode.InternalServerError:
                        {
                            throw responseserialized.FromJson<Exception>();
                        }
                    default:
                        {
                            return default(T);
                        }
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        
        /// <summary>
        /// Sends a GET to the route and maps the reply by status. A 200, 201 or 302 deserializes
        /// the body to T, and a 404 or 406 returns default(T). A 422 throws HttpRequestException
        /// carrying the body, and a 500 throws the body deserialized as an Exception. Statuses with
        /// no case leave the switch and reach the final return default(T), which for T = double is
        /// 0.
        /// </summary>
        static async Task<T> GetData<T>(string baseUri)
        {
            try
            {

                string uri = string.Format(ApiUriObtetoProductos, baseUri);

                var response = await new HttpClient(new NativeMessageHandler()) { BaseAddress = new Uri(uri) }.GetAsync(uri);
                // Parsing only goes ahead when the URI of the request behind the response contains
                // "api"; otherwise the method throws LanvaniaErrorConexion without reading the
                // body.
                if (response.RequestMessage.RequestUri.ToString().Contains("api"))
                {
                    var responseserialized = await response.Content.ReadAsStringAsync();
                    switch (response.StatusCode)
                    {
                        case System.Net.HttpStatusCode.Created:
                            {
                                return responseserialized.FromJson<T>();
                            }
                        case System.Net.HttpStatusCode.NotFound:
                        case HttpStatusCode.NotAcceptable:
                            {
                                return default(T);
                            }
                        case (HttpStatusCode)422:
                            {
                                throw new HttpRequestException(responseserialized);
                            }
                        case HttpStatusCode.Found:
                            {
                                return responseserialized.FromJson<T>();

                            }
                        case System.Net.HttpStatusCode.OK:
                            {
                                return responseserialized.FromJson<T>();
                            }
                        case System.Net.HttpStatusCode.InternalServerError:
                            {
                                throw responseserialized.FromJson<Exception>();
                            }
                    }
                }
                else
                {
                    throw new LanvaniaErrorConexion();
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }

            return default(T);
        }

        /// <summary>
        /// Uploads the bytes as a multipart form part named file, with a random GUID .jpg filename,
        /// and returns the raw response body on 201. A 500 throws the body deserialized as an
        /// Exception, while a 400 or any other status returns an empty string. The same "api" URI
        /// check as in GetData applies.
        /// </summary>
        static async Task<string> PostImage(ByteArrayContent file, string baseUri)
        {

            try
            {
                // This overwrites the headers of the caller's ByteArrayContent, so the object
                // passed in leaves with the octet-stream type and the form-data disposition set.
                file.Headers.ContentType = MediaTypeHeaderValue.Parse("application/octet-stream");
                file.Headers.ContentDisposition = new ContentDispositionHeaderValue("form-data") { Name = "file", FileName = Guid.NewGuid() + ".jpg" };

                string uri = string.Format(ApiUriObtetoProductos, baseUri);
                var client = new HttpClient(new NativeMessageHandler());
                client.BaseAddress = new Uri(uri);


                MultipartFormDataContent form = new MultipartFormDataContent();
                form.Add(file);

                HttpResponseMessage response = await client.PostAsync(uri, form);

                if (response.RequestMessage.RequestUri.ToString().Contains("api"))
                {
                    var responseserialized = await response.Content.ReadAsStringAsync();
                    switch (response.StatusCode)
                    {
                        case System.Net.HttpStatusCode.Created:
                            {
                                return responseserialized;
                            }
                        case System.Net.HttpStatusCode.InternalServerError:
                            {
                                throw responseserialized.FromJson<Exception>();
                            }
                        case System.Net.HttpStatusCode.BadRequest:
                            {
                                return string.Empty;
                            }
                        default:
                            {
                                return "";
                            }
                    }
                }
                else
                {
                    throw new LanvaniaErrorConexion();
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        #region ConexionInternet
        /// <summary>
        /// Returns true whenever a GET to a public site completes without throwing, whatever its
        /// status code; any exception, such as a DNS failure or a timeout, yields false.
        /// </summary>
        public static async Task<bool> CheckForInternetConnection()
        {
            try
            {
                var response = await new HttpClient(new NativeMessageHandler()) { BaseAddress = new Uri("http://www.google.com") }.GetAsync("http://www.google.com");


                return true;
            }
            catch
            {
                return false;
            }
        }
        #endregion
        #region ClaseConexion
        public async static Task<List<FenneLin.Models.Categorias>> GetCategorias()
        {
            // Each wrapper below awaits GetData or PostData with its route, so its null or 0
            // results and its thrown exceptions follow those helpers' status mapping.
            return await GetData<List<FenneLin.Models.Categorias>>("Cyvatix/Categorias");
        }
        public async static Task<Categorias> GetProductos()
        {
            return await GetData<Categorias>("Cyvatix/Productos");
        }

        public async static Task<List<string>> GetNameProducts(string Find)
        {
            // Find is URL-encoded before it is inserted; for example "pan dulce" becomes pan+dulce
            // in the query string.
            return await GetData<List<string>>(string.Format("Cyvatix/NombresProducto?Find={0}", WebUtility.UrlEncode(Find)));
        }
        public async static Task<List<Productos>> GetProductsForName(string Find)
        {
            return await GetData<List<FenneLin.Models.Productos>>(string.Format("Cyvatix/ProductoPorNombre?Find={0}", WebUtility.UrlEncode(Find)));
        }
        public async static Task<List<Productos>> GetProductsForCat(long Id)
        {
            // Long ids are inserted without encoding, since their text form holds only digits and
            // an optional minus sign.
            return await GetData<List<FenneLin.Models.Productos>>(string.Format("Cyvatix/ProductosCategoria?Id={0}", Id));
        }

        /// <summary>
        /// Serializes the whole AllPedido, the user plus the cart lines, as the JSON body, and
        /// reads the reply as a Pedido.
        /// </summary>
        public async static Task<Pedido> Order(AllPedido Pedido)
        {

            return await PostData<Pedido>(Pedido.ToJson(), "Cyvatix/Pedido");

        }
        public async static Task<Usuario> CrearoModificarUsuario(Usuario Usuario)
        {
            // One endpoint handles both creation and modification, and the server's reply is
            // deserialized back into a Usuario.
            return await PostData<Usuario>(Usuario.ToJson(), "Cyvatix/RegisterOrCreateuser");
        }
        public async static Task<Usuario> GetProfile(long IdUser)
        {
            return await GetData<Usuario>(string.Format("Cyvatix/GetProfile?IdUser={0}",IdUser));
        }
        public async static Task<Categorias> GetProductosNew()
        {
            return await GetData<Categorias>("Cyvatix/ProductosConPrecio");
        }
        public async static Task<List<Productos>> GetProductsForNameNew(string Find)
        {
            return await GetData<List<FenneLin.Models.Productos>>(string.Format("Cyvatix/ProductoPorNombreNew?Find={0}", WebUtility.UrlEncode(Find)));
        }
        public async static Task<List<Productos>> GetProductsForCatNew(long Id)
        {
            return await GetData<List<FenneLin.Models.Productos>>(string.Format("Cyvatix/ProductosCategoriaNew?Id={0}", Id));
        }
        public async static Task<double> PrecioProducto(float IdProduct)
        {
            // The float id is formatted by string.Format, so a whole value like 42 appears as 42
            // in the query. A 404, a 406 or an unmapped status yields a price of 0.
            return await GetData<double>(string.Format("Cyvatix/GetPriceProductId?IdProduct={0}", IdProduct));
        }


        #endregion

    }
}

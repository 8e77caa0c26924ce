/*
 * These rules check the stored reference-price flag and how the data access layer reports records
 * the API cannot find.
 */
using Xunit;

namespace FenneLin.Tests
{
    public class RuleTests : AppTest
    {
        /// <summary>
        /// Only the literal "true" hides the notice. A missing flag, "null" and "false" all show
        /// it.
        /// </summary>
        [Theory]
        [InlineData(null, true)]
        [InlineData("null", true)]
        [InlineData("false", true)]
        [InlineData("true", false)]
        public void ThePriceNoticeShowsUntilTheStoredFlagReadsTrue(string flag, bool shown)
        {
            var user = Api<Models.Usuario>("Cyvatix/RegisterOrCreateuser", new Models.Usuario { Nombres = "Ana" });
            var properties = new List<(string, string)> { ("DataUser", Newtonsoft.Json.JsonConvert.SerializeObject(user)) };
            if (flag != null)
                properties.Add(("PreciosReferencia", flag));
            Store(properties.ToArray());

            Assert.Equal(shown, Start().Contains("Los precios de nuestros productos son de referencia"));
            if (shown)
                Assert.Contains("row 1: Granos", Do("Entendido"));
            // In every case, the flag is stored as "true" once the notice has been dealt with.
            Assert.Equal("true", Stored["PreciosReferencia"]);
        }

        [Fact]
        public void ANotFoundAnswerIsNoResult()
        {
            // An unknown profile id returns null, and an unknown product id returns a price of 0.
            Assert.Null(Task.Run(() => DataAccess.DataAccess.GetProfile(987654)).Result);
            Assert.Equal(0, Task.Run(() => DataAccess.DataAccess.PrecioProducto(99)).Result);
        }
    }
}

using DRATEVEX.Metering.Obis;
using Microsoft.VisualStudio.TestTools.UnitTesting;

namespace DRATEVEX.Obis.Test
{
    [TestClass]
    public class ObisIdTest
    {
        [TestMethod]
        public void ParseText()
        {
            var id = new ObisId("1-0:1.8.0*255");
            Assert.IsTrue(id.Valid);
            Assert.AreEqual(8, id.D);
        }
    }
}

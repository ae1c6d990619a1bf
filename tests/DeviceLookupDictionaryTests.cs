/*
 * Builds the device table and checks that a model code and a full name each lead to their image
 * name.
 */
using Xunit;

namespace GalsaRex.Tests
{
    public class DeviceLookupDictionaryTests
    {
        [Fact]
        public void ModelCodesAndFullNamesMapToTheirImageNames()
        {
            // Devices() throws on a duplicate key.
            var devices = DeviceLookupDictionary.Devices();

            Assert.Equal("MyBookLive", devices["AP1NC"]);
            Assert.Equal("WDTVLiveStreamingMediaPlayer", devices["DALMEVIA TV Live"]);
        }
    }
}

using System.IO;
using Xunit;

namespace IxviNo.Tests
{
    public class MediaProfilesTests : ConverterTestBase
    {
        [Fact]
        public void PocketPCAndGigabeatConvertWithTheirProfilesFromTheFile()
        {
            string pocketPC = Queue(MakeVideo("a.avi", 1), eDeviceType.ePocketPC, eFormatType.eWMV, eQualityGroup.eQualityGood);
            string gigabeat = Queue(MakeVideo("b.avi", 1), eDeviceType.eGigabeat, eFormatType.eWMV, eQualityGroup.eQualityBest);

            QueueStartup();

            Assert.Equal(eStatusType.eComplete, WaitForEnd(pocketPC));
            Assert.Equal(eStatusType.eComplete, WaitForEnd(gigabeat));
            Assert.Equal("320x240", FrameSize(Path.Combine(_outFolder, "PocketPC", "a_good.wmv")));
            Assert.Equal("320x240", FrameSize(Path.Combine(_outFolder, "GigaBeat", "b_best.wmv")));
        }
    }
}

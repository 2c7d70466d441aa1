using System;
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
            // Both devices come out at 320x240, the size their profiles in MediaProfiles.xml give.
            Assert.Equal("320x240", FrameSize(Path.Combine(_outFolder, "PocketPC", "a_good.wmv")));
            Assert.Equal("320x240", FrameSize(Path.Combine(_outFolder, "GigaBeat", "b_best.wmv")));
        }

        [Fact]
        public void AFileThatBreaksOffGivesTheBuiltInProfilesAndADeviceTheyLackTheDefaultProfile()
        {
            // The shared profiles file beside the test assembly is replaced. The finally block
            // puts the shipped text back even if the test fails.
            string file = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "MediaProfiles.xml");
            string shipped = File.ReadAllText(file);
            // The text breaks off inside a second Profile element, after one complete profile
            // sized 176x144.
            File.WriteAllText(file, "<MediaProfiles>\n<Profile>\n<DeviceType>3</DeviceType>\n<QualityCategory>25</QualityCategory>\n"
                + "<VideoResolutionX>176</VideoResolutionX>\n<VideoResolutionY>144</VideoResolutionY>\n</Profile>\n<Profile");
            try
            {
                string zune = Queue(MakeVideo("a.avi", 1), eDeviceType.eZune, eFormatType.eWMV, eQualityGroup.eQualityGood);
                string pocketPC = Queue(MakeVideo("b.avi", 1), eDeviceType.ePocketPC, eFormatType.eWMV, eQualityGroup.eQualityGood);

                QueueStartup();

                Assert.Equal(eStatusType.eComplete, WaitForEnd(zune));
                Assert.Equal(eStatusType.eComplete, WaitForEnd(pocketPC));
                // Neither expected size is 176x144: Zune gets its built-in profile, and PocketPC,
                // which the built-ins lack, gets the default profile.
                Assert.Equal("480x272", FrameSize(Path.Combine(_outFolder, "Zune", "a_good.wmv")));
                Assert.Equal("320x240", FrameSize(Path.Combine(_outFolder, "PocketPC", "b_good.wmv")));
            }
            finally
            {
                File.WriteAllText(file, shipped);
            }
        }
    }
}

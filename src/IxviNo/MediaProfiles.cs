using System;
using System.Xml;
using System.Collections;

namespace IxviNo
{
    /// <summary>
    /// Illustrates MediaProfiles class, contains information required for transcoding the media.
    /// </summary>
    class MediaProfiles
    {
        /// <summary>
        /// DeviceType and QualityCategory together form the lookup key "DeviceType,QualityCategory"
        /// in profileTable, so changing either after the profile is stored makes the key stale.
        /// </summary>
        int m_deviceType;
        string m_mediaFileExtn;
        int m_qualityCategory;
        uint m_videoBitRate;	//Required target video bitrate in bits
        uint m_videoFrameRate;	// Target framerate in frames/second
        uint m_videoResolutionX;// Target width in pixels
        uint m_videoResolutionY;// Target height  in pixels

        uint m_audioBitRate;	// Required target audio bitrate in bits
        uint m_audioChannels;	// Required target number of audio channels

        uint m_VideoProfile;
        string m_muxFormatType;
        string m_audioFormatType;
        string m_videoFormatType;
        /// <summary>
        /// Shared by all instances. It is null until PopulateProfileTable runs, and each run
        /// replaces it with a new table.
        /// </summary>
        static Hashtable profileTable;

        /// <summary>
        /// Set to true once at least one profile is stored, from the XML or from the built-in
        /// defaults.
        /// </summary>
        public static bool profileTablePopulated = false;

        /// <summary>
        /// These defaults stay in place for any field that a Profile element in the XML leaves out
        /// or that fails to parse.
        /// </summary>
        public MediaProfiles()
        {
            m_deviceType = 0;
            m_mediaFileExtn = String.Empty;
            m_qualityCategory = 0;
            m_videoBitRate = 750000;
            m_videoFrameRate = 30;
            m_videoResolutionX = 320;
            m_videoResolutionY = 240;
            m_audioBitRate = 96000;
            m_audioChannels = 2;
            m_VideoProfile = 0;
            m_muxFormatType = String.Empty;
            m_audioFormatType = String.Empty;
            m_videoFormatType = String.Empty;
        }


        public int DeviceType
        {
            get
            {
                return m_deviceType;
            }
            set
            {
                m_deviceType = value;
            }
        }

        public string MediaFileExtn
        {
            get
            {
                return m_mediaFileExtn;
            }
            set
            {
                m_mediaFileExtn = value;
            }
        }

        public uint VideoProfile
        {
            get
            {
                return m_VideoProfile;
            }
            set
            {
                m_VideoProfile = value;
            }
        }

        public int QualityCategory
        {
            get
            {
                return m_qualityCategory;
            }
            set
            {
                m_qualityCategory = value;
            }
        }

        public uint VideoBitRate
        {
            get
            {
                return m_videoBitRate;
            }
            set
            {
                m_videoBitRate = value;
            }
        }

        public uint VideoFrameRate
        {
            get
            {
                return m_videoFrameRate;
            }
            set
            {
                m_videoFrameRate = value;
            }
        }

        public uint VideoResolutionX
        {
            get
            {
                return m_videoResolutionX;
            }
            set
            {
                m_videoResolutionX = value;
            }
        }

        public uint VideoResolutionY
        {
            get
            {
                return m_videoResolutionY;
            }
            set
            {
                m_videoResolutionY = value;
            }
        }

        public uint AudioBitRate
        {
            get
            {
                return m_audioBitRate;
            }
            set
            {
                m_audioBitRate = value;
            }
        }

        public uint AudioChannels
        {
            get
            {
                return m_audioChannels;
            }
            set
            {
                m_audioChannels = value;
            }
        }
        public string MuxFormatType
        {
            get
            {
                return m_muxFormatType;
            }
            set
            {
                m_muxFormatType = value;
            }
        }

        public string AudioFormatType
        {
            get
            {
                return m_audioFormatType;
            }
            set
            {
                m_audioFormatType = value;
            }
        }

        public string VideoFormatType
        {
            get
            {
                return m_videoFormatType;
            }
            set
            {
                m_videoFormatType = value;
            }
        }

        /// <summary>
        /// Loads profiles from MediaProfiles.xml in the application base directory. If the file
        /// cannot be read or is not well-formed, the built-in defaults below are used instead.
        /// Must run before QueryProfileTable.
        /// </summary>
        public static void PopulateProfileTable() 
        {
            profileTable = new Hashtable();
            string key;

            // current path
            string currentPath = System.AppDomain.CurrentDomain.BaseDirectory;
            XmlTextReader textReader = null;

            try
            {
                // read the XML
                // The base directory need not end with a separator: in an AppDomain made by
                // Mono's test host it does not.
                textReader = new XmlTextReader(System.IO.Path.Combine(currentPath, "MediaProfiles.xml"));
                // With no resolver, external entities and DTDs named in the file are not fetched.
                textReader.XmlResolver = null;
                // Read until end
                while (textReader.Read())
                {
					// Get the node type
					switch(textReader.NodeType) {
						case XmlNodeType.Element: // The node is an element.
							if(String.Compare(textReader.Name, "Profile") ==  0)
							{
								// A new profile starts from the constructor defaults for every
								// Profile element.
								MediaProfiles profiles = new MediaProfiles();
								textReader.Read();
								// Reads child elements until the reader reaches the next node
								// named Profile, which is the closing tag of this profile.
								while(String.Compare(textReader.Name, "Profile") !=  0)
								{
								// A bad value only loses that one field, which keeps its default.
								// The error is written to the console and parsing goes on.
								try
								{
									// Switch on attributes of profile. Only a start tag is matched: a
									// value that does not parse leaves the reader on its end tag.
									switch((textReader.NodeType == XmlNodeType.Element) ? textReader.Name : String.Empty)
									{
										case "DeviceType" :
											profiles.DeviceType = textReader.ReadElementContentAsInt();
											break;
										case "MediaFileExtension" :
											profiles.MediaFileExtn = textReader.ReadElementContentAsString();
											break;

										case "VideoProfile" :
											// The value is read as a signed int and then cast. A
											// negative value wraps around: -1 becomes 4294967295.
											profiles.VideoProfile = (uint)textReader.ReadElementContentAsInt();
											break;

										case "QualityCategory":
											profiles.QualityCategory = textReader.ReadElementContentAsInt();
											break;

										case "VideoBitRate":
											profiles.VideoBitRate = (uint)textReader.ReadElementContentAsInt();
											break;
									
										case "VideoFrameRate":
											profiles.VideoFrameRate = (uint)textReader.ReadElementContentAsInt();
											break;

										case "VideoResolutionX":
											profiles.VideoResolutionX = (uint)textReader.ReadElementContentAsInt();
											break;

										case "VideoResolutionY":
											profiles.VideoResolutionY = (uint)textReader.ReadElementContentAsInt();
											break;
								    
										case "AudioBitRate":
											profiles.AudioBitRate = (uint)textReader.ReadElementContentAsInt();
											break;

										case "AudioChannels":
											profiles.AudioChannels = (uint)textReader.ReadElementContentAsInt();
											break;
								    
										case "MuxFormatType" :
											profiles.MuxFormatType = textReader.ReadElementContentAsString();
											break;

										case "AudioFormatType" :
											profiles.AudioFormatType = textReader.ReadElementContentAsString();
											break;

										case "VideoFormatType" :
											profiles.VideoFormatType = textReader.ReadElementContentAsString();
											break;

										default :
											// Each field above reads its whole element; white space,
											// comments, end tags and unknown elements are stepped over.
											textReader.Skip();
											break;
								    }
                                }
                                // A file that is not well-formed goes on to the built-in defaults.
                                catch (Exception e) when (textReader.ReadState != ReadState.Error)
                                {
                                    Console.WriteLine("Error :" + e.ToString());
                                }
							}
							// Example: eZune (3) at eQualityBetter (50) gives the key "3,50". The
							// key always contains a comma, so it is never empty.
							key = profiles.DeviceType + "," + profiles.QualityCategory;
							if (String.Compare(key, string.Empty) != 0)
							    if(!profileTable.ContainsKey(key))
							    {
								    profileTable.Add(key,profiles);
								    profileTablePopulated = true;
							    }
						break;
					    }
						break;
						case XmlNodeType.Attribute: // The node is an attribute.
							break;
						case XmlNodeType.Text: // The node text
						break;
						case XmlNodeType.EndElement: // Display the end element.
						break;
					}
				}
            }
            catch(Exception)
            {
                // The defaults replace whatever profiles the file gave before it failed, so their
                // keys cannot clash with those.
                profileTable.Clear();

                /* Device:Wmp Device ,Quality: Quality_Good */
                MediaProfiles mediaProfilesForWmp = new MediaProfiles();
                // The stored key comes from DeviceType and QualityCategory, not from the variable
                // name. Several variable names below do not match the quality or device they hold.
                mediaProfilesForWmp.DeviceType = (int)eDeviceType.eZune;
                mediaProfilesForWmp.QualityCategory = (int)eQualityGroup.eQualityGood;
                mediaProfilesForWmp.VideoProfile = 3;
			
                mediaProfilesForWmp.VideoResolutionX = 480;
                mediaProfilesForWmp.VideoResolutionY = 272;
                mediaProfilesForWmp.AudioBitRate = 96000;
                mediaProfilesForWmp.AudioChannels = 2;
                mediaProfilesForWmp.VideoBitRate = 350000;
                mediaProfilesForWmp.VideoFrameRate = 30;
                mediaProfilesForWmp.MediaFileExtn = ".wmv";
                mediaProfilesForWmp.MuxFormatType = "asf";
                mediaProfilesForWmp.AudioFormatType = "wma";
                mediaProfilesForWmp.VideoFormatType = "wmv9";

                key = mediaProfilesForWmp.DeviceType + "," + mediaProfilesForWmp.QualityCategory;
                profileTable.Add(key,mediaProfilesForWmp);

                /* Device:Wmp Device ,Quality: Quality_Better */
                MediaProfiles mediaProfilesForWmpBest = new MediaProfiles();
                // QualityCategory is eQualityBetter even though the variable is named Best.
                key = string.Empty;
                mediaProfilesForWmpBest.DeviceType = (int)eDeviceType.eZune;
                mediaProfilesForWmpBest.QualityCategory = (int)eQualityGroup.eQualityBetter;
                mediaProfilesForWmpBest.VideoProfile = 4;
                mediaProfilesForWmpBest.VideoResolutionX = 480;
                mediaProfilesForWmpBest.VideoResolutionY = 272;
                mediaProfilesForWmpBest.AudioBitRate = 96000;
                mediaProfilesForWmpBest.AudioChannels = 2;
                mediaProfilesForWmpBest.VideoBitRate = 750000;
                mediaProfilesForWmpBest.VideoFrameRate = 30;
                mediaProfilesForWmpBest.MediaFileExtn = ".wmv";
                mediaProfilesForWmpBest.MuxFormatType = "asf";
                mediaProfilesForWmpBest.AudioFormatType = "wma";
                mediaProfilesForWmpBest.VideoFormatType = "wmv9";

                key = mediaProfilesForWmpBest.DeviceType + "," + mediaProfilesForWmpBest.QualityCategory;
                profileTable.Add(key,mediaProfilesForWmpBest);


                /* Device:Wmp Device ,Quality: Quality_Best */
                MediaProfiles mediaProfilesForWmpGood = new MediaProfiles();
                key = string.Empty;
                mediaProfilesForWmpGood.DeviceType = (int)eDeviceType.eZune;
                mediaProfilesForWmpGood.QualityCategory = (int)eQualityGroup.eQualityBest;
                mediaProfilesForWmpGood.VideoProfile = 4;
                mediaProfilesForWmpGood.VideoResolutionX = 480;
                mediaProfilesForWmpGood.VideoResolutionY = 272;
                mediaProfilesForWmpGood.AudioBitRate = 96000;
                mediaProfilesForWmpGood.AudioChannels = 2;
                mediaProfilesForWmpGood.VideoBitRate = 900000;
                mediaProfilesForWmpGood.VideoFrameRate = 30;
                mediaProfilesForWmpGood.MediaFileExtn = ".wmv";
                mediaProfilesForWmpGood.MuxFormatType = "asf";
                mediaProfilesForWmpGood.AudioFormatType = "wma";
                mediaProfilesForWmpGood.VideoFormatType = "wmv9";

                key = mediaProfilesForWmpGood.DeviceType + "," + mediaProfilesForWmpGood.QualityCategory;
                profileTable.Add(key,mediaProfilesForWmpGood);

                /* Device:iPod Device ,Quality: Quality_Good */
                MediaProfiles mediaProfilesForiPod = new MediaProfiles();
                key = string.Empty;
                mediaProfilesForiPod.DeviceType = (int)eDeviceType.eiPodiPhone;
                mediaProfilesForiPod.QualityCategory = (int)eQualityGroup.eQualityGood;
                mediaProfilesForiPod.VideoProfile = 66;
                mediaProfilesForiPod.VideoResolutionX = 320;
                mediaProfilesForiPod.VideoResolutionY = 240;
                mediaProfilesForiPod.AudioBitRate = 90000;
                mediaProfilesForiPod.AudioChannels =2;
                mediaProfilesForiPod.VideoBitRate = 750000;
                mediaProfilesForiPod.VideoFrameRate = 30;
                mediaProfilesForiPod.MediaFileExtn = ".mp4";
                mediaProfilesForiPod.MuxFormatType = "mp4";
                mediaProfilesForiPod.VideoFormatType = "h264";
                mediaProfilesForiPod.AudioFormatType = "aac";

                key = mediaProfilesForiPod.DeviceType + "," + mediaProfilesForiPod.QualityCategory;
                profileTable.Add(key,mediaProfilesForiPod);

                /* Device:iPod Device ,Quality: Quality_Better */
                MediaProfiles mediaProfilesForiPodBest = new MediaProfiles();
                // VideoProfile is not set here, so it stays 0 from the constructor. The same holds
                // for the other iPod and PSP entries below, except iPod Good.
                key = string.Empty;
                mediaProfilesForiPodBest.DeviceType = (int)eDeviceType.eiPodiPhone;
                mediaProfilesForiPodBest.QualityCategory = (int)eQualityGroup.eQualityBetter;
                mediaProfilesForiPodBest.VideoResolutionX = 640;
                mediaProfilesForiPodBest.VideoResolutionY = 480;
                mediaProfilesForiPodBest.AudioBitRate = 96000;
                mediaProfilesForiPodBest.AudioChannels = 2;
                mediaProfilesForiPodBest.VideoBitRate = 1800000;
                mediaProfilesForiPodBest.VideoFrameRate = 30;
                mediaProfilesForiPodBest.MediaFileExtn = ".mp4";
                mediaProfilesForiPodBest.MuxFormatType = "mp4";
                mediaProfilesForiPodBest.VideoFormatType = "h264";
                mediaProfilesForiPodBest.AudioFormatType = "aac";

                key = mediaProfilesForiPodBest.DeviceType + "," + mediaProfilesForiPodBest.QualityCategory;
                profileTable.Add(key,mediaProfilesForiPodBest);

                /* Device:iPod Device ,Quality: iPod_h264_Quality_Best */
                MediaProfiles mediaProfilesForiPodGood = new MediaProfiles();
                key = string.Empty;
                mediaProfilesForiPodGood.DeviceType = (int)eDeviceType.eiPodiPhone;
                mediaProfilesForiPodGood.QualityCategory = (int)eQualityGroup.eQualityBest;
                mediaProfilesForiPodGood.VideoResolutionX = 640;
                mediaProfilesForiPodGood.VideoResolutionY = 480;
                mediaProfilesForiPodGood.AudioBitRate = 128000;
                mediaProfilesForiPodGood.AudioChannels = 2;
                mediaProfilesForiPodGood.VideoBitRate = 2500000;
                mediaProfilesForiPodGood.VideoFrameRate = 30;
                mediaProfilesForiPodGood.MediaFileExtn = ".mp4";
                mediaProfilesForiPodGood.MuxFormatType = "mp4";
                mediaProfilesForiPodGood.VideoFormatType = "h264";
                mediaProfilesForiPodGood.AudioFormatType = "aac";

                key = mediaProfilesForiPodGood.DeviceType + "," + mediaProfilesForiPodGood.QualityCategory;
                profileTable.Add(key,mediaProfilesForiPodGood);

                /* Device:PSP Device ,Quality: Quality_Good */
                MediaProfiles mediaProfilesForPSP = new MediaProfiles();
                key = string.Empty;
                mediaProfilesForPSP.DeviceType = (int)eDeviceType.ePSP;
                mediaProfilesForPSP.QualityCategory = (int)eQualityGroup.eQualityGood;
                mediaProfilesForPSP.VideoResolutionX = 320;
                mediaProfilesForPSP.VideoResolutionY = 240;
                mediaProfilesForPSP.AudioBitRate = 96000;
                mediaProfilesForPSP.AudioChannels = 2;
                mediaProfilesForPSP.VideoBitRate = 750000;
                mediaProfilesForPSP.VideoFrameRate = 30;
                mediaProfilesForPSP.MediaFileExtn = ".mp4";
                mediaProfilesForPSP.MuxFormatType = "mp4";
                mediaProfilesForPSP.AudioFormatType = "mp3";
                mediaProfilesForPSP.VideoFormatType = "mpv4";

                key = mediaProfilesForPSP.DeviceType + "," + mediaProfilesForPSP.QualityCategory;
                profileTable.Add(key,mediaProfilesForPSP);

                /* Device:PSP Device ,Quality: Quality_Better */
                MediaProfiles mediaProfilesForPSPBest = new MediaProfiles();
                key = string.Empty;
                mediaProfilesForPSPBest.DeviceType = (int)eDeviceType.ePSP;
                mediaProfilesForPSPBest.QualityCategory = (int)eQualityGroup.eQualityBetter;
                mediaProfilesForPSPBest.VideoResolutionX = 320;
                mediaProfilesForPSPBest.VideoResolutionY = 240;
                mediaProfilesForPSPBest.AudioBitRate = 128000;
                mediaProfilesForPSPBest.AudioChannels = 2;
                mediaProfilesForPSPBest.VideoBitRate = 1200000;
                mediaProfilesForPSPBest.VideoFrameRate = 30;
                mediaProfilesForPSPBest.MediaFileExtn = ".mp4";
                mediaProfilesForPSPBest.MuxFormatType = "mp4";
                mediaProfilesForPSPBest.AudioFormatType = "mp3";
                mediaProfilesForPSPBest.VideoFormatType = "mpv4";

                key = mediaProfilesForPSPBest.DeviceType + "," + mediaProfilesForPSPBest.QualityCategory;
                profileTable.Add(key,mediaProfilesForPSPBest);

                /* Device:PSP Device ,Quality: Quality_Best */
                MediaProfiles mediaProfilesForPSPGood = new MediaProfiles();
                key = string.Empty;
                mediaProfilesForPSPGood.DeviceType = (int)eDeviceType.ePSP;
                mediaProfilesForPSPGood.QualityCategory = (int)eQualityGroup.eQualityBest;
                mediaProfilesForPSPGood.VideoResolutionX = 368;
                mediaProfilesForPSPGood.VideoResolutionY = 208;
                mediaProfilesForPSPGood.AudioBitRate = 128000;
                mediaProfilesForPSPGood.AudioChannels = 2;
                mediaProfilesForPSPGood.VideoBitRate = 1400000;
                mediaProfilesForPSPGood.VideoFrameRate = 30;
                mediaProfilesForPSPGood.MediaFileExtn = ".mp4";
                mediaProfilesForPSPGood.MuxFormatType = "mp4";
                mediaProfilesForPSPGood.AudioFormatType = "mp3";
                mediaProfilesForPSPGood.VideoFormatType = "mpv4";

                key = mediaProfilesForPSPGood.DeviceType + "," + mediaProfilesForPSPGood.QualityCategory;
                profileTable.Add(key,mediaProfilesForPSPGood);

                /* Device:TV Archive ,Quality: Quality_Good */
                MediaProfiles mediaProfilesForGigaBeat = new MediaProfiles();
                key = string.Empty;
                mediaProfilesForGigaBeat.DeviceType = (int)eDeviceType.eTVArchive;
                mediaProfilesForGigaBeat.QualityCategory = (int)eQualityGroup.eQualityGood;
                mediaProfilesForGigaBeat.VideoResolutionX = 640;
                mediaProfilesForGigaBeat.VideoResolutionY = 480;
                mediaProfilesForGigaBeat.AudioBitRate = 190000;
                mediaProfilesForGigaBeat.AudioChannels = 2;
                mediaProfilesForGigaBeat.VideoBitRate = 3200000;
                mediaProfilesForGigaBeat.VideoFrameRate = 30;
                mediaProfilesForGigaBeat.MediaFileExtn = ".wmv";
                mediaProfilesForGigaBeat.MuxFormatType = "asf";
                mediaProfilesForGigaBeat.AudioFormatType = "wma";
                mediaProfilesForGigaBeat.VideoFormatType = "wmv9";

                key = mediaProfilesForGigaBeat.DeviceType + "," + mediaProfilesForGigaBeat.QualityCategory;
                profileTable.Add(key,mediaProfilesForGigaBeat);

                /* Device:TV Archive ,Quality: Quality_Better */
                MediaProfiles mediaProfilesForGigaBeatBest = new MediaProfiles();
                key = string.Empty;
                mediaProfilesForGigaBeatBest.DeviceType = (int)eDeviceType.eTVArchive;
                mediaProfilesForGigaBeatBest.QualityCategory = (int)eQualityGroup.eQualityBetter;
                mediaProfilesForGigaBeatBest.VideoResolutionX = 640;
                mediaProfilesForGigaBeatBest.VideoResolutionY = 480;
                mediaProfilesForGigaBeatBest.AudioBitRate = 190000;
                mediaProfilesForGigaBeatBest.AudioChannels = 2;
                mediaProfilesForGigaBeatBest.VideoBitRate = 3600000;
                mediaProfilesForGigaBeatBest.VideoFrameRate = 30;
                mediaProfilesForGigaBeatBest.MediaFileExtn = ".wmv";
                mediaProfilesForGigaBeatBest.MuxFormatType = "asf";
                mediaProfilesForGigaBeatBest.AudioFormatType = "wma";
                mediaProfilesForGigaBeatBest.VideoFormatType = "wmv9";

                key = mediaProfilesForGigaBeatBest.DeviceType + "," + mediaProfilesForGigaBeatBest.QualityCategory;
                profileTable.Add(key,mediaProfilesForGigaBeatBest);


                /* Device:TV Archive ,Quality: Quality_Best */
                MediaProfiles mediaProfilesForGigaBeatGood = new MediaProfiles();
                key = string.Empty;
                mediaProfilesForGigaBeatGood.DeviceType = (int)eDeviceType.eTVArchive;
                mediaProfilesForGigaBeatGood.QualityCategory = (int)eQualityGroup.eQualityBest;
                mediaProfilesForGigaBeatGood.VideoResolutionX = 640;
                mediaProfilesForGigaBeatGood.VideoResolutionY = 480;
                mediaProfilesForGigaBeatGood.AudioBitRate = 190000;
                mediaProfilesForGigaBeatGood.AudioChannels = 2;
                mediaProfilesForGigaBeatGood.VideoBitRate = 4000000;
                mediaProfilesForGigaBeatGood.VideoFrameRate = 30;
                mediaProfilesForGigaBeatGood.MediaFileExtn = ".wmv";
                mediaProfilesForGigaBeatGood.MuxFormatType = "asf";
                mediaProfilesForGigaBeatGood.AudioFormatType = "wma";
                mediaProfilesForGigaBeatGood.VideoFormatType = "wmv9";

                key = mediaProfilesForGigaBeatGood.DeviceType + "," + mediaProfilesForGigaBeatGood.QualityCategory;
                profileTable.Add(key,mediaProfilesForGigaBeatGood);

                /* Device:Laptop ,Quality: Quality_Good */
                MediaProfiles mediaProfilesForTVArchive = new MediaProfiles();
                key = string.Empty;
                mediaProfilesForTVArchive.DeviceType = (int)eDeviceType.eLaptop;
                mediaProfilesForTVArchive.QualityCategory = (int)eQualityGroup.eQualityGood;
                mediaProfilesForTVArchive.VideoResolutionX = 640;
                mediaProfilesForTVArchive.VideoResolutionY = 480;
                mediaProfilesForTVArchive.AudioBitRate = 190000;
                mediaProfilesForTVArchive.AudioChannels = 2;
                mediaProfilesForTVArchive.VideoBitRate = 3200000;
                mediaProfilesForTVArchive.VideoFrameRate = 30;
                mediaProfilesForTVArchive.MediaFileExtn = ".wmv";
                mediaProfilesForTVArchive.MuxFormatType = "asf";
                mediaProfilesForTVArchive.AudioFormatType = "wma";
                mediaProfilesForTVArchive.VideoFormatType = "wmv9";

                key = mediaProfilesForTVArchive.DeviceType + "," + mediaProfilesForTVArchive.QualityCategory;
                profileTable.Add(key,mediaProfilesForTVArchive);

                /* Device:Laptop ,Quality: Quality_Better */
                MediaProfiles mediaProfilesForTVArchiveBest = new MediaProfiles();
                key = string.Empty;
                mediaProfilesForTVArchiveBest.DeviceType = (int)eDeviceType.eLaptop;
                mediaProfilesForTVArchiveBest.QualityCategory = (int)eQualityGroup.eQualityBetter;
                mediaProfilesForTVArchiveBest.VideoResolutionX = 640;
                mediaProfilesForTVArchiveBest.VideoResolutionY = 480;
                mediaProfilesForTVArchiveBest.AudioBitRate = 190000;
                mediaProfilesForTVArchiveBest.AudioChannels = 2;
                mediaProfilesForTVArchiveBest.VideoBitRate = 3600000;
                mediaProfilesForTVArchiveBest.VideoFrameRate = 30;
                mediaProfilesForTVArchiveBest.MediaFileExtn = ".wmv";
                mediaProfilesForTVArchiveBest.MuxFormatType = "asf";
                mediaProfilesForTVArchiveBest.AudioFormatType = "wma";
                mediaProfilesForTVArchiveBest.VideoFormatType = "wmv9";

                key = mediaProfilesForTVArchiveBest.DeviceType + "," + mediaProfilesForTVArchiveBest.QualityCategory;
                profileTable.Add(key,mediaProfilesForTVArchiveBest);


                /* Device:Laptop ,Quality: Quality_Best */
                MediaProfiles mediaProfilesForTVArchiveGood = new MediaProfiles();
                key = string.Empty;
                mediaProfilesForTVArchiveGood.DeviceType = (int)eDeviceType.eLaptop;
                mediaProfilesForTVArchiveGood.QualityCategory = (int)eQualityGroup.eQualityBest;
                mediaProfilesForTVArchiveGood.VideoResolutionX = 640;
                mediaProfilesForTVArchiveGood.VideoResolutionY = 480;
                mediaProfilesForTVArchiveGood.AudioBitRate = 190000;
                mediaProfilesForTVArchiveGood.AudioChannels = 2;
                mediaProfilesForTVArchiveGood.VideoBitRate = 4000000;
                mediaProfilesForTVArchiveGood.VideoFrameRate = 30;
                mediaProfilesForTVArchiveGood.MediaFileExtn = ".wmv";
                mediaProfilesForTVArchiveGood.MuxFormatType = "asf";
                mediaProfilesForTVArchiveGood.AudioFormatType = "wma";
                mediaProfilesForTVArchiveGood.VideoFormatType = "wmv9";

                key = mediaProfilesForTVArchiveGood.DeviceType + "," + mediaProfilesForTVArchiveGood.QualityCategory;
                profileTable.Add(key,mediaProfilesForTVArchiveGood);
				// This is reached only if every Add above succeeded.
				profileTablePopulated = true;
            }
            finally
            {
                // The file is closed whether it was read to its end or failed part way.
                if (textReader != null)
                {
                    textReader.Close();
                }
            }
        }

        /// <summary>
        /// Returns the stored instance itself, not a copy, so changes made by a caller are seen by
        /// every later query. Returns null for an unknown combination. Throws if
        /// PopulateProfileTable has not run yet, because profileTable is still null.
        /// </summary>
        public static MediaProfiles QueryProfileTable(int deviceType, int quality) 
        {
            // Must build the key in exactly the same format as PopulateProfileTable, for example
            // "2,75".
            string key = deviceType + "," + quality;
            MediaProfiles mediaProfiles = new MediaProfiles();
            if(profileTable.ContainsKey(key))
            {
                mediaProfiles = profileTable[key] as MediaProfiles;
            }
            else
            {
                mediaProfiles = null;
            }
            return mediaProfiles;
        }

    }
}

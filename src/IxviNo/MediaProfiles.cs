/*
 * Holds transcoding settings for one device and quality, and keeps a static table of them keyed by
 * the string "deviceType,quality". PopulateProfileTable fills that table by reading Profile
 * elements from an XML file into new MediaProfiles objects, and falls back to fifteen built-in
 * profiles if reading throws. QueryProfileTable then looks a profile up with the same key form and
 * returns null when none matches. The table and the populated flag are static, so all callers
 * share one set of profiles, and each PopulateProfileTable call replaces the table.
 */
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
        /// Holds an eDeviceType value as an int; the table key is built from it, so 0 here means
        /// eLaptop.
        /// </summary>
        int m_deviceType;
        /// <summary>
        /// Output extension including its dot, such as ".wmv" or ".mp4" in the built-in profiles;
        /// empty by default.
        /// </summary>
        string m_mediaFileExtn;
        /// <summary>
        /// Holds an eQualityGroup value (25, 50 or 75 in the built-in profiles) and forms the
        /// second half of the table key.
        /// </summary>
        int m_qualityCategory;
        uint m_videoBitRate;	//Required target video bitrate in bits
        uint m_videoFrameRate;	// Target framerate in frames/second
        uint m_videoResolutionX;// Target width in pixels
        uint m_videoResolutionY;// Target height  in pixels

        uint m_audioBitRate;	// Required target audio bitrate in bits
        uint m_audioChannels;	// Required target number of audio channels

        /// <summary>
        /// Stored and passed on as a bare number; built-in profiles that do not set it keep 0.
        /// </summary>
        uint m_VideoProfile;
        /// <summary>
        /// Format names as plain strings, for example "asf", "wma" and "wmv9" in the built-in
        /// profiles; empty unless a profile sets them.
        /// </summary>
        string m_muxFormatType;
        string m_audioFormatType;
        string m_videoFormatType;
        /// <summary>
        /// Maps a "deviceType,quality" string such as "2,75" to its MediaProfiles; null until
        /// PopulateProfileTable first runs, and swapped for a new table on each run.
        /// </summary>
        static Hashtable profileTable;

        /// <summary>
        /// Becomes true once any profile enters the table, from the file or from the built-ins; on
        /// a first run, a file with no Profile elements that reads without error leaves it false.
        /// </summary>
        public static bool profileTablePopulated = false;

        /// <summary>
        /// Values set here stay in any profile whose file entry omits them: 320 by 240 at 30 frames
        /// per second, 750000 video and 96000 audio bits per second, two channels. DeviceType 0
        /// matches eLaptop, while QualityCategory 0 matches no eQualityGroup member, so a file
        /// profile lacking both is stored under "0,0".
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


        /// <summary>
        /// Each property is a plain get and set over its field with no range checks; DeviceType and
        /// QualityCategory must hold their final values before a profile is keyed, since the key is
        /// read from them at that moment.
        /// </summary>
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

        /// <summary>
        /// Set this to an eQualityGroup value cast to int; QueryProfileTable finds a profile only
        /// if its quality argument equals this number exactly.
        /// </summary>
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
            // Any earlier table is dropped here, so profiles from a previous call are not kept.
            profileTable = new Hashtable();
            string key;

            // current path
            string currentPath = System.AppDomain.CurrentDomain.BaseDirectory;
            // Starts null so the finally block can tell whether a reader was created.
            XmlTextReader textReader = null;

            try
            {
                // read the XML
                // The base directory need not end with a separator: in an AppDomain made by
                // Mono's test host it does not.
                textReader = new XmlTextReader(System.IO.Path.Combine(currentPath, "MediaProfiles.xml"));
                // With no resolver, a DOCTYPE or external entity named in the file is not fetched.
                textReader.XmlResolver = null;
                // Read until end
                while (textReader.Read())
                {
					// Get the node type
					switch(textReader.NodeType) {
						case XmlNodeType.Element: // The node is an element.
							// The match is case-sensitive, so an element spelled differently is
							// not taken as a profile and its children are read as ordinary nodes
							// by the outer loop.
							if(String.Compare(textReader.Name, "Profile") ==  0)
							{
								// Each Profile starts from the constructor's values, and only the
								// child elements present overwrite them.
								MediaProfiles profiles = new MediaProfiles();
								// Steps off the Profile start tag onto its first child, so the
								// inner loop does not stop at once on the name Profile.
								textReader.Read();
								// Runs until the reader stands on a node named Profile, normally
								// the closing tag; every case below moves the reader forward,
								// which is what lets the loop advance.
								while(String.Compare(textReader.Name, "Profile") !=  0)
								{
								// A bad value is caught inside the loop, so one faulty field does
								// not drop the rest of the profile.
								try
								{
									// Switch on attributes of profile. Only a start tag is matched: a
									// value that does not parse leaves the reader on its end tag.
									switch((textReader.NodeType == XmlNodeType.Element) ? textReader.Name : String.Empty)
									{
										case "DeviceType" :
											// Read as the integer value of eDeviceType, so a
											// DeviceType element holding 2 sets eiPodiPhone.
											profiles.DeviceType = textReader.ReadElementContentAsInt();
											break;
										case "MediaFileExtension" :
											profiles.MediaFileExtn = textReader.ReadElementContentAsString();
											break;

										case "VideoProfile" :
											// The text must parse as an int before the cast to
											// uint, so a value written with units or a decimal
											// point goes to the catch below.
											profiles.VideoProfile = (uint)textReader.ReadElementContentAsInt();
											break;

										case "QualityCategory":
											// Expected to be 25, 50 or 75 to line up with
											// eQualityGroup and the built-in keys, though any int
											// is accepted.
											profiles.QualityCategory = textReader.ReadElementContentAsInt();
											break;

										case "VideoBitRate":
											// Bits per second as a whole number, for example
											// 750000, since the text must parse as an int.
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
											// Strings are taken as written, with no check against
											// known format names.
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
                                    // Only the exception text goes to the console; the property
                                    // keeps the value it had before, since the failed read never
                                    // reached the assignment.
                                    Console.WriteLine("Error :" + e.ToString());
                                }
							}
							// The key is the two ints joined by a comma: a profile with DeviceType
							// 6 and QualityCategory 50 gives "6,50".
							key = profiles.DeviceType + "," + profiles.QualityCategory;
							if (String.Compare(key, string.Empty) != 0)
							    if(!profileTable.ContainsKey(key))
							    {
								    // The first profile with a given key wins; a later one with
								    // the same device and quality is dropped without a message.
								    profileTable.Add(key,profiles);
								    // Set only when a profile is actually added.
								    profileTablePopulated = true;
							    }
						break;
					    }
						// Elements other than Profile, such as the root, fall here; the outer loop
						// then reads into their children, which is how Profile elements nested
						// under a root are reached.
						break;
						case XmlNodeType.Attribute: // The node is an attribute.
							break;
						// Text and end tags outside a Profile need nothing; the outer loop reads
						// past them.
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
                // name.
                mediaProfilesForWmp.DeviceType = (int)eDeviceType.eZune;
                // eQualityGood is 25 and eZune is 3, so this profile is stored under "3,25".
                mediaProfilesForWmp.QualityCategory = (int)eQualityGroup.eQualityGood;
                // Only some built-in profiles set VideoProfile; the others keep 0 from the
                // constructor.
                mediaProfilesForWmp.VideoProfile = 3;
			
                // Every built-in profile sets its own resolution, bit rates, channels and frame
                // rate rather than relying on the constructor's values.
                mediaProfilesForWmp.VideoResolutionX = 480;
                mediaProfilesForWmp.VideoResolutionY = 272;
                mediaProfilesForWmp.AudioBitRate = 96000;
                mediaProfilesForWmp.AudioChannels = 2;
                // The three eZune profiles differ only in VideoBitRate (350000, 750000, 900000)
                // and VideoProfile (3, 4, 4).
                mediaProfilesForWmp.VideoBitRate = 350000;
                mediaProfilesForWmp.VideoFrameRate = 30;
                mediaProfilesForWmp.MediaFileExtn = ".wmv";
                mediaProfilesForWmp.MuxFormatType = "asf";
                mediaProfilesForWmp.AudioFormatType = "wma";
                mediaProfilesForWmp.VideoFormatType = "wmv9";

                key = mediaProfilesForWmp.DeviceType + "," + mediaProfilesForWmp.QualityCategory;
                profileTable.Add(key,mediaProfilesForWmp);

                /* Device:Wmp Device ,Quality: Quality_Better */
                MediaProfiles mediaProfilesForWmpBetter = new MediaProfiles();
                key = string.Empty;
                mediaProfilesForWmpBetter.DeviceType = (int)eDeviceType.eZune;
                mediaProfilesForWmpBetter.QualityCategory = (int)eQualityGroup.eQualityBetter;
                mediaProfilesForWmpBetter.VideoProfile = 4;
                mediaProfilesForWmpBetter.VideoResolutionX = 480;
                mediaProfilesForWmpBetter.VideoResolutionY = 272;
                mediaProfilesForWmpBetter.AudioBitRate = 96000;
                mediaProfilesForWmpBetter.AudioChannels = 2;
                mediaProfilesForWmpBetter.VideoBitRate = 750000;
                mediaProfilesForWmpBetter.VideoFrameRate = 30;
                mediaProfilesForWmpBetter.MediaFileExtn = ".wmv";
                mediaProfilesForWmpBetter.MuxFormatType = "asf";
                mediaProfilesForWmpBetter.AudioFormatType = "wma";
                mediaProfilesForWmpBetter.VideoFormatType = "wmv9";

                // Stored under "3,50".
                key = mediaProfilesForWmpBetter.DeviceType + "," + mediaProfilesForWmpBetter.QualityCategory;
                profileTable.Add(key,mediaProfilesForWmpBetter);


                /* Device:Wmp Device ,Quality: Quality_Best */
                MediaProfiles mediaProfilesForWmpBest = new MediaProfiles();
                key = string.Empty;
                mediaProfilesForWmpBest.DeviceType = (int)eDeviceType.eZune;
                mediaProfilesForWmpBest.QualityCategory = (int)eQualityGroup.eQualityBest;
                mediaProfilesForWmpBest.VideoProfile = 4;
                mediaProfilesForWmpBest.VideoResolutionX = 480;
                mediaProfilesForWmpBest.VideoResolutionY = 272;
                mediaProfilesForWmpBest.AudioBitRate = 96000;
                mediaProfilesForWmpBest.AudioChannels = 2;
                mediaProfilesForWmpBest.VideoBitRate = 900000;
                mediaProfilesForWmpBest.VideoFrameRate = 30;
                mediaProfilesForWmpBest.MediaFileExtn = ".wmv";
                mediaProfilesForWmpBest.MuxFormatType = "asf";
                mediaProfilesForWmpBest.AudioFormatType = "wma";
                mediaProfilesForWmpBest.VideoFormatType = "wmv9";

                // Stored under "3,75".
                key = mediaProfilesForWmpBest.DeviceType + "," + mediaProfilesForWmpBest.QualityCategory;
                profileTable.Add(key,mediaProfilesForWmpBest);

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

                // eiPodiPhone is 2, so this is "2,25".
                key = mediaProfilesForiPod.DeviceType + "," + mediaProfilesForiPod.QualityCategory;
                profileTable.Add(key,mediaProfilesForiPod);

                /* Device:iPod Device ,Quality: Quality_Better */
                MediaProfiles mediaProfilesForiPodBetter = new MediaProfiles();
                key = string.Empty;
                mediaProfilesForiPodBetter.DeviceType = (int)eDeviceType.eiPodiPhone;
                mediaProfilesForiPodBetter.QualityCategory = (int)eQualityGroup.eQualityBetter;
                mediaProfilesForiPodBetter.VideoResolutionX = 640;
                mediaProfilesForiPodBetter.VideoResolutionY = 480;
                mediaProfilesForiPodBetter.AudioBitRate = 96000;
                mediaProfilesForiPodBetter.AudioChannels = 2;
                // The eiPodiPhone Better and Best profiles rise to 640 by 480, at 1800000 and
                // 2500000 video bits per second.
                mediaProfilesForiPodBetter.VideoBitRate = 1800000;
                mediaProfilesForiPodBetter.VideoFrameRate = 30;
                mediaProfilesForiPodBetter.MediaFileExtn = ".mp4";
                mediaProfilesForiPodBetter.MuxFormatType = "mp4";
                mediaProfilesForiPodBetter.VideoFormatType = "h264";
                mediaProfilesForiPodBetter.AudioFormatType = "aac";

                // Stored under "2,50"; this profile leaves VideoProfile at 0.
                key = mediaProfilesForiPodBetter.DeviceType + "," + mediaProfilesForiPodBetter.QualityCategory;
                profileTable.Add(key,mediaProfilesForiPodBetter);

                /* Device:iPod Device ,Quality: iPod_h264_Quality_Best */
                MediaProfiles mediaProfilesForiPodBest = new MediaProfiles();
                key = string.Empty;
                mediaProfilesForiPodBest.DeviceType = (int)eDeviceType.eiPodiPhone;
                mediaProfilesForiPodBest.QualityCategory = (int)eQualityGroup.eQualityBest;
                mediaProfilesForiPodBest.VideoResolutionX = 640;
                mediaProfilesForiPodBest.VideoResolutionY = 480;
                mediaProfilesForiPodBest.AudioBitRate = 128000;
                mediaProfilesForiPodBest.AudioChannels = 2;
                mediaProfilesForiPodBest.VideoBitRate = 2500000;
                mediaProfilesForiPodBest.VideoFrameRate = 30;
                mediaProfilesForiPodBest.MediaFileExtn = ".mp4";
                mediaProfilesForiPodBest.MuxFormatType = "mp4";
                mediaProfilesForiPodBest.VideoFormatType = "h264";
                mediaProfilesForiPodBest.AudioFormatType = "aac";

                // Stored under "2,75".
                key = mediaProfilesForiPodBest.DeviceType + "," + mediaProfilesForiPodBest.QualityCategory;
                profileTable.Add(key,mediaProfilesForiPodBest);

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

                // ePSP is 6, giving "6,25".
                key = mediaProfilesForPSP.DeviceType + "," + mediaProfilesForPSP.QualityCategory;
                profileTable.Add(key,mediaProfilesForPSP);

                /* Device:PSP Device ,Quality: Quality_Better */
                MediaProfiles mediaProfilesForPSPBetter = new MediaProfiles();
                key = string.Empty;
                mediaProfilesForPSPBetter.DeviceType = (int)eDeviceType.ePSP;
                mediaProfilesForPSPBetter.QualityCategory = (int)eQualityGroup.eQualityBetter;
                mediaProfilesForPSPBetter.VideoResolutionX = 320;
                mediaProfilesForPSPBetter.VideoResolutionY = 240;
                mediaProfilesForPSPBetter.AudioBitRate = 128000;
                mediaProfilesForPSPBetter.AudioChannels = 2;
                mediaProfilesForPSPBetter.VideoBitRate = 1200000;
                mediaProfilesForPSPBetter.VideoFrameRate = 30;
                mediaProfilesForPSPBetter.MediaFileExtn = ".mp4";
                mediaProfilesForPSPBetter.MuxFormatType = "mp4";
                mediaProfilesForPSPBetter.AudioFormatType = "mp3";
                mediaProfilesForPSPBetter.VideoFormatType = "mpv4";

                // Stored under "6,50".
                key = mediaProfilesForPSPBetter.DeviceType + "," + mediaProfilesForPSPBetter.QualityCategory;
                profileTable.Add(key,mediaProfilesForPSPBetter);

                /* Device:PSP Device ,Quality: Quality_Best */
                MediaProfiles mediaProfilesForPSPBest = new MediaProfiles();
                key = string.Empty;
                mediaProfilesForPSPBest.DeviceType = (int)eDeviceType.ePSP;
                mediaProfilesForPSPBest.QualityCategory = (int)eQualityGroup.eQualityBest;
                // The Best profile for ePSP uses 368 by 208, where the other two use 320 by 240.
                mediaProfilesForPSPBest.VideoResolutionX = 368;
                mediaProfilesForPSPBest.VideoResolutionY = 208;
                mediaProfilesForPSPBest.AudioBitRate = 128000;
                mediaProfilesForPSPBest.AudioChannels = 2;
                mediaProfilesForPSPBest.VideoBitRate = 1400000;
                mediaProfilesForPSPBest.VideoFrameRate = 30;
                mediaProfilesForPSPBest.MediaFileExtn = ".mp4";
                mediaProfilesForPSPBest.MuxFormatType = "mp4";
                mediaProfilesForPSPBest.AudioFormatType = "mp3";
                mediaProfilesForPSPBest.VideoFormatType = "mpv4";

                // Stored under "6,75".
                key = mediaProfilesForPSPBest.DeviceType + "," + mediaProfilesForPSPBest.QualityCategory;
                profileTable.Add(key,mediaProfilesForPSPBest);

                /* Device:TV Archive ,Quality: Quality_Good */
                MediaProfiles mediaProfilesForTVArchive = new MediaProfiles();
                key = string.Empty;
                mediaProfilesForTVArchive.DeviceType = (int)eDeviceType.eTVArchive;
                mediaProfilesForTVArchive.QualityCategory = (int)eQualityGroup.eQualityGood;
                mediaProfilesForTVArchive.VideoResolutionX = 640;
                mediaProfilesForTVArchive.VideoResolutionY = 480;
                // The eTVArchive and eLaptop profiles carry identical values at each quality: 640
                // by 480, 190000 audio bits per second, and 3200000, 3600000 or 4000000 video bits
                // per second.
                mediaProfilesForTVArchive.AudioBitRate = 190000;
                mediaProfilesForTVArchive.AudioChannels = 2;
                mediaProfilesForTVArchive.VideoBitRate = 3200000;
                mediaProfilesForTVArchive.VideoFrameRate = 30;
                mediaProfilesForTVArchive.MediaFileExtn = ".wmv";
                mediaProfilesForTVArchive.MuxFormatType = "asf";
                mediaProfilesForTVArchive.AudioFormatType = "wma";
                mediaProfilesForTVArchive.VideoFormatType = "wmv9";

                // eTVArchive is 5, giving "5,25".
                key = mediaProfilesForTVArchive.DeviceType + "," + mediaProfilesForTVArchive.QualityCategory;
                profileTable.Add(key,mediaProfilesForTVArchive);

                /* Device:TV Archive ,Quality: Quality_Better */
                MediaProfiles mediaProfilesForTVArchiveBetter = new MediaProfiles();
                key = string.Empty;
                mediaProfilesForTVArchiveBetter.DeviceType = (int)eDeviceType.eTVArchive;
                mediaProfilesForTVArchiveBetter.QualityCategory = (int)eQualityGroup.eQualityBetter;
                mediaProfilesForTVArchiveBetter.VideoResolutionX = 640;
                mediaProfilesForTVArchiveBetter.VideoResolutionY = 480;
                mediaProfilesForTVArchiveBetter.AudioBitRate = 190000;
                mediaProfilesForTVArchiveBetter.AudioChannels = 2;
                mediaProfilesForTVArchiveBetter.VideoBitRate = 3600000;
                mediaProfilesForTVArchiveBetter.VideoFrameRate = 30;
                mediaProfilesForTVArchiveBetter.MediaFileExtn = ".wmv";
                mediaProfilesForTVArchiveBetter.MuxFormatType = "asf";
                mediaProfilesForTVArchiveBetter.AudioFormatType = "wma";
                mediaProfilesForTVArchiveBetter.VideoFormatType = "wmv9";

                // Stored under "5,50".
                key = mediaProfilesForTVArchiveBetter.DeviceType + "," + mediaProfilesForTVArchiveBetter.QualityCategory;
                profileTable.Add(key,mediaProfilesForTVArchiveBetter);


                /* Device:TV Archive ,Quality: Quality_Best */
                MediaProfiles mediaProfilesForTVArchiveBest = new MediaProfiles();
                key = string.Empty;
                mediaProfilesForTVArchiveBest.DeviceType = (int)eDeviceType.eTVArchive;
                mediaProfilesForTVArchiveBest.QualityCategory = (int)eQualityGroup.eQualityBest;
                mediaProfilesForTVArchiveBest.VideoResolutionX = 640;
                mediaProfilesForTVArchiveBest.VideoResolutionY = 480;
                mediaProfilesForTVArchiveBest.AudioBitRate = 190000;
                mediaProfilesForTVArchiveBest.AudioChannels = 2;
                mediaProfilesForTVArchiveBest.VideoBitRate = 4000000;
                mediaProfilesForTVArchiveBest.VideoFrameRate = 30;
                mediaProfilesForTVArchiveBest.MediaFileExtn = ".wmv";
                mediaProfilesForTVArchiveBest.MuxFormatType = "asf";
                mediaProfilesForTVArchiveBest.AudioFormatType = "wma";
                mediaProfilesForTVArchiveBest.VideoFormatType = "wmv9";

                // Stored under "5,75".
                key = mediaProfilesForTVArchiveBest.DeviceType + "," + mediaProfilesForTVArchiveBest.QualityCategory;
                profileTable.Add(key,mediaProfilesForTVArchiveBest);

                /* Device:Laptop ,Quality: Quality_Good */
                MediaProfiles mediaProfilesForLaptop = new MediaProfiles();
                key = string.Empty;
                mediaProfilesForLaptop.DeviceType = (int)eDeviceType.eLaptop;
                mediaProfilesForLaptop.QualityCategory = (int)eQualityGroup.eQualityGood;
                mediaProfilesForLaptop.VideoResolutionX = 640;
                mediaProfilesForLaptop.VideoResolutionY = 480;
                mediaProfilesForLaptop.AudioBitRate = 190000;
                mediaProfilesForLaptop.AudioChannels = 2;
                mediaProfilesForLaptop.VideoBitRate = 3200000;
                mediaProfilesForLaptop.VideoFrameRate = 30;
                mediaProfilesForLaptop.MediaFileExtn = ".wmv";
                mediaProfilesForLaptop.MuxFormatType = "asf";
                mediaProfilesForLaptop.AudioFormatType = "wma";
                mediaProfilesForLaptop.VideoFormatType = "wmv9";

                // eLaptop is 0, giving "0,25".
                key = mediaProfilesForLaptop.DeviceType + "," + mediaProfilesForLaptop.QualityCategory;
                profileTable.Add(key,mediaProfilesForLaptop);

                /* Device:Laptop ,Quality: Quality_Better */
                MediaProfiles mediaProfilesForLaptopBetter = new MediaProfiles();
                key = string.Empty;
                mediaProfilesForLaptopBetter.DeviceType = (int)eDeviceType.eLaptop;
                mediaProfilesForLaptopBetter.QualityCategory = (int)eQualityGroup.eQualityBetter;
                mediaProfilesForLaptopBetter.VideoResolutionX = 640;
                mediaProfilesForLaptopBetter.VideoResolutionY = 480;
                mediaProfilesForLaptopBetter.AudioBitRate = 190000;
                mediaProfilesForLaptopBetter.AudioChannels = 2;
                mediaProfilesForLaptopBetter.VideoBitRate = 3600000;
                mediaProfilesForLaptopBetter.VideoFrameRate = 30;
                mediaProfilesForLaptopBetter.MediaFileExtn = ".wmv";
                mediaProfilesForLaptopBetter.MuxFormatType = "asf";
                mediaProfilesForLaptopBetter.AudioFormatType = "wma";
                mediaProfilesForLaptopBetter.VideoFormatType = "wmv9";

                // Stored under "0,50".
                key = mediaProfilesForLaptopBetter.DeviceType + "," + mediaProfilesForLaptopBetter.QualityCategory;
                profileTable.Add(key,mediaProfilesForLaptopBetter);


                /* Device:Laptop ,Quality: Quality_Best */
                MediaProfiles mediaProfilesForLaptopBest = new MediaProfiles();
                key = string.Empty;
                mediaProfilesForLaptopBest.DeviceType = (int)eDeviceType.eLaptop;
                mediaProfilesForLaptopBest.QualityCategory = (int)eQualityGroup.eQualityBest;
                mediaProfilesForLaptopBest.VideoResolutionX = 640;
                mediaProfilesForLaptopBest.VideoResolutionY = 480;
                mediaProfilesForLaptopBest.AudioBitRate = 190000;
                mediaProfilesForLaptopBest.AudioChannels = 2;
                mediaProfilesForLaptopBest.VideoBitRate = 4000000;
                mediaProfilesForLaptopBest.VideoFrameRate = 30;
                mediaProfilesForLaptopBest.MediaFileExtn = ".wmv";
                mediaProfilesForLaptopBest.MuxFormatType = "asf";
                mediaProfilesForLaptopBest.AudioFormatType = "wma";
                mediaProfilesForLaptopBest.VideoFormatType = "wmv9";

                // "0,75" is the last of the fifteen built-in keys; no built-in profile covers
                // ePocketPC or eGigabeat, so after a fallback, queries for those devices return
                // null.
                key = mediaProfilesForLaptopBest.DeviceType + "," + mediaProfilesForLaptopBest.QualityCategory;
                profileTable.Add(key,mediaProfilesForLaptopBest);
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
        /// Builds the key exactly as PopulateProfileTable does, so QueryProfileTable(0, 75) finds
        /// the entry stored as "0,75"; called before the table exists, it throws, because
        /// profileTable is still null.
        /// </summary>
        public static MediaProfiles QueryProfileTable(int deviceType, int quality) 
        {
            string key = deviceType + "," + quality;
            MediaProfiles mediaProfiles;
            // A missing key yields null rather than an exception, so callers must check the
            // result.
            if(profileTable.ContainsKey(key))
            {
                // Only MediaProfiles objects are ever added to the table, so this cast yields the
                // stored profile.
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

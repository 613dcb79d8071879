using System.Reflection;

namespace Torrimex.Obdatra.UDPChannelDataListener
{
    /*
	From signal processing data format document (August 2006)
	
	SounderMode	:
	      32-bit, = 4 bytes, C++ => long, int
	      Sonar State 		0: Power off
	                			1: Standby
	                			2: Ping
	      Depth Status	0: Invalid
	                    	1: Valid
	      Depth Value	[if DepthStatus==1] in millimetres
	      SourceType	0 : Transducer
	                  	1 : Simulator
	                  	2 : Demo
	
	SounderProperties  :
	      	[not used in air pages]
	
	SounderSetup:
	     	[not used in air pages]
    */
    
    [Obfuscation(Feature = "renaming")]
    public enum SonarStateEnum : int
    {
        /// <summary>
        /// Values follow the data format notes above; 3 has no member, so a raw 3 casts to an
        /// unnamed value.
        /// </summary>
        PowerOff = 0,
        StandBy = 1,
        Ping = 2,
        NoSonar = 4,
        // new for G2
        Detecting = 5
    }

    [Obfuscation(Feature = "renaming")]
    public enum DepthStatusEnum : int
    {
        Invalid = 0,
        /// <summary>
        /// DepthValue in SounderMode is only meaningful when this is Valid, and is in millimetres.
        /// </summary>
        Valid = 1
    }

    [Obfuscation(Feature = "renaming")]
    public enum SourceTypeEnum : int
    {
        Transducer = 0,
        Simuilator = 1,
        Demo = 2
    }	
	


    /*
	
	From signal processing data format document:
	
	SounderMode	:
	      	[not used in air pages]
	
	SounderProperties  	:
	      32-bit, = 4 bytes, C++ => long, int
	      [not user accessible pertinant fields]
	 	“DeviceID”			- 32-bit, = 4 bytes, C++ => long, int		[LOW][M1][M2][HI]
	 	“GWRevision”		- 32-bit, = 4 bytes, C++ => long, int		[LOW][M1][M2][HI]
	 	“DriverRevisionMajor”	32-bit, = 4 bytes, C++ => long, int		[LOW][M1][M2][HI]
	 	“DriverRevisionManor”	32-bit, = 4 bytes, C++ => long, int		[LOW][M1][M2][HI]
	
	SounderSetup:
	       	FrequencyEnum  (signed 32 bit value, C++: int)
	        0: Mixed
	        1: Low
	        2: High
	      	Low Frequency is used [khz]
	      	High Frequency is used [khz]
	      	Mixed Frequency is used [khz] 

	      	InterferenceFilterEnum  (signed 32 bit value, C++: int)
	      	0: Off
	        1: Low
	        2: Medium
	        3: High  
        
	      	PulsePowerEnum  (signed 32 bit value, C++: int)
	        0: Auto
	        1: Low
	        2: Medium
	        3: High
	       
	      	PulseLengthEnum  (signed 32 bit value, C++: int)
	        0: Auto
	        1: Short
	        2: Medium
	        3: Long  
	
	      	NoiseFilterEnum  (signed 32 bit value, C++: int)
	        0: Auto
	        1: Medium
	        2: High  
	
	      	ReceiverFilterEnum  (signed 32 bit value, C++: int)
	        0: Auto
	        1: Narrow
	        2: Wide  
	
	      	FishFilterEnum  (signed 32 bit value, C++: int)
	        0: Small
	        1: Medium
	        2: Large
	
	      	FishSensitivityEnum  (signed 32 bit value, C++: int)
	        0: Low
	        1: Medium
	        2: High
    */
  
	    [Obfuscation(Feature = "renaming")]
    public enum FrequencyEnum : int
    {
        /// <summary>
        /// Mixed is 0, so a zeroed field reads as Mixed, not Low.
        /// </summary>
        Mixed = 0,
        Low = 1,
        High = 2,
    }
    
    [Obfuscation(Feature = "renaming")]
    public enum InterferenceFilterEnum : int
    {
        Off = 0,
        Low = 1,
        Medium = 2,
        High = 3,
    }
    
    [Obfuscation(Feature = "renaming")]
    public enum PulsePowerEnum : int
    {
        Auto = 0,
        Low = 1,
        Medium = 2,
        High = 3,
    }
   
    [Obfuscation(Feature = "renaming")]
    public enum PulseLengthEnum : int
    {
        Auto = 0,
        Short = 1,
        Medium = 2,
        Long = 3,
    }

    [Obfuscation(Feature = "renaming")]
    public enum NoiseFilterEnum : int
    {
        Auto = 0,
        Medium = 1,
        High = 2,
    }
    
    [Obfuscation(Feature = "renaming")]
    public enum ReceiverFilterEnum : int
    {
        Auto = 0,
        Narrow = 1,
        Wide = 2,
    }

    [Obfuscation(Feature = "renaming")]
    public enum FishFilterEnum : int
    {
        Small = 0,
        Medium = 1,
        Large = 2,
    }

    [Obfuscation(Feature = "renaming")]
    public enum FishSensitivityEnum : int
    {
        Low = 0,
        Medium = 1,
        High = 2,
    }

    [Obfuscation(Feature = "renaming")]
    public enum FishSizeEnum : int
    {
        Small = 0,
        Medium = 1,
        Large = 2,
    }

    [Obfuscation(Feature = "renaming")]
    public enum FishFrequencyEnum : int
    {
        Low = 0,
        High = 1,
        Both = 2,
    }
   
    [Obfuscation(Feature = "renaming")]
    public enum PingHeaderFrequencyEnum : int
    {
        /// <summary>
        /// Members are indexes 0 and 1, not frequency values; the names alone carry the frequency.
        /// </summary>
        Frequency50 = 0,       
        Frequency200 = 1,        
    }
}

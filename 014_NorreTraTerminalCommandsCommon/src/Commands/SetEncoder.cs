/*
 * Collects encoder settings into one EncoderInfo and sends them with NorreTraRemote.SetEncoder.
 * Every setter follows the same pattern: the word Default, in any letter case, maps to a default
 * marker. That marker is the Default enum member, or 0xFFFFFFF for numeric fields. An accepted
 * value is stored in encoderInfo, and a rejected one records its own error code in
 * parametersParsingResult unless an earlier setter already did. Several setters wrap their work in
 * a try block whose range checks throw a bare Exception, so parse failures and out-of-range values
 * reach the same catch. Execute sends nothing when any error was recorded.
 */
using System;
using System.IO;
using NorreTra.Common;
using ServiceStack.Text;
using System.Globalization;
using NorreTra.TerminalCommands.Common.TypeConverters;
using NorreTra.TerminalCommands.Common.Utilities;

namespace NorreTra.TerminalCommands.Common.Commands
{
    public class SetEncoder : BaseCommand
    {
        /// <summary>
        /// Settings that are never given keep whatever EncoderInfo's constructor leaves in them.
        /// </summary>
        private EncoderInfo encoderInfo = new EncoderInfo();
        /// <summary>
        /// The first error wins: each setter writes here only while the value still equals
        /// NORRETRA_SUCCESS.
        /// </summary>
        private string parametersParsingResult = NorreTraResult.NORRETRA_SUCCESS.ToString();

        public SetEncoder(string parameters) : base(parameters)
        {
        }

        [NorreTraParameter(0, typeof(string), UseDelimiter = false)]
        public string EncoderName
        {
            set
            {
                // An encoder name with invalid file-name characters is reported as NotFound rather
                // than as an invalid name.
                if (value.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0)
                {
                    if (parametersParsingResult == NorreTraResult.NORRETRA_SUCCESS.ToString())
                    {
                        parametersParsingResult = Messages.ReturnCodes.NotFound.ToString();
                    }
                }
                else
                {
                    this.encoderInfo.EncoderName = value;
                }                
            }
        }

        [NorreTraParameter("/S:", typeof(string), UseDelimiter = false)]
        public string SourceName
        {
            set
            {
                // A source name with invalid file-name characters is reported as InvalidSource.
                if (value.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0)
                {
                    if (parametersParsingResult == NorreTraResult.NORRETRA_SUCCESS.ToString())
                    {
                        parametersParsingResult = Messages.ReturnCodes.InvalidSource.ToString();
                    }
                }
                else
                {
                    this.encoderInfo.SourceName = value;
                }                
            }
        }

        [NorreTraParameter("/R:", typeof(string))]
        public string Region
        {
            set
            {
                try
                {
                    if (value.Equals("Default",StringComparison.InvariantCultureIgnoreCase))
                    {
                        // Default sets all four edges to 0xFFFFFFF, the same marker the other
                        // Default branches of this class use.
                        this.encoderInfo.Region = new NorreTra.Common.Rectangle(0xFFFFFFF, 0xFFFFFFF, 0xFFFFFFF, 0xFFFFFFF);
                    }
                    else
                    {
                        // RectConverter parses the text into a Rectangle; text it cannot read
                        // throws and ends in NORRETRA_ERR_INVALID_REGION.
                        RectConverter converter = new RectConverter();
                        var resultObject = converter.ConvertFrom(value);

                        // The converted rectangle is stored before it is checked, so a rejected
                        // region stays in encoderInfo. Execute still sends nothing, because the
                        // error is recorded.
                        this.encoderInfo.Region = (NorreTra.Common.Rectangle)resultObject;

                        // An all-zero rectangle is accepted as it is. Any other rectangle needs
                        // non-negative edges and positive width and height, so one with zero width
                        // is rejected.
                        if (!this.encoderInfo.Region.Equals(new NorreTra.Common.Rectangle(0, 0, 0, 0)))
                        {
                            if (this.encoderInfo.Region.Left < 0 || this.encoderInfo.Region.Right < 0 || this.encoderInfo.Region.Top < 0 ||
                            this.encoderInfo.Region.Bottom < 0 || this.encoderInfo.Region.Width <= 0 || this.encoderInfo.Region.Height <= 0)
                            {
                                throw new Exception();
                            }
                        }                                                                                       
                    }                    
                }
                catch
                {
                    if (parametersParsingResult == NorreTraResult.NORRETRA_SUCCESS.ToString())
                    {
                        parametersParsingResult = NorreTraResult.NORRETRA_ERR_INVALID_REGION.ToString();
                    }
                }
            }
        }

        [NorreTraParameter("/FS:", typeof(string))]
        public string FrameSize
        {
            set
            {               
                try
                {
                    if (value.Equals("Default", StringComparison.InvariantCultureIgnoreCase))
                    {
                        // Default stores 0xFFFFFFF for both dimensions.
                        this.encoderInfo.FrameSize = new NorreTra.Common.Size(0xFFFFFFF, 0xFFFFFFF);
                    }
                    else
                    {
                        // SizeConverter turns the text into a Size; unreadable text throws into
                        // the catch below.
                        SizeConverter frameSizeConverter = new SizeConverter();
                        var frameSizeResult = frameSizeConverter.ConvertFrom(value);

                        // The converted values are cast to int only for the checks; the Size
                        // itself is what gets stored.
                        int frameWidth = (int)((NorreTra.Common.Size)frameSizeResult).Width;
                        int frameHeight = (int)((NorreTra.Common.Size)frameSizeResult).Height;
                        // Width must be 64 to 4096 and a multiple of 16; height must be 64 to 4096
                        // and even. For example, 1920x1080 passes (1920 % 16 = 0, 1080 % 2 = 0),
                        // while 1366x768 fails because 1366 % 16 = 6.
                        if (frameWidth < 64 || frameWidth > 4096 || (frameWidth % 16) > 0 || frameHeight < 64 || frameHeight > 4096 || (frameHeight % 2) > 0)
                        {
                            throw new Exception();
                        }

                        // Unlike Region, the value is stored only after the checks pass.
                        this.encoderInfo.FrameSize = (NorreTra.Common.Size)frameSizeResult;
                    }
                }
                catch
                {
                    if (parametersParsingResult == NorreTraResult.NORRETRA_SUCCESS.ToString())
                    {
                        parametersParsingResult = NorreTraResult.NORRETRA_ERR_FRAMESIZE_INVALID.ToString();
                    }
                }               
            }
        }
        
        [NorreTraParameter("/RCM:", typeof(string))]
        public string RateControlMode
        {
            set
            {
                // Names other than Default are matched case-insensitively against the
                // RateControlMode member names, so ConstantBitRate and constantbitrate both select
                // the same mode.
                if (value.Equals("Default", StringComparison.InvariantCultureIgnoreCase))
                {
                    this.encoderInfo.RateControlMode = NorreTra.Common.RateControlMode.Default;
                }
                else if(value.Equals(NorreTra.Common.RateControlMode.ConstantBitRate.ToString(),StringComparison.InvariantCultureIgnoreCase))
                {
                    this.encoderInfo.RateControlMode = NorreTra.Common.RateControlMode.ConstantBitRate;
                }
                else if(value.Equals(NorreTra.Common.RateControlMode.PeakConstrainedVBR.ToString(), StringComparison.InvariantCultureIgnoreCase))
                {
                    this.encoderInfo.RateControlMode = NorreTra.Common.RateControlMode.PeakConstrainedVBR;
                }
                else
                {
                    // Any other text, including an empty string, records the rate-control error.
                    if (parametersParsingResult == NorreTraResult.NORRETRA_SUCCESS.ToString())
                    {
                        parametersParsingResult = NorreTraResult.NORRETRA_ERR_INVALID_RATE_CONTROL.ToString();
                    }
                }
            }
        }

        [NorreTraParameter("/TBR:", typeof(string))]
        public string TargetBitRate
        {
            set
            {
                // Default is handled before the try block and returns at once, so it skips the
                // range check.
                if (value.Equals("Default", StringComparison.InvariantCultureIgnoreCase))
                {
                    // 0xFFFFFFF is the same default marker the other numeric settings use.
                    this.encoderInfo.TargetBitRate = 0xFFFFFFF;
                    return;
                }

                try
                {                    
                    // Convert.ToInt32 throws for non-numeric text and for numbers outside the int
                    // range; both cases end in the catch below.
                    int bitRateValue = Convert.ToInt32(value);
                    // The accepted range is 100000 to 200000000 inclusive, so 5000000 passes and
                    // 99999 fails. Any value that reaches the cast to uint is already positive and
                    // keeps its value.
                    if (bitRateValue < 100000 || bitRateValue > 200000000)
                    {
                        throw new Exception();
                    }

                    this.encoderInfo.TargetBitRate = (uint)bitRateValue;
                }
                catch
                {
                    if(parametersParsingResult == NorreTraResult.NORRETRA_SUCCESS.ToString())
                    {
                        parametersParsingResult = NorreTraResult.NORRETRA_ERR_INVALID_TARGET_BIT_RATE.ToString();
                    }                    
                }                
            }
        }

        [NorreTraParameter("/MBR:", typeof(string))]
        public string MaxBitRate
        {
            set
            {
                if (value.Equals("Default", StringComparison.InvariantCultureIgnoreCase))
                {
                    this.encoderInfo.MaxBitRate = 0xFFFFFFF;
                    return;
                }

                try
                {
                    int bitRateValue = Convert.ToInt32(value);
                    // Uses the same inclusive 100000 to 200000000 range as TargetBitRate, checked
                    // on its own.
                    if (bitRateValue < 100000 || bitRateValue > 200000000)
                    {
                        throw new Exception();
                    }
                    this.encoderInfo.MaxBitRate = (uint)bitRateValue;
                }
                catch
                {
                    if (parametersParsingResult == NorreTraResult.NORRETRA_SUCCESS.ToString())
                    {
                        parametersParsingResult = NorreTraResult.NORRETRA_ERR_INVALID_MAX_BIT_RATE.ToString();
                    }
                }
            }
        }

        [NorreTraParameter("/QP:", typeof(string))]
        public string QP
        {
            set
            {
                try
                {
                    if (value.Equals("Default", StringComparison.InvariantCultureIgnoreCase))
                    {
                        // Default stores 0xFFFFFFF as both bounds.
                        this.encoderInfo.Quantization = new MinMax(0xFFFFFFF, 0xFFFFFFF);
                    }
                    else
                    {
                        // SizeConverter is reused here only to read a pair of numbers.
                        SizeConverter converter = new SizeConverter();
                        var qualityResult = converter.ConvertFrom(value);

                        // Of the converter's Size, Width becomes the minimum quantization level
                        // and Height the maximum.
                        int qualityLevelMin = (int)((NorreTra.Common.Size)qualityResult).Width;
                        int qualityLevelMax = (int)((NorreTra.Common.Size)qualityResult).Height;
                        // Only the lower end of the minimum and the upper end of the maximum are
                        // checked. So min 20 with max 40 passes, while min -1 or max 52 fails.
                        if (qualityLevelMin < 0 || qualityLevelMax > 51)
                        {
                            throw new Exception();
                        }

                        this.encoderInfo.Quantization = new MinMax(qualityLevelMin, qualityLevelMax);
                    }
                    
                }
                catch
                {
                    if (parametersParsingResult == NorreTraResult.NORRETRA_SUCCESS.ToString())
                    {
                        parametersParsingResult = NorreTraResult.NORRETRA_ERR_QUALITY_LEVEL_INVALID.ToString();
                    }
                }                
            }
        }
        
        [NorreTraParameter("/Profile:", typeof(string))]
        public string Profile
        {
            set
            {
                // Each profile name is matched case-insensitively against the H264Profile member
                // name; anything else, including an empty string, records
                // NORRETRA_ERR_PROFILE_INVALID.
                if (value.Equals("Default", StringComparison.InvariantCultureIgnoreCase))
                {
                    this.encoderInfo.Profile = NorreTra.Common.H264Profile.Default;
                }
                else if(value.Equals(NorreTra.Common.H264Profile.Baseline.ToString(), StringComparison.InvariantCultureIgnoreCase))
                {
                    this.encoderInfo.Profile = NorreTra.Common.H264Profile.Baseline;
                }
                else if (value.Equals(NorreTra.Common.H264Profile.Main.ToString(), StringComparison.InvariantCultureIgnoreCase))
                {
                    this.encoderInfo.Profile = NorreTra.Common.H264Profile.Main;
                }
                else if (value.Equals(NorreTra.Common.H264Profile.High.ToString(), StringComparison.InvariantCultureIgnoreCase))
                {
                    this.encoderInfo.Profile = NorreTra.Common.H264Profile.High;
                }
                else if (value.Equals(NorreTra.Common.H264Profile.Hi422.ToString(), StringComparison.InvariantCultureIgnoreCase))
                {
                    this.encoderInfo.Profile = NorreTra.Common.H264Profile.Hi422;
                }
                else if (value.Equals(NorreTra.Common.H264Profile.Hi444Pred.ToString(), StringComparison.InvariantCultureIgnoreCase))
                {
                    this.encoderInfo.Profile = NorreTra.Common.H264Profile.Hi444Pred;
                }
                else if (value.Equals(NorreTra.Common.H264Profile.High10.ToString(), StringComparison.InvariantCultureIgnoreCase))
                {
                    this.encoderInfo.Profile = NorreTra.Common.H264Profile.High10;
                }
                else if (value.Equals(NorreTra.Common.H264Profile.LossLess.ToString(), StringComparison.InvariantCultureIgnoreCase))
                {
                    this.encoderInfo.Profile = NorreTra.Common.H264Profile.LossLess;
                }
                else
                {
                    if (parametersParsingResult == NorreTraResult.NORRETRA_SUCCESS.ToString())
                    {
                        parametersParsingResult = NorreTraResult.NORRETRA_ERR_PROFILE_INVALID.ToString();
                    }
                }
            }
        }

        [NorreTraParameter("/GOP:", typeof(string))]
        public string Gop
        {
            set
            {
                try
                {
                    if (value.Equals("Default", StringComparison.InvariantCultureIgnoreCase))
                    {
                        this.encoderInfo.GOP = new Gop(0xFFFFFFF, 0xFFFFFFF);
                    }
                    else
                    {
                        SizeConverter converter = new SizeConverter();
                        var gopResult = converter.ConvertFrom(value);

                        // Width becomes the GOP length and Height the range. No range check
                        // follows, so only a failure inside the try block records
                        // NORRETRA_ERR_GOP_INVALID.
                        uint gopLength = (uint)((NorreTra.Common.Size)gopResult).Width;
                        uint gopRange = (uint)((NorreTra.Common.Size)gopResult).Height;

                        this.encoderInfo.GOP = new Gop(gopLength, gopRange);
                    }                    
                }
                catch
                {
                    if (parametersParsingResult == NorreTraResult.NORRETRA_SUCCESS.ToString())
                    {
                        parametersParsingResult = NorreTraResult.NORRETRA_ERR_GOP_INVALID.ToString();
                    }
                }                
            }
        }

        [NorreTraParameter("/BD:", typeof(string))]
        public string BitDepth
        {
            set
            {
                try
                {                    
                    if (value.Equals("Default", StringComparison.InvariantCultureIgnoreCase))
                    {
                        // Default bypasses the 8-or-10 rule below.
                        this.encoderInfo.BitDepth = 0xFFFFFFF;
                    }                    
                    else
                    {
                        // Convert.ToUInt32 throws for text that is not a whole non-negative
                        // number, and the throw lands in the catch.
                        var bd = Convert.ToUInt32(value);
                        // Only 8 and 10 are accepted; for example, 12 falls to the default case
                        // and throws.
                        switch (bd)
                        {
                            case 8:                            
                            case 10: 
                                this.encoderInfo.BitDepth = bd;
                                break;        
                            default:
                                throw new Exception();                            
                        }
                    }
                }
                catch
                {
                    if (parametersParsingResult == NorreTraResult.NORRETRA_SUCCESS.ToString())
                    {
                        parametersParsingResult = NorreTraResult.NORRETRA_ERR_BITDEPTH_INVALID.ToString();
                    }
                }                
            }
        }

        [NorreTraParameter("/Chroma:", typeof(string))]
        public string Chroma
        {
            set
            {
                // Default ignores letter case, but the three numeric formats are compared exactly
                // with ordinal Equals.
                if (value.Equals("Default", StringComparison.InvariantCultureIgnoreCase))
                {
                    this.encoderInfo.Chroma = ColorDecimationFormat.CF_Default;
                }
                else if(value.Equals("420"))
                {
                    this.encoderInfo.Chroma = ColorDecimationFormat.CF_420;
                }
                else if(value.Equals("422"))
                {
                    this.encoderInfo.Chroma = ColorDecimationFormat.CF_422;
                }
                else if(value.Equals("444"))
                {
                    this.encoderInfo.Chroma = ColorDecimationFormat.CF_444;
                }
                else
                {
                    if (parametersParsingResult == NorreTraResult.NORRETRA_SUCCESS.ToString())
                    {
                        this.parametersParsingResult = NorreTraResult.NORRETRA_ERR_INVALID_COLORFORMAT.ToString();
                    }                    
                }
            }
        }

        [NorreTraParameter("/FR:", typeof(string))]
        public string FrameRate
        {
            set
            {
                try
                {
                    if (value.Equals("Default", StringComparison.InvariantCultureIgnoreCase))
                    {
                        // Default stores 0xFFFFFFF as the float frame rate.
                        this.encoderInfo.FrameRate = 0xFFFFFFF;
                    }
                    else
                    {
                        // Commas become dots before invariant-culture parsing, so "29,97" and
                        // "29.97" both give 29.97.
                        float framerateValue = float.Parse(value.Replace(",","."), CultureInfo.InvariantCulture);
                        this.encoderInfo.FrameRate = framerateValue;
                    }
                }
                catch
                {
                    if (parametersParsingResult == NorreTraResult.NORRETRA_SUCCESS.ToString())
                    {
                        parametersParsingResult = NorreTraResult.NORRETRA_ERR_INVALID_FRAME_RATE.ToString();
                    }
                }
                               
            }
        }

        [NorreTraParameter("/ShowCursor:", typeof(State))]
        public State? CursorFlag
        {
            set
            {
                // The nullable State has three outcomes: STATE_ON gives true, STATE_OFF gives
                // false, and null or any other State value records
                // NORRETRA_ERR_SHOWCURSOR_INVALID.
                if(value == State.STATE_ON)
                {
                    this.encoderInfo.ShowCursor = true;
                }
                else if (value == State.STATE_OFF)
                {
                    this.encoderInfo.ShowCursor = false;
                }
                else
                {
                    if (parametersParsingResult == NorreTraResult.NORRETRA_SUCCESS.ToString())
                    {
                        parametersParsingResult = NorreTraResult.NORRETRA_ERR_SHOWCURSOR_INVALID.ToString();
                    }
                }
                
            }
        }
        
        [NorreTraParameter("/EM:", typeof(string))]
        public string EncodeMode
        {
            set
            {
                // Besides Default, the accepted forms are LL for LowLatency, HQ for HighQuality
                // and Desktop, all matched case-insensitively.
                if (value.Equals("Default", StringComparison.InvariantCultureIgnoreCase))
                {
                    this.encoderInfo.EncodeMode = NorreTra.Common.EncodingMode.Default;
                }
                else if(value.Equals("LL", StringComparison.InvariantCultureIgnoreCase))
                {
                    this.encoderInfo.EncodeMode = NorreTra.Common.EncodingMode.LowLatency;
                }
                else if(value.Equals("HQ", StringComparison.InvariantCultureIgnoreCase))
                {
                    this.encoderInfo.EncodeMode = NorreTra.Common.EncodingMode.HighQuality;
                }
                else if(value.Equals("Desktop", StringComparison.InvariantCultureIgnoreCase))
                {
                    this.encoderInfo.EncodeMode = NorreTra.Common.EncodingMode.Desktop;
                }
                else
                {
                    if (parametersParsingResult == NorreTraResult.NORRETRA_SUCCESS.ToString())
                    {
                        parametersParsingResult = NorreTraResult.NORRETRA_ERR_ENCODEMODE_INVALID.ToString();
                    }
                }
            }
        }

        /// <summary>
        /// Always valid; the recorded parse result is checked in Execute instead.
        /// </summary>
        public override bool IsValid => true;        

        public override string Execute(string parameters)
        {
            if (!IsStarted)
            {
                return Messages.ReturnCodes.NotStarted;
            }
            try
            {
                // The OPX and platform checks come before the parse result, so an unsupported
                // system gets NotSupported even with bad parameters.
                if (NorreTraCapsListGenerator.IsOPX() || Environment.OSVersion.Platform != PlatformID.Win32NT)
                {
                    return Messages.ReturnCodes.NotSupported;
                }

                if (parametersParsingResult != NorreTraResult.NORRETRA_SUCCESS.ToString())
                {
                    return parametersParsingResult;                    
                }

                // All of encoderInfo goes to the remote call at once, including fields this
                // command never set.
                NorreTraResult result = NorreTraRemote.SetEncoder(encoderInfo);
                return result.ToString();
            }
            catch (IOException)
            {
                // Only IOException becomes InternalError; other exceptions propagate.
                return Messages.ReturnCodes.InternalError;
            }
        }
    }
}

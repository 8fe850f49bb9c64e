/*
 * Builds one TransitionInfo from the command's parameters and sends it to
 * NorreTraRemote.SetTransition for a layout. The five positional parameters give the layout, the
 * transition name, the target window and the start and stop triggers. The slash switches supply
 * start and stop values for position, cropping, geometry, z-order, colour and timing, and each one
 * also raises isAnyTransitionChange. IsValid accepts the command only when the positional fields
 * are filled and at least one switch was given. Execute then turns the window reference into an
 * index, checks that any transition named by a trigger exists, and only then sends the whole
 * TransitionInfo.
 */
using NorreTra.TerminalCommands.Common.Commands;
using NorreTra.TerminalCommands.Common.Utilities;
using System.Drawing;
using System;
using NorreTra.Common;

namespace NorreTra.TerminalCommands.Common.Commands
{
    public class SetTransition : BaseCommand
    {
        /// <summary>
        /// Filled only through the WindowRef setter, so it is either null or a reference that
        /// passed NorreTraUtils.IsWindowReferenceValid; IsValid treats null as missing.
        /// </summary>
        private WindowReference windowRef;
        /// <summary>
        /// Set to true by every slash switch setter but by none of the positional setters. IsValid
        /// needs it, so a command that only names a transition and its triggers is rejected.
        /// </summary>
        private bool isAnyTransitionChange;
        /// <summary>
        /// Each setter writes its parsed values into this object, and Execute sends the same
        /// instance. A field that no setter touched keeps whatever value TransitionInfo starts
        /// with.
        /// </summary>
        private TransitionInfo transitionInfo = new TransitionInfo();

        public SetTransition(string parameters) : base(parameters) { }
        
        [NorreTraParameter(0, typeof(string), ValidationType = DataValidation.ValidFileName)]
        public string LayoutName { get; set; }
        
        /// <summary>
        /// Write-only: the name is kept only in transitionInfo.TransitionName, and IsValid reads it
        /// from there.
        /// </summary>
        [NorreTraParameter(1, typeof(string), ValidationType = DataValidation.ValidFileName)]
        public string TransitionName 
        {
             set
             {
                 // Blank or whitespace-only names are rejected here; IsValid repeats the check for
                 // the case where this setter never ran.
                 if (string.IsNullOrWhiteSpace(value))
                     throw new InvalidParameterException();

                 transitionInfo.TransitionName = value;
             }
        }

        [NorreTraParameter(2, typeof(WindowReference), UseDelimiter=false)]
        public WindowReference WindowRef
        {
            get { return windowRef; }
            set 
            {
                // An invalid reference throws instead of being stored, so windowRef never holds a
                // rejected value.
                if (!NorreTraUtils.IsWindowReferenceValid(value))
                     throw new InvalidParameterException();

                windowRef = value;
            }
        }

        [NorreTraParameter(3, typeof(string), ValidationType = DataValidation.None)]
        public string StartTrigger
        {
            set
            {
                // Empty pieces are dropped, so "S:T1,500" gives ["S", "T1,500"] and "I,200" gives
                // the single piece ["I,200"]. An immediate start writes its offset after a comma,
                // not after a colon.
                string[] splitTrigger = value.Split(new char[]{':'}, StringSplitOptions.RemoveEmptyEntries);
                if (splitTrigger.Length > 2)
                    throw new InvalidParameterException();

                string type = splitTrigger[0];

                // The kind is chosen from the first letter only, so "I,200" counts as immediate
                // here. The stricter checks further down reject longer words such as "Sync:T1".
                if (type.StartsWith("I", StringComparison.InvariantCultureIgnoreCase))
                    transitionInfo.StartTrigger = TransitionTrigger.Immediate;

                else if (type.StartsWith("S", StringComparison.InvariantCultureIgnoreCase))
                    transitionInfo.StartTrigger = TransitionTrigger.Synchronous;

                else if (type.StartsWith("E", StringComparison.InvariantCultureIgnoreCase))
                    transitionInfo.StartTrigger = TransitionTrigger.Event;

                else
                    throw new InvalidParameterException();


                if(transitionInfo.StartTrigger == TransitionTrigger.Synchronous
                    || transitionInfo.StartTrigger == TransitionTrigger.Event)
                {
                    // Synchronous and event starts must name another transition, so exactly one
                    // colon part must follow the letter.
                    if (splitTrigger.Length != 2)
                        throw new InvalidParameterException();

                    // After the prefix match, the part before the colon must be exactly "S" or
                    // "E", ignoring case.
                    if (!splitTrigger[0].Equals("S",StringComparison.InvariantCultureIgnoreCase)
                        && !splitTrigger[0].Equals("E",StringComparison.InvariantCultureIgnoreCase))
                        throw new InvalidParameterException();

                    // The part after the colon is an ID with an optional offset. For example,
                    // "E:T1,500" sets StartID "T1" and StartOffset 500, while "E:T1" sets only
                    // StartID and leaves StartOffset as it was.
                    string[] splitParams = splitTrigger[1].Split(
                        new char[]{','}, StringSplitOptions.RemoveEmptyEntries);
                    
                    if(splitParams.Length != 1 && splitParams.Length != 2)
                        throw new InvalidParameterException();

                    transitionInfo.StartID = splitParams[0];

                    int startOffset = 0;
                    if(splitParams.Length == 2)
                    {
                        if(!int.TryParse(splitParams[1], out startOffset))
                            throw new InvalidParameterException();
                        transitionInfo.StartOffset = startOffset;
                    }

                }
                else
                {
                    // An immediate start allows no colon at all, so "I:5" fails here; the offset
                    // has to follow a comma.
                    if(splitTrigger.Length != 1)
                        throw new InvalidParameterException();

                    // "I,200" splits into ["I", "200"] and sets StartOffset to 200. A bare "I"
                    // sets no offset.
                    string[] split = splitTrigger[0].Split(
                        new char[]{','}, StringSplitOptions.RemoveEmptyEntries);

                    if(split.Length != 1 && split.Length != 2)
                        throw new InvalidParameterException();

                    // The prefix check matched any word starting with I, so the first piece must
                    // now be exactly "I".
                    if(!split[0].Equals("I",StringComparison.InvariantCultureIgnoreCase))
                        throw new InvalidParameterException();

                    int startOffset = 0;
                    if(split.Length == 2)
                    {
                        if(!int.TryParse(split[1], out startOffset))
                            throw new InvalidParameterException();
                        transitionInfo.StartOffset = startOffset;
                    }
                }

            }
        }

        [NorreTraParameter(4, typeof(string), ValidationType = DataValidation.None)]
        public string StopTrigger
        {
            set
            {
                // Unlike the start trigger, every stop form needs exactly one value after the
                // colon, including the immediate form.
                string[] splitTrigger = value.Split(new char[]{':'}, StringSplitOptions.RemoveEmptyEntries);
                if (splitTrigger.Length != 2)
                    throw new InvalidParameterException();

                string type = splitTrigger[0];

                // Exact letters are compared here, not prefixes, and the letter "D" maps to
                // TransitionTrigger.Immediate.
                if (type.Equals("D",StringComparison.InvariantCultureIgnoreCase))
                    transitionInfo.StopTrigger = TransitionTrigger.Immediate;

                else if (type.Equals("S",StringComparison.InvariantCultureIgnoreCase))
                    transitionInfo.StopTrigger = TransitionTrigger.Synchronous;

                else if (type.Equals("E",StringComparison.InvariantCultureIgnoreCase))
                    transitionInfo.StopTrigger = TransitionTrigger.Event;

                else
                    throw new InvalidParameterException();


                // The immediate stop takes only an integer offset and no ID. For example, "D:3000"
                // sets StopOffset to 3000 and leaves StopID untouched.
                if (transitionInfo.StopTrigger == TransitionTrigger.Immediate)
                {
                    int offset = 0;
                    if(!int.TryParse(splitTrigger[1], out offset))
                        throw new InvalidParameterException();
                    transitionInfo.StopOffset = offset;
                }
                else
                {
                    // Synchronous and event stops take an ID with an optional offset. For example,
                    // "S:T2,100" sets StopID "T2" and StopOffset 100.
                    string[] splitParams = splitTrigger[1].Split(
                        new char[]{','}, StringSplitOptions.RemoveEmptyEntries);
                    
                    if(splitParams.Length != 1 && splitParams.Length != 2)
                        throw new InvalidParameterException();

                    transitionInfo.StopID = splitParams[0];

                    int stopOffset = 0;
                    if(splitParams.Length == 2)
                    {
                        if(!int.TryParse(splitParams[1], out stopOffset))
                            throw new InvalidParameterException();
                        transitionInfo.StopOffset = stopOffset;
                    }
                }   
            }
        }

        /// <summary>
        /// Takes eight comma-separated integers: start x, y, width, height, then stop x, y, width,
        /// height. For example, "0,0,640,480,100,100,320,240" moves and shrinks the window.
        /// </summary>
        [NorreTraParameter("/p:", typeof(string))]
        public string PositionTransition
        {
            set
            {
                if (value == null)
                    throw new InvalidParameterException();

                // Empty pieces are kept, so an input such as "1,,2,…" fails TryParse instead of
                // shifting the later values. No range check is made, and negative numbers are
                // accepted.
                string[] values = value.Split(',');

                int startX = 0;
                int startY = 0;
                int startWidth = 0;
                int startHeight = 0;
                int stopX = 0;
                int stopY = 0;
                int stopWidth = 0;
                int stopHeight = 0;

                if (values.Length != 8
                    || !int.TryParse(values[0], out startX)
                    || !int.TryParse(values[1], out startY)
                    || !int.TryParse(values[2], out startWidth)
                    || !int.TryParse(values[3], out startHeight)
                    || !int.TryParse(values[4], out stopX)
                    || !int.TryParse(values[5], out stopY)
                    || !int.TryParse(values[6], out stopWidth)
                    || !int.TryParse(values[7], out stopHeight))
                    throw new InvalidParameterException();

                transitionInfo.StartPosition = new NorreTra.Common.Rectangle(startX, startY, startWidth, startHeight);
                transitionInfo.StopPosition = new NorreTra.Common.Rectangle(stopX, stopY, stopWidth, stopHeight);
                isAnyTransitionChange = true;

            }
        }

        [NorreTraParameter("/S:", typeof(string))]
        public string SourceName
        {
            // The value is stored without any check; even null is accepted, and it still counts as
            // a transition change.
            set 
            {
                transitionInfo.SourceName = value;
                isAnyTransitionChange = true;
            }
        }

        /// <summary>
        /// Uses the same eight-integer layout as the /p: switch, start rectangle first, but fills
        /// the cropping rectangles instead of the window position.
        /// </summary>
        [NorreTraParameter("/R:", typeof(string))]
        public string CroppingTransition
        {
            set
            {   
                if(value == null)
                    throw new InvalidParameterException();

                string[] values = value.Split(',');

                int startX = 0;
                int startY = 0;
                int startWidth = 0;
                int startHeight = 0;
                int stopX = 0;
                int stopY = 0;
                int stopWidth = 0;
                int stopHeight = 0;

                if (values.Length != 8
                    || !int.TryParse(values[0], out startX)
                    || !int.TryParse(values[1], out startY)
                    || !int.TryParse(values[2], out startWidth)
                    || !int.TryParse(values[3], out startHeight)
                    || !int.TryParse(values[4], out stopX)
                    || !int.TryParse(values[5], out stopY)
                    || !int.TryParse(values[6], out stopWidth)
                    || !int.TryParse(values[7], out stopHeight))
                    throw new InvalidParameterException();

                transitionInfo.StartCropping = new NorreTra.Common.Rectangle(startX, startY, startWidth, startHeight);
                transitionInfo.StopCropping = new NorreTra.Common.Rectangle(stopX, stopY, stopWidth, stopHeight);
                isAnyTransitionChange = true;
            }
        }

        /// <summary>
        /// Takes the same start-then-stop eight-value layout as /p:, but as floats for RectangleF.
        /// float.TryParse uses the current culture's number format.
        /// </summary>
        [NorreTraParameter("/GP:", typeof(string))]
        public string GeometricPositionTransition
        {
            set
            {
                if(value == null)
                    throw new InvalidParameterException();

                string[] values = value.Split(',');

                float startX = 0f;
                float startY = 0f;
                float startWidth = 0f;
                float startHeight = 0f;
                float stopX = 0f;
                float stopY = 0f;
                float stopWidth = 0f;
                float stopHeight = 0f;

                if (values.Length != 8
                    || !float.TryParse(values[0], out startX)
                    || !float.TryParse(values[1], out startY)
                    || !float.TryParse(values[2], out startWidth)
                    || !float.TryParse(values[3], out startHeight)
                    || !float.TryParse(values[4], out stopX)
                    || !float.TryParse(values[5], out stopY)
                    || !float.TryParse(values[6], out stopWidth)
                    || !float.TryParse(values[7], out stopHeight))
                    throw new InvalidParameterException();

                transitionInfo.GeoNonRotatedDesktopRectStart = new NorreTra.Common.RectangleF(startX, startY, startWidth, startHeight);
                transitionInfo.GeoNonRotatedDesktopRectStop = new NorreTra.Common.RectangleF(stopX, stopY, stopWidth, stopHeight);
                isAnyTransitionChange = true;
            }
        }

        /// <summary>
        /// Takes four floats: start x, y, then stop x, y of the rotation centre. Anything other
        /// than four pieces is rejected.
        /// </summary>
        [NorreTraParameter("/GRC:", typeof(string))]
        public string GeometricRotationCenterTransition
        {
            set
            {
                if(value == null)
                    throw new InvalidParameterException();

                string[] values = value.Split(',');

                float startX = 0f;
                float startY = 0f;
                float stopX = 0f;
                float stopY = 0f;

                if (values.Length != 4
                    || !float.TryParse(values[0], out startX)
                    || !float.TryParse(values[1], out startY)
                    || !float.TryParse(values[2], out stopX)
                    || !float.TryParse(values[3], out stopY))
                    throw new InvalidParameterException();

                transitionInfo.GeoRotationCenterStart = new System.Drawing.PointF(startX, startY);
                transitionInfo.GeoRotationCenterStop = new System.Drawing.PointF(stopX, stopY);
                isAnyTransitionChange = true;
            }
        }

        /// <summary>
        /// Takes two floats, the start angle and then the stop angle. Their range is not checked.
        /// </summary>
        [NorreTraParameter("/GRA:", typeof(string))]
        public string GeometricRotationAngleTransition
        {
            set
            {
                if(value == null)
                    throw new InvalidParameterException();

                string[] values = value.Split(',');
                float start = 0f, stop = 0f;

                if (values.Length != 2 || !float.TryParse(values[0], out start)
                    || !float.TryParse(values[1], out stop))
                    throw new InvalidParameterException();

                transitionInfo.GeoRotationAngleStart = start;
                transitionInfo.GeoRotationAngleStop = stop;
                isAnyTransitionChange = true;
            }
        }

        [NorreTraParameter("/Z:", typeof(string))]
        public string ZOrder
        {
            set
            {
                if (value == null)
                    throw new InvalidParameterException();

                // One piece means a move to the back or front, and two pieces mean an insert
                // relative to a window index. For example, "InsertAbove,2" sets ZWindowIndex to 2.
                string[] values = value.Split(',');
                if (values.Length != 1 && values.Length != 2)
                    throw new InvalidParameterException();

                TransitionZOrderChangeType zChangeType = TransitionZOrderChangeType.ToBack;
                try
                {
                    // Parses the name ignoring case, and turns any parse failure into
                    // InvalidParameterException.
                    zChangeType = (TransitionZOrderChangeType)Enum.Parse(typeof(TransitionZOrderChangeType), values[0], true);
                }
                catch
                {
                    throw new InvalidParameterException();
                }

                if (values.Length == 1)
                {
                    // The single-piece form allows only ToBack or ToFront, so "InsertAbove"
                    // without an index is rejected.
                    if (zChangeType != TransitionZOrderChangeType.ToBack && zChangeType != TransitionZOrderChangeType.ToFront)
                        throw new InvalidParameterException();

                    transitionInfo.ZOrderChange = zChangeType;
                }
                else if (values.Length == 2)
                {
                    // The two-piece form allows only InsertBelow or InsertAbove, and "ToFront,3"
                    // is rejected.
                    if (zChangeType != TransitionZOrderChangeType.InsertBelow && zChangeType != TransitionZOrderChangeType.InsertAbove)
                        throw new InvalidParameterException();

                    int zWindowIndex = -1;
                    // The index must parse and must not be negative; the -1 start value is never
                    // stored.
                    if (!int.TryParse(values[1], out zWindowIndex) || zWindowIndex < 0)
                        throw new InvalidParameterException();

                    transitionInfo.ZOrderChange = zChangeType;
                    transitionInfo.ZWindowIndex = zWindowIndex;
                }

                isAnyTransitionChange = true;
            }
        }

        [NorreTraParameter("/BA:", typeof(string))]
        public string Alpha
        {
            set
            {
                if (value == null)
                    throw new InvalidParameterException();

                string[] values = value.Split(',');
                if (values.Length != 2)
                    throw new InvalidParameterException();

                int start = 0;
                int stop = 0;
                if (!int.TryParse(values[0], out start) || !int.TryParse(values[1], out stop))
                    throw new InvalidParameterException();

                // Both start and stop alpha must lie in 0–255. For example, "0,255" runs from
                // fully transparent to opaque, if 0 means transparent.
                if (start < 0 || start > 255 || stop < 0 || stop > 255)
                    throw new InvalidParameterException();

                transitionInfo.StartAlpha = start;
                transitionInfo.StopAlpha = stop;
                isAnyTransitionChange = true;
            }
        }

        [NorreTraParameter("/B:", typeof(string))]
        public string Brightness
        {
            set
            {
                if (value == null)
                    throw new InvalidParameterException();

                string[] values = value.Split(',');
                if (values.Length != 2)
                    throw new InvalidParameterException();

                int start = 0;
                int stop = 0;
                if (!int.TryParse(values[0], out start) || !int.TryParse(values[1], out stop))
                    throw new InvalidParameterException();

                // Brightness accepts 0–100 at both ends; anything else, such as "50,120", throws.
                if (start < 0 || start > 100 || stop < 0 || stop > 100)
                    throw new InvalidParameterException();

                transitionInfo.StartBrightness = start;
                transitionInfo.StopBrightness = stop;
                isAnyTransitionChange = true;
            }
        }

        [NorreTraParameter("/CO:", typeof(string))]
        public string Contrast
        {
            set
            {
                if (value == null)
                    throw new InvalidParameterException();

                string[] values = value.Split(',');
                if (values.Length != 2)
                    throw new InvalidParameterException();

                int start = 0;
                int stop = 0;
                if (!int.TryParse(values[0], out start) || !int.TryParse(values[1], out stop))
                    throw new InvalidParameterException();

                // Contrast is limited to 0–100 at both ends, the same as brightness.
                if (start < 0 || start > 100 || stop < 0 || stop > 100)
                    throw new InvalidParameterException();

                transitionInfo.StartContrast = start;
                transitionInfo.StopContrast = stop;
                isAnyTransitionChange = true;
            }
        }

        [NorreTraParameter("/H:", typeof(string))]
        public string Hue
        {
            set
            {
                if (value == null)
                    throw new InvalidParameterException();

                string[] values = value.Split(',');
                if (values.Length != 2)
                    throw new InvalidParameterException();

                int start = 0;
                int stop = 0;
                if (!int.TryParse(values[0], out start) || !int.TryParse(values[1], out stop))
                    throw new InvalidParameterException();

                // Hue is the only colour value that accepts negative numbers; both ends must lie
                // in -180 to 180.
                if (start < -180 || start > 180 || stop < -180 || stop > 180)
                    throw new InvalidParameterException();

                transitionInfo.StartHue = start;
                transitionInfo.StopHue = stop;
                isAnyTransitionChange = true;
            }
        }

        [NorreTraParameter("/ST:", typeof(string))]
        public string Saturation
        {
            set
            {
                if (value == null)
                    throw new InvalidParameterException();

                string[] values = value.Split(',');
                if (values.Length != 2)
                    throw new InvalidParameterException();

                int start = 0;
                int stop = 0;
                if (!int.TryParse(values[0], out start) || !int.TryParse(values[1], out stop))
                    throw new InvalidParameterException();

                // Saturation accepts 0–100 at both ends.
                if (start < 0 || start > 100 || stop < 0 || stop > 100)
                    throw new InvalidParameterException();

                transitionInfo.StartSaturation = start;
                transitionInfo.StopSaturation = stop;
                isAnyTransitionChange = true;
            }
        }

        [NorreTraParameter("/SA:", typeof(string))]
        public string StartAfter
        {
            set
            {
                // Rejects null and empty, but a whitespace-only value passes and is stored.
                if (string.IsNullOrEmpty(value))
                    throw new InvalidParameterException();

                transitionInfo.StartAfter = value;
                isAnyTransitionChange = true;
            }
        }

        [NorreTraParameter("/AD", typeof(Flag), UseDelimiter = false)]
        public bool? AutoDelete
        {
            set 
            {
                // The incoming value is ignored: whenever the flag is present, AutoDelete becomes
                // true, and this command has no way to set it to false.
                transitionInfo.AutoDelete = true;
                isAnyTransitionChange = true;
            }
        }


        public override bool IsValid 
        { 
            get 
            {
                // LayoutName gets no emptiness check in its setter, so it is tested here together
                // with the name, the window and both triggers.
                if (string.IsNullOrWhiteSpace(LayoutName) || string.IsNullOrWhiteSpace(transitionInfo.TransitionName)
                    || windowRef == null || transitionInfo.StartTrigger == TransitionTrigger.None
                    || transitionInfo.StopTrigger == TransitionTrigger.None)
                    return false;

                // Even a complete set of positional parameters is refused unless at least one
                // slash switch set a value.
                if(!isAnyTransitionChange)
                    return false;


                return true; 
            } 
        }

         public override string Execute(string parameters)
         {
             if (!IsStarted)
                 return Messages.ReturnCodes.NotStarted;

             // Refused with InvalidCommand whenever IsOPX reports true, before any remote call is
             // made.
             if (NorreTraCapsListGenerator.IsOPX())
                 return Messages.ReturnCodes.InvalidCommand;

             NorreTraResult result = NorreTraResult.Success;

             int index = -1;
             // An index reference is used directly. Any other kind is looked up on the remote side
             // against the layout.
             if (windowRef.Type == WindowReferenceType.Index)
             {
                 index = (int)windowRef.Index;
             }
             else
             {
                 result = NorreTraRemote.GetWindowIndexFromWindowReference(LayoutName, windowRef, ref index);
                 // A failed lookup or a negative index returns NorreTraServerError rather than the
                 // lookup's own result, and nothing is sent.
                 if (result != NorreTraResult.Success || index < 0)
                return NorreTraResult.NorreTraServerError.ToString();
             }

             // Stored only after resolving succeeded, so the remote side never receives the -1
             // start value.
             transitionInfo.WindowIndex = index;

             // The fetched info is thrown away: the call only confirms that the transition named
             // by the start trigger exists in this layout before the new one refers to it.
             if (!string.IsNullOrWhiteSpace(transitionInfo.StartID))
             {
                 TransitionInfo info = null;
                 result = NorreTraRemote.GetTransitionInfo(LayoutName, transitionInfo.StartID, out info);
                 if (result != NorreTraResult.Success || info == null)
                    return NorreTraResult.NorreTraServerError.ToString();
             }

             // Does the same check for the stop trigger's ID; the immediate stop form never sets
             // StopID, so it skips this.
             if (!string.IsNullOrWhiteSpace(transitionInfo.StopID))
             {
                 TransitionInfo info = null;
                 result = NorreTraRemote.GetTransitionInfo(LayoutName, transitionInfo.StopID, out info);
                 if (result != NorreTraResult.Success || info == null)
                    return NorreTraResult.NorreTraServerError.ToString();
             }

             // The remote result is returned as its enum name, the same as the other transition
             // commands do.
             result = NorreTraRemote.SetTransition(LayoutName, transitionInfo);
             return result.ToString();
         }
    }
}

using System;

namespace NorreTra.Common
{



    /// <summary>
    /// Defines how a schedule item repeats. Undefined is the default value (0) that a deserialized
    /// item gets when no kind is given.
    /// </summary>
    public enum ScheduleDelayType
    {
        Undefined,
        Interval,
        Weekly,
        Monthly,
        Date,
        Unknown = Undefined,
    }
    /// <summary>
    /// Sets the target scope of a schedule item. Layout and Window items are located through the
    /// layoutName and WindowReference passed to the schedule methods.
    /// </summary>
    public enum ScheduleItemLevel
    {
        Undefined,
        Controller,
        Layout,
        Window,
        // Level 0, the controller itself, as SetScheduleItem names it.
        Root = Controller,
    }

   /// <summary>
   /// Commands a controller-level schedule item can run. Values are positional, so adding a member
   /// anywhere but the end changes stored numbers.
   /// </summary>
   public enum SchedulerControllerCommandType
    {
        SetSource,
        ClearSourceOverlay,
        AddSourceTextOverlay,
        SetSourceImageoverlay,
        ApplyLayout,
        Reboot,
        ShutDown

    }
    /// <summary>
    /// Commands a layout-level schedule item can run. New members go at the end to keep existing
    /// numeric values stable.
    /// </summary>
    public enum SchedulerLayoutCommandType
    {
        SetBorders,
        SetLayoutColor,
        SetLayoutImage,
        AddWindow,
        DeleteWindow,
        SetLayout,
        SetAudioTrack,
        AudioTrack,
        SetBackgroundAudio
    }
    /// <summary>
    /// Commands a window-level schedule item can run.
    /// </summary>
    public enum SchedulerWindowCommandType
    {
        SetWindow,
        ClearWindowOverlay,
        AddWindowTextOverlay,
        SetWindowImageOverlay,
        SetWindowBordersOverride
    }





            /// <summary>
            /// Says how SetScheduleItem places an item relative to scIndex.
            /// </summary>
            public enum SetScheduleActionType
    {
        Undefined,
        Append,
        Insert,
        Set,
        // The actions as the terminal command takes them (their names are the command's words).
        Add,
        Modify,
        ModifyOrAdd,
        Unknown = Undefined,
    }






    /// <summary>
    /// Disabled is 0, so a default or missing value reads as disabled.
    /// </summary>
    public enum SettingsState
    {
        Disabled,
        Enabled,
        Enable = Enabled,
    }

    /// <summary>
    /// Member names are part of the contract and are used as they stand, including the spelling of
    /// SigleFieldBottom.
    /// </summary>
    public enum SourceFiltering
    {
        Bob,
        Weave,
        SingleFieldTop,
        SigleFieldBottom,
        Adaptive,
        boost,
        spatialouter,
        vmotion8,
        vmotion12,
        vmotion16,
    }

    /// <summary>
    /// Kind of content a source provides, passed to CreateSource. Undefined (0) is the value of an
    /// unset field; None is a source that shows nothing.
    /// </summary>
    public enum SourceType
    {
        // Explicit values; the callers' other spellings share them. In this ascending order (the
        // spellings of one value in this order too) the runtime's binary search for a value's name
        // gives Undefined, Image, VLC, HTML, IPSource.
        Unknown = 0,
        Undefined = 0,
        Input = 1,
        IMAGE = 2,
        Image = 2,
        Video = 3,
        VIDEO = 3,
        VLC = 3,
        Html = 4,
        Page = 4,
        HTML = 4,
        WEBPAGE = 4,
        IPSource = 5,
        IP = 5,
        Application = 6,
        Desktop = 7,
        LIVE = 8,
        TRIGGER_SLIDESHOW = 9,
        Group = 10,
        EXTWEBPAGE = 11,
        None = 12,
    }

    /// <summary>
    /// The callers' other spellings are the same two values. Replies show the name "Off" or "On":
    /// the members are in ascending order and the runtime finds a name by binary search over
    /// them, which lands on index 4 for OFF and index 7 for ON, so keep this order.
    /// </summary>
    public enum State
    {
        OFF,
        Disabled = OFF,
        Disable = OFF,
        STATE_OFF = OFF,
        Off = OFF,
        ON,
        Enabled = ON,
        On = ON,
        Enable = ON,
        STATE_ON = ON
    }

    /// <summary>
    /// Unavailable is 0, so a stream whose state was never set reads as unavailable.
    /// </summary>
    public enum StreamState
    {
        Unavailable,
        Stopped,
        Playing,
        Paused,
        Full,
        VideoOnly,
    }

    /// <summary>
    /// Unknown is 0, the value before any status has been reported.
    /// </summary>
    public enum TransitionStatus
    {
        // Explicit values; TRANSST_* and the other spellings share them. Members are in ascending
        // order so that ToString gives Unknown, Paused and Running for the shared values.
        unknown = 0,
        Unknown = 0,
        Undefined = 0,
        TRANSST_UNKNOWN = 0,
        NotStarted = 1,
        Pending = 2,
        InProgress = 3,
        Finished = 4,
        StartError = 5,
        TRANSST_PAUSED = 6,
        Paused = 6,
        Invalid = 7,
        Interrupted = 8,
        // The video-wall library's transition states, as the controller reports them.
        Idle = 9,
        Starting = 10,
        Running = 11,
        TRANSST_RUNNING = 11,
        Stopping = 12,
        Reversing = 13,
        WaitStart = 14,
        WaitReverse = 15,
    }

    /// <summary>
    /// Says when a transition starts. Unknown (0) is the unset value.
    /// </summary>
    public enum TransitionTrigger
    {
        // "S:" and "E:" of SetTransition are two values, each spelt three ways (the parser's,
        // the printer's and the wall's); in this ascending order the runtime's binary search
        // names them WhenStarting and WhenStopping (the names the saved layouts hold).
        Unknown,
        Immediate,
        Synchronous,
        WhenStarting = Synchronous,
        Frame = Synchronous,
        WhenStopping,
        Event = WhenStopping,
        ElapsedTimeInSeconds = WhenStopping,
        // An unset trigger, as SetTransition names it.
        None = Unknown,
    }

    /// <summary>
    /// ABOVE and BELOW are relative to another element. TOP and BOTTOM move to the end of the
    /// stack.
    /// </summary>
    public enum TransitionZOrderChangeType
    {
        ABOVE,
        BELOW,
        TOP,
        BOTTOM,
        None,
        ToFront,
        ToBack,
        Send_to_back,
        InsertAbove,
        InsertBelow,
    }

    /// <summary>
    /// Default (0) leaves the format choice to the receiver.
    /// </summary>
    public enum VideoFormat
    {
        Default,
        UYVY,
        YUY2,
        YV12,
        RGB32,
        NV12,
        I420,
    }

    public enum WindowFilteringType
    {
        Nearest,
        Bilinear,
    }

    /// <summary>
    /// Says how a WindowReference identifies a window: by position or by caption. Undefined (0)
    /// means neither is set.
    /// </summary>
    public enum WindowReferenceType
    {
        Undefined,
        Index,
        Caption,
        // The same three kinds as the terminal commands name them.
        None = Undefined,
        Number = Index,
        WINDOW_INDEX_REFERENCE = Index,
        Name = Caption,
    }
}

/*
 * Schedule entries share a command, a layout name and a window reference. Each subclass adds one
 * timing mode: a single date, a repeating interval in seconds, a monthly day and time, or a weekly
 * day and time. Every timing value is nullable and starts null, and none of them is range-checked
 * here. Clone is defined once in the base class and serves every subclass.
 */
namespace NorreTra.Common
{
    using System;
    using System.Runtime.Serialization;

    [Serializable]
    [DataContract]
    public class BaseScheduleItem : ICloneable
    {
        public BaseScheduleItem()
        {
            Command = null;
            LayoutName = null;
            WindowReference = null;
        }

        [DataMember(IsRequired = true)]
        public string Command { get; set; }

        [DataMember(IsRequired = true)]
        public string LayoutName { get; set; }

        [DataMember(IsRequired = true)]
        public WindowReference WindowReference { get; set; }

        public object Clone()
        {
            // MemberwiseClone keeps the runtime type, so cloning a WeeklyScheduleItem gives a
            // WeeklyScheduleItem with its subclass values copied. WindowReference is then cloned
            // separately so the copy does not share it, while strings are shared.
            BaseScheduleItem baseScheduleItem = (BaseScheduleItem)MemberwiseClone();
            if (this.WindowReference != null)
            {
                baseScheduleItem.WindowReference =
                    (WindowReference)this.WindowReference.Clone();
            }
            return baseScheduleItem;
        }
    }

    [Serializable]
    [DataContract]
    public class DateScheduleItem : BaseScheduleItem
    {
        public DateScheduleItem()
        {
            DateTime = null;
        }

        [DataMember(IsRequired = true)]
        public DateTime? DateTime { get; set; }
    }

    [Serializable]
    [DataContract]
    public class IntervalScheduleItem : BaseScheduleItem
    {
        public IntervalScheduleItem()
        {
            IntervalTimeInSeconds = null;
        }

        [DataMember(IsRequired = true)]
        public long? IntervalTimeInSeconds { get; set; }
    }

    [Serializable]
    [DataContract]
    public class MonthlyScheduleItem : BaseScheduleItem
    {
        [DataMember(IsRequired = true)]
        public int? DayOfMonth;

        public MonthlyScheduleItem()
        {
            Hour = null;
            Minute = null;
            DayOfMonth = null;
        }

        [DataMember(IsRequired = true)]
        public int? Hour { get; set; }

        [DataMember(IsRequired = true)]
        public int? Minute { get; set; }
    }

    [Serializable]
    [DataContract]
    public class WeeklyScheduleItem : BaseScheduleItem
    {
        public WeeklyScheduleItem()
        {
            Hour = null;
            Minute = null;
            DayOfWeek = null;
        }

        [DataMember(IsRequired = true)]
        public int? Hour { get; set; }

        [DataMember(IsRequired = true)]
        public int? Minute { get; set; }

        /// <summary>
        /// Uses System.DayOfWeek, where Sunday is 0; null means no day has been chosen.
        /// </summary>
        [DataMember(IsRequired = true)]
        public DayOfWeek? DayOfWeek { get; set; }
    }
}

using System;

namespace Brarovo.Data
{
    /// <summary>
    /// Время суток в минутах от полуночи.
    /// </summary>
    public class DayTime
    {
        public DayTime(int minutes)
        {
            Minutes = minutes;
        }

        public int Minutes { get; }

        public TimeSpan ToTimeSpan()
        {
            return TimeSpan.FromMinutes(Minutes);
        }

        /// <summary>
        /// Время в виде "чч:мм", как его показывают журналы и хэш запроса ограничений доставки.
        /// </summary>
        public override string ToString()
        {
            return ToTimeSpan().ToString(@"hh\:mm");
        }
    }
}

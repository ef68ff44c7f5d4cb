using System;

namespace Brarovo.Data
{
    public static class DateTimeUtils
    {
        /// <summary>
        /// Номер дня недели: понедельник 0, ..., воскресенье 6.
        /// </summary>
        public static int GetDayOfWeekNumber(DayOfWeek dayOfWeek)
        {
            return ((int)dayOfWeek + 6) % 7;
        }
    }
}

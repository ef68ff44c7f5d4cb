using System;

namespace Brarovo.Framework.Common.Currency
{
    public static class CurrencyHelper
    {
        /// <summary>
        /// Знаков после запятой в денежных суммах.
        /// </summary>
        public const int MoneyPrecision = 2;

        /// <summary>
        /// Округляет сумму до денежной точности.
        /// </summary>
        public static decimal MoneyPrecisionMoneyRound(decimal value)
        {
            return Math.Round(value, MoneyPrecision, MidpointRounding.AwayFromZero);
        }
    }
}

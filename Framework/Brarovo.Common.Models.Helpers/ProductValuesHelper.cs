using System;
using System.Globalization;

namespace Brarovo.Common.Models.Helpers
{
    /// <summary>
    /// Пищевая и энергетическая ценность продукта для печати.
    /// </summary>
    public static class ProductValuesHelper
    {
        /// <summary>
        /// Килоджоулей в килокалории.
        /// </summary>
        private const decimal KJoulesInKCal = 4.184m;

        public static decimal CalculateKJouleFromKCal(decimal kcal)
        {
            return kcal * KJoulesInKCal;
        }

        /// <summary>
        /// Граммы белков, жиров или углеводов по ГОСТ: от 10 г до целых, меньше — до десятых.
        /// </summary>
        public static string FormatMacrosByGOST(decimal amount)
        {
            return Math.Abs(amount) >= 10m
                ? Math.Round(amount, MidpointRounding.AwayFromZero).ToString("0", CultureInfo.CurrentCulture)
                : Math.Round(amount, 1, MidpointRounding.AwayFromZero).ToString("0.0", CultureInfo.CurrentCulture);
        }

        /// <summary>
        /// Энергетическая ценность по ГОСТ: до целых.
        /// </summary>
        public static string FormatEnergyByGOST(decimal energy)
        {
            return Math.Round(energy, MidpointRounding.AwayFromZero).ToString("0", CultureInfo.CurrentCulture);
        }
    }
}

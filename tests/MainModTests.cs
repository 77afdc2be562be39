/*
 * Calls MainMod's helpers directly, without the service. They cover reading database values as
 * int, decimal and DateTime; rounding halves away from zero; left padding; date and number text
 * for SQL; and the shared background-error dictionary. Calls that depend on culture run inside
 * InPortuguese, so they see a comma as the decimal separator.
 */
using System;
using System.Globalization;
using System.Threading;
using AldeRel;
using Xunit;

namespace Tests
{
    // The rules of MainMod that the jobs rest on: reading database values, rounding, formatting for SQL, background errors.
    public class MainModTests
    {
        // Runs a piece under a culture whose decimal separator is a comma, as on the ERP's servers.
        private static T InPortuguese<T>(Func<T> f)
        {
            // The finally block puts the old culture back even if f throws, so pt-PT does not stay
            // on the thread for later code.
            CultureInfo old = Thread.CurrentThread.CurrentCulture;
            Thread.CurrentThread.CurrentCulture = new CultureInfo("pt-PT");
            try { return f(); }
            finally { Thread.CurrentThread.CurrentCulture = old; }
        }

        /// <summary>
        /// Each row gives an input and its expected int and decimal; under pt-PT both 2,5 and 2.5
        /// read as decimal 2.5 and as int 2, and DBNull, null, empty and non-numeric text all give
        /// 0.
        /// </summary>
        public static TheoryData<object, int, decimal> Numbers = new TheoryData<object, int, decimal>
        {
            { DBNull.Value, 0, 0m },
            { null, 0, 0m },
            { "", 0, 0m },
            { "abc", 0, 0m },
            { "12", 12, 12m },
            { "2,5", 2, 2.5m },
            { "2.5", 2, 2.5m },
            { 7L, 7, 7m },
            { 3.25m, 3, 3.25m },
        };

        [Theory]
        [MemberData(nameof(Numbers))]
        public void drint_and_drdecimal_read_nulls_and_bad_text_as_zero_and_text_in_either_separator(object v, int i, decimal d)
        {
            Assert.Equal(i, InPortuguese(() => MainMod.drint(v)));
            Assert.Equal(d, InPortuguese(() => MainMod.drdecimal(v)));
        }

        /// <summary>
        /// Null, empty and unreadable text give DateTime.MinValue; a DateTime passes through
        /// unchanged, time included.
        /// </summary>
        public static TheoryData<object, DateTime> Dates = new TheoryData<object, DateTime>
        {
            { DBNull.Value, DateTime.MinValue },
            { "", DateTime.MinValue },
            { "not a date", DateTime.MinValue },
            { "2024-03-05", new DateTime(2024, 3, 5) },
            { "2024-03-05 10:11:12", new DateTime(2024, 3, 5, 10, 11, 12) },
            { new DateTime(2023, 12, 31, 23, 59, 0), new DateTime(2023, 12, 31, 23, 59, 0) },
        };

        [Theory]
        [MemberData(nameof(Dates))]
        public void drDateTime_reads_nulls_and_bad_text_as_MinValue(object v, DateTime expected)
        {
            Assert.Equal(expected, InPortuguese(() => MainMod.drDateTime(v)));
        }

        [Theory]
        [InlineData("2.345", 2, "2.35")]
        [InlineData("-2.345", 2, "-2.35")]
        [InlineData("2.344", 2, "2.34")]
        [InlineData("1.23456", 3, "1.235")]
        [InlineData("7.5", 0, "8")]
        [InlineData("7.5", -1, "8")]
        public void ArredondaVal_rounds_halves_away_from_zero(string v, int decimals, string expected)
        {
            // Both overloads must agree; -2.345 at 2 places gives -2.35, away from zero, where
            // banker's rounding would give -2.34, and a negative place count gives the same result
            // as 0, so 7.5 becomes 8.
            Assert.Equal(decimal.Parse(expected, CultureInfo.InvariantCulture), MainMod.ArredondaVal(decimal.Parse(v, CultureInfo.InvariantCulture), decimals));
            Assert.Equal(decimal.Parse(expected, CultureInfo.InvariantCulture), MainMod.ArredondaVal(decimal.Parse(v, CultureInfo.InvariantCulture), decimals, 1));
        }

        [Theory]
        [InlineData("7", 5, "0", "00007")]
        [InlineData("123456", 5, "0", "123456")]
        [InlineData("ab", 4, " ", "  ab")]
        public void Zerar_pads_on_the_left_and_never_cuts(string s, int width, string pad, string expected)
        {
            // Text already longer than the width, such as 123456 at width 5, comes back whole.
            Assert.Equal(expected, MainMod.Zerar(s, width, pad));
        }

        [Theory]
        [InlineData("", "")]
        [InlineData("   ", "")]
        [InlineData("2024-03-05 10:11:12", "2024-03-05")]
        [InlineData("not a date", "not a date")]
        public void PData_writes_dates_as_yyyy_MM_dd_and_keeps_what_is_no_date(string s, string expected)
        {
            // Blank or whitespace-only text gives empty, and the DateTime overload drops the time
            // of day.
            Assert.Equal(expected, InPortuguese(() => MainMod.PData(s)));
            Assert.Equal("2024-03-05", InPortuguese(() => MainMod.PData(new DateTime(2024, 3, 5, 23, 0, 0))));
        }

        [Theory]
        [InlineData("1234.5", 2, "1234.50")]
        [InlineData("-0.125", 2, "-0.13")]
        [InlineData("3", 0, "3")]
        public void FDNum1_with_AlteraSepValorParaPonto_gives_a_number_for_SQL_text(string v, int decimals, string expected)
        {
            // The pair turns -0.125 at 2 places into -0.13, rounded away from zero and written
            // with a dot even under pt-PT.
            Assert.Equal(expected, InPortuguese(() => MainMod.AlteraSepValorParaPonto(MainMod.FDNum1(decimal.Parse(v, CultureInfo.InvariantCulture), decimals))));
        }

        [Fact]
        public void AddPrepDbError_keeps_the_last_error_of_a_name()
        {
            // A fresh key per run keeps this entry apart from any others in the shared static
            // dictionary.
            string key = "w2f_mainmod_" + Guid.NewGuid().ToString("N");
            MainMod.AddPrepDbError(key, "exp_first");
            MainMod.AddPrepDbError(key, "exp_second");
            // Reads and cleans up under a lock on the dictionary itself, since other code shares
            // it.
            lock (MainMod.preparedb_erros)
            {
                Assert.Equal("exp_second", MainMod.preparedb_erros[key]);
                MainMod.preparedb_erros.Remove(key);
            }
        }
    }
}

/*
 * Splits a date range into consecutive calendar-month periods, the first starting at rangeFrom and
 * the last ending just before rangeTo.
 */
using System;
using System.Collections.Generic;

using CaldeDor.Date;

namespace CaldeDor.DynamoDb.Sdk.Shards
{
    public class MonthlyShardPeriodCalculator
    {
        public List<Period> GetRanges(DateTime rangeFrom, DateTime rangeTo)
        {
            var result = new List<Period>();

            var from = rangeFrom;
            var to = new DateTime(from.Year, from.Month, 1);
            do
            {
                // For example, Jan 15 to Mar 10 gives Jan 15–Feb 1, Feb 1–Mar 1 and Mar 1–Mar 10,
                // each ending 10 ticks early; the do-while always returns at least one period.
                to = to.AddMonths(1);
                to = to > rangeTo ? rangeTo : to;

                result.Add(new Period
                {
                    From = from,
                    To = to.AddTicks(-10)
                });

                from = to;

            } while (to < rangeTo);

            return result;
        }
    }
}

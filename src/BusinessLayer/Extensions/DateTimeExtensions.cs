/*
 * Drops the time of day and keeps the Kind: 2024-01-15 13:45 becomes 2024-01-15 00:00.
 */
using System;

namespace Sage.PL.FK.Api.BusinessLayer.Extensions
{
    public static class DateTimeExtensions
    {
        public static DateTime ToDateWithoutTime(this DateTime date) => date.Date;
    }
}

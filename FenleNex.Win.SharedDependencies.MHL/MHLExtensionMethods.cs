/*
 * Picks the date to report for a file's hashes from either a legacy Hash or a HashType. Falls back
 * to the manifest creation date when no date is set.
 */
using System;
using FenleNex.Win.SharedDependencies.MHL.Interfaces;
using FenleNex.Win.SharedDependencies.MHL.Legacy;

namespace FenleNex.Win.SharedDependencies.MHL
{
    static class MHLExtensionMethods
    {
        /// <summary>
        /// For a HashType, the latest hashdate among its present formats wins and absent formats
        /// are skipped. For any other type, returns false with hashDate left at MinValue.
        /// </summary>
        public static bool GetHashDate(this IHashType hashType, DateTime mlhCreationDate, out DateTime hashDate)
        {
            hashDate = DateTime.MinValue;

            if (hashType is Hash)
            {
                hashDate = ((Hash)hashType).HashDate > DateTime.MinValue ? ((Hash)hashType).HashDate : mlhCreationDate;
                return true;
            }

            if (hashType is HashType)
            {
                var ht = (HashType)hashType;
                var maxDate = DateTime.MinValue;

                maxDate = maxDate.MaxOf(ht.md5?.hashdate);
                maxDate = maxDate.MaxOf(ht.sha1?.hashdate);
                maxDate = maxDate.MaxOf(ht.c4?.hashdate);
                maxDate = maxDate.MaxOf(ht.xxh64?.hashdate);
                maxDate = maxDate.MaxOf(ht.xxh128?.hashdate);
                maxDate = maxDate.MaxOf(ht.xxh3?.hashdate);

                hashDate = maxDate > DateTime.MinValue ? maxDate : mlhCreationDate;
                return true;
            }

            return false;
        }

        /// <summary>
        /// Returns the later of the two dates, and a null dateTime leaves instance unchanged.
        /// Starting from MinValue with only an md5 date, the result is that md5 date.
        /// </summary>
        private static DateTime MaxOf(this DateTime instance, DateTime? dateTime)
        {
            if (dateTime.HasValue)
            {
                return instance < dateTime.Value ? dateTime.Value : instance;
            }

            return instance;
        }
    }
}

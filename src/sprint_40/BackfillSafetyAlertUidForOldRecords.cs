/*
 * Replaces GUID-shaped uid values in safety_alerts with readable codes of the form
 * ORG/SITE/CATEGORY/YY/NNNNN. Up loads every matching alert in creation order and builds each
 * row's prefix from its cleaned short codes and two-digit creation year. It then numbers the rows
 * per prefix with an in-memory counter and writes each uid back. All reads and writes use the
 * connection and transaction that FluentMigrator passes in.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using FluentMigrator;

namespace IncidentReporter.Migrations.Migrations.sprint_40
{
    [Migration(260419112205)]
    public class BackfillSafetyAlertUidForOldRecords : Migration
    {
        private const string Separator = "/";
        private const string DefaultOrganisationCode = "ORG";
        private const string DefaultSiteCode = "SITE";
        private const string DefaultCategoryCode = "GEN";
        /// <summary>
        /// D5 pads to at least five digits: serial 7 becomes 00007, while 123456 keeps all six
        /// digits.
        /// </summary>
        private const string SerialFormat = "D5";

        public override void Up()
        {
            Execute.WithConnection((connection, transaction) =>
            {
                // All rows are read into a list before any UPDATE runs, because the data reader
                // must be closed before another command runs on the same connection.
                var rows = GetRows(connection, transaction);
                // Counters start empty on each run, so the first alert of each prefix gets 00001
                // whatever uids already exist in the table. Example: short codes 'ab-1', NULL and
                // 'Fire' with a creation year ending in 23 give the prefix AB1/SITE/FIRE/23, and
                // the first uid is AB1/SITE/FIRE/23/00001.
                var counters = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);

                foreach (var row in rows)
                {
                    var prefix = BuildPrefix(row);

                    if (!counters.TryGetValue(prefix, out var serial))
                    {
                        serial = 0;
                    }

                    serial = serial + 1;
                    counters[prefix] = serial;

                    var uid = prefix + Separator + serial.ToString(SerialFormat);
                    UpdateUid(connection, transaction, row.Id, uid);
                }
            });
        }

        /// <summary>
        /// Down does nothing: the replaced GUID values are not kept anywhere, so rolling back
        /// leaves the generated uids in place.
        /// </summary>
        public override void Down()
        {
        }

        private static List<Row> GetRows(IDbConnection connection, IDbTransaction? transaction)
        {
            var rows = new List<Row>();

            using (var command = connection.CreateCommand())
            {
                command.Transaction = transaction;
                // Only uids made of exactly 36 hex digits or hyphens are picked, so alerts already
                // converted are skipped on a rerun. The inner joins drop alerts whose
                // organisation, site or category row is missing, so those uids stay unchanged.
                // Ordering by created_on and then id fixes which alert receives each serial.
                command.CommandText = @"
                SELECT
                    sa.id,
                    sa.created_on,
                    o.short_code AS organisation_short_code,
                    l.short_code AS site_short_code,
                    cc.short_code AS category_short_code
                FROM safety_alerts sa
                INNER JOIN organisations o
                    ON o.id = sa.organisation_id
                INNER JOIN incident_locations l
                    ON l.id = sa.site_id
                INNER JOIN category_configurations cc
                    ON cc.id = sa.category_id
                WHERE sa.uid REGEXP '^[0-9a-fA-F-]{36}$'
                ORDER BY
                    sa.created_on,
                    sa.id;";

                using var reader = command.ExecuteReader();

                while (reader.Read())
                {
                    rows.Add(MapRow(reader));
                }
            }

            return rows;
        }

        private static Row MapRow(IDataReader reader)
        {
            var row = new Row();
            // Convert.ToInt32 and Convert.ToDateTime throw on DBNull, so id and created_on must be
            // non-null for every selected row.
            row.Id = Convert.ToInt32(reader["id"]);
            row.CreatedOn = Convert.ToDateTime(reader["created_on"]);
            row.OrganisationShortCode = GetNullableString(reader, "organisation_short_code");
            row.SiteShortCode = GetNullableString(reader, "site_short_code");
            row.CategoryShortCode = GetNullableString(reader, "category_short_code");
            return row;
        }

        private static string? GetNullableString(IDataReader reader, string columnName)
        {
            var value = reader[columnName];

            if (value == DBNull.Value)
            {
                return null;
            }

            return value.ToString();
        }

        private static string BuildPrefix(Row row)
        {
            return string.Join(
                Separator,
                Clean(row.OrganisationShortCode, DefaultOrganisationCode),
                Clean(row.SiteShortCode, DefaultSiteCode),
                Clean(row.CategoryShortCode, DefaultCategoryCode),
                row.CreatedOn.ToString("yy"));
        }

        private static void UpdateUid(IDbConnection connection, IDbTransaction? transaction, int id, string uid)
        {
            using (var command = connection.CreateCommand())
            {
                command.Transaction = transaction;
                command.CommandText = @"
                UPDATE safety_alerts
                SET uid = @uid
                WHERE id = @id;";

                var uidParameter = command.CreateParameter();
                uidParameter.ParameterName = "@uid";
                uidParameter.Value = uid;
                command.Parameters.Add(uidParameter);

                var idParameter = command.CreateParameter();
                idParameter.ParameterName = "@id";
                idParameter.Value = id;
                command.Parameters.Add(idParameter);

                command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Uppercases the value and keeps only letters and digits, which also strips any '/' that
        /// would otherwise add extra segments to the uid. A null or blank value, or one made only
        /// of symbols such as '-/', falls back to the given default code.
        /// </summary>
        private static string Clean(string? value, string fallback)
        {
            if (string.IsNullOrWhiteSpace(value))
            {
                return fallback;
            }

            var cleaned = new string(
                value
                    .ToUpperInvariant()
                    .Where(char.IsLetterOrDigit)
                    .ToArray());

            if (string.IsNullOrWhiteSpace(cleaned))
            {
                return fallback;
            }

            return cleaned;
        }

        private sealed class Row
        {
            public int Id { get; set; }

            public DateTime CreatedOn { get; set; }

            public string? OrganisationShortCode { get; set; }

            public string? SiteShortCode { get; set; }

            public string? CategoryShortCode { get; set; }
        }
    }
}

using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace IncidentReporter.Migrations.Migrations.sprint_64;

/// <summary>
/// Brings an organisation's audit dates back in line with the rest of the application.
/// 
/// An audit has two places that hold its start and end dates: the `audits_v2.start_date` and
/// `end_date` columns, and the start and end date checks in the audit's checks record.
/// 
/// A date check that holds a date sets the column. A date check that is empty, or missing while
/// the audit's category has one, is filled from the column. A check that is not JSON, or a value
/// that is not a date, is left as it is.
/// 
/// The columns are UTC instants. A date check's value is read and written as the date and time in
/// the organisation's time zone, following the time zone's rules rather than a fixed offset. A
/// date-only check means the start of its day for the start date and the last second of its day
/// for the end date.
/// </summary>
internal static class AuditDatesReconciler
{
    private const int ActiveStatus = 1;
    private const string OrgIdParameter = "@OrgId";

    /// <summary>
    /// How a date is written into a checks record.
    /// </summary>
    private const string DayFormat = "dd-MMM-yyyy";

    private const string MomentFormat = "yyyy-MM-dd'T'HH:mm:ss";

    /// <summary>
    /// The labels a start or an end date check can carry.
    /// </summary>
    private static readonly string[] StartCheckNames = new[]
    {
        "Audit Start Date",
        "Start Date",
        "From Date",
        "Audit From Date",
        "Start Time",
        "From Date and Time",
        "Start Date and Time",
    };

    private static readonly string[] EndCheckNames = new[]
    {
        "Audit End Date",
        "End Date",
        "To Date",
        "Audit To Date",
        "End Time",
        "To Date and Time",
        "End Date and Time",
    };

    public static void Reconcile(IDbConnection connection, IDbTransaction transaction, int organisationId)
    {
        if (!OrganisationExists(connection, transaction, organisationId))
        {
            Console.WriteLine($"Org {organisationId} not found, nothing to reconcile.");
            return;
        }

        var timeZone = ReadTimeZone(connection, transaction, organisationId);
        var audits = ReadAudits(connection, transaction, organisationId);
        var categories = new Dictionary<int, CategoryChecks>();
        var columnsFilled = 0;
        var checksFilled = 0;
        var unchanged = 0;

        foreach (var audit in audits)
        {
            // Category checks are read once per category and cached for the rest of the run.
            if (!categories.TryGetValue(audit.CategoryId, out var category))
            {
                category = ReadCategoryChecks(connection, transaction, organisationId, audit.CategoryId);
                categories[audit.CategoryId] = category;
            }

            var outcome = ReconcileAudit(audit, category, timeZone);

            if (outcome.ColumnsChanged)
            {
                // Both columns are written together, including a side that did not change.
                UpdateDates(connection, transaction, organisationId, audit.Id, outcome.StartDate, outcome.EndDate);
                columnsFilled++;
            }

            if (outcome.Checks != null)
            {
                UpdateChecks(connection, transaction, organisationId, audit.Id, audit.ChecksJson!, outcome.Checks);
                checksFilled++;
            }

            // Later checks rows of the same audit are settled against the columns as just written.
            foreach (var row in audits.Where(a => a.Id == audit.Id))
            {
                row.StartDate = outcome.StartDate;
                row.EndDate = outcome.EndDate;
            }

            // An audit counts as unchanged only when neither its columns nor its checks were
            // written; an audit that gets both is counted in both totals.
            if (!outcome.ColumnsChanged && outcome.Checks == null)
            {
                unchanged++;
            }
        }

        Console.WriteLine($"Org {organisationId}: {audits.Count} audits, {columnsFilled} got date columns from their checks, {checksFilled} got date checks from their columns, {unchanged} unchanged.");
    }

    private static Outcome ReconcileAudit(AuditRow audit, CategoryChecks category, TimeZoneInfo timeZone)
    {
        var outcome = new Outcome
        {
            StartDate = audit.StartDate,
            EndDate = audit.EndDate,
        };

        var root = ParseRoot(audit.ChecksJson);
        var sections = root?["Sections"] as JArray;
        if (root == null || sections == null)
        {
            Console.WriteLine($"Audit {audit.Id}: the checks are missing or not JSON, left as it is.");
            return outcome;
        }

        var start = ReconcileSide(new SideInput(audit.Id, "start", StartCheckNames, audit.StartDate, false), sections, category.Start, timeZone);
        var end = ReconcileSide(new SideInput(audit.Id, "end", EndCheckNames, audit.EndDate, true), sections, category.End, timeZone);
        outcome.StartDate = start.Column;
        outcome.EndDate = end.Column;
        // Compares the result with the values read; a check that only restates the same instant
        // leaves the columns untouched and is counted unchanged.
        outcome.ColumnsChanged =
            start.Column != audit.StartDate ||
            end.Column != audit.EndDate;
        // The whole parsed root is written back, so a change to either side rewrites the entire
        // checks record once for the audit.
        outcome.Checks = start.CheckChanged || end.CheckChanged ? root : null;
        return outcome;
    }

    /// <summary>
    /// Settles one side of an audit, and returns it with the column that was in hand when there
    /// was nothing to settle it against.
    /// </summary>
    private static Side ReconcileSide(SideInput input, JArray sections, CategoryCheck? definition, TimeZoneInfo timeZone)
    {
        var existing = FindDateCheck(sections, input.Names);
        if (existing == null)
        {
            return AddMissingCheck(input, sections, definition, timeZone);
        }

        var raw = existing["Value"]?.ToString();
        if (string.IsNullOrWhiteSpace(raw))
        {
            return FillEmptyCheck(input, existing, timeZone);
        }

        // A check that holds a date always wins over the column, even when the column already has
        // a value.
        var fromCheck = ToUtc(raw, IsDay(existing), timeZone, input.EndOfDay);
        if (fromCheck.HasValue)
        {
            return new Side { Column = fromCheck.Value, CheckChanged = false };
        }

        Console.WriteLine($"Audit {input.AuditId}: the {input.Name} date check holds '{raw}', which is not a date, left as it is.");
        return new Side { Column = input.Column };
    }

    /// <summary>
    /// Writes the stored date into a date check that has no value, as the date or the date and
    /// time in the organisation's time zone.
    /// </summary>
    private static Side FillEmptyCheck(SideInput input, JObject check, TimeZoneInfo timeZone)
    {
        // Neither side has a value; the check stays empty and the column stays null.
        if (!input.Column.HasValue)
        {
            return new Side { Column = input.Column };
        }

        check["Value"] = Format(input.Column.Value, IsDay(check), timeZone);
        return new Side { Column = input.Column, CheckChanged = true };
    }

    /// <summary>
    /// Adds to the audit a check this audit's category has but the audit does not, taken from the
    /// category unchanged apart from the value, into the section the category has it in.
    /// </summary>
    private static Side AddMissingCheck(SideInput input, JArray sections, CategoryCheck? definition, TimeZoneInfo timeZone)
    {
        // With no column value there is nothing to put in the check, so no check is added.
        if (!input.Column.HasValue)
        {
            return new Side { Column = input.Column };
        }

        var problem = FindProblem(sections, definition);
        // definition is checked again only so the compiler knows it is not null below; FindProblem
        // already returns a reason when it is.
        if (problem != null || definition == null)
        {
            Console.WriteLine($"Audit {input.AuditId}: {input.Name} date check not added, {problem}.");
            return new Side { Column = input.Column };
        }

        // The category's check is cloned so that filling the value never alters the cached
        // definition shared by later audits of the same category.
        var added = (JObject)((JToken)definition.Definition).DeepClone();
        added["Value"] = Format(input.Column.Value, definition.IsDayCheck, timeZone);
        // FindProblem has already confirmed this section exists in the audit.
        FindSection(sections, definition.SectionId)!.Add(added);
        return new Side { Column = input.Column, CheckChanged = true };
    }

    /// <summary>
    /// Names why a check for one side of an audit cannot be added, or returns no reason when it
    /// can. A check that cannot be added is left out of the audit rather than created half made.
    /// </summary>
    private static string? FindProblem(JArray sections, CategoryCheck? definition)
    {
        if (definition == null)
        {
            return "its category has no such check";
        }

        if (FindSection(sections, definition.SectionId) == null)
        {
            return $"section {definition.SectionId} is not in the audit";
        }

        // A check is not added when its id is already taken anywhere in the audit, so ids stay
        // unique across all sections; the comparison ignores case.
        if (IdIsUsed(sections, definition.CheckId))
        {
            return $"check id {definition.CheckId} is already used in the audit";
        }

        return null;
    }

    private static string Format(DateTime column, bool isDay, TimeZoneInfo timeZone)
    {
        // The columns come back from the reader with no kind, so they are marked as UTC before
        // conversion; otherwise ConvertTimeFromUtc would reject a Local value or treat its kind
        // wrongly.
        var local = TimeZoneInfo.ConvertTimeFromUtc(DateTime.SpecifyKind(column, DateTimeKind.Utc), timeZone);
        return local.ToString(isDay ? DayFormat : MomentFormat, CultureInfo.InvariantCulture);
    }

    /// <summary>
    /// Reads a check's value as UTC, or returns nothing when it is not a date at all. A value
    /// without an offset is taken as the organisation's time zone's wall clock.
    /// </summary>
    private static DateTime? ToUtc(string value, bool isDay, TimeZoneInfo timeZone, bool endOfDay)
    {
        // RoundtripKind keeps an offset or Z in the value as a Local or Utc kind and leaves a bare
        // date Unspecified; the branch below depends on that difference.
        if (!DateTime.TryParse(value, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind, out var read))
        {
            return null;
        }

        DateTime localDay;
        DateTime utc;
        if (read.Kind == DateTimeKind.Unspecified)
        {
            // A value with no offset is already the organisation's wall clock, so its date is the
            // local day as written.
            localDay = read;
            utc = LocalToUtc(read, timeZone);
        }
        else
        {
            // A value with an offset or a Z names an instant; its local day is found by converting
            // that instant into the organisation's time zone, which may fall on a different date
            // than the one written.
            utc = read.ToUniversalTime();
            localDay = TimeZoneInfo.ConvertTimeFromUtc(utc, timeZone);
        }

        if (!isDay)
        {
            // A date-time check keeps its own time, cut to whole seconds so it matches what Format
            // writes back and the MomentFormat has no fraction; the result is left Unspecified
            // like the columns read from the database.
            return new DateTime(utc.Ticks - utc.Ticks % TimeSpan.TicksPerSecond, DateTimeKind.Unspecified);
        }

        var day = DateTime.SpecifyKind(localDay.Date, DateTimeKind.Unspecified);
        // A date-only check names a whole local day. The start side takes its first moment and the
        // end side its last second; for example 12-May-2026 as an end date becomes 12-May-2026
        // 23:59:59 on the organisation's wall clock, then that is turned into UTC.
        return LocalToUtc(endOfDay ? day.AddDays(1).AddSeconds(-1) : day, timeZone);
    }

    /// <summary>
    /// Maps a wall clock time back to the instant it names, moving a time that a clock change
    /// skips an hour on.
    /// </summary>
    private static DateTime LocalToUtc(DateTime local, TimeZoneInfo timeZone)
    {
        var wallClock = DateTime.SpecifyKind(local, DateTimeKind.Unspecified);
        // A wall clock time that a forward clock change skips does not exist, and ConvertTimeToUtc
        // throws on it. Moving it an hour on lands it past the gap; for example 02:30 on a night
        // clocks go from 02:00 to 03:00 becomes 03:30. An ambiguous time in a backward change is
        // left to ConvertTimeToUtc.
        if (timeZone.IsInvalidTime(wallClock))
        {
            wallClock = wallClock.AddHours(1);
        }

        return DateTime.SpecifyKind(TimeZoneInfo.ConvertTimeToUtc(wallClock, timeZone), DateTimeKind.Unspecified);
    }

    private static JArray? FindSection(JArray sections, string sectionId)
    {
        foreach (var section in sections.OfType<JObject>())
        {
            if (string.Equals(section["SectionId"]?.ToString() ?? string.Empty, sectionId, StringComparison.Ordinal))
            {
                return section["Checks"] as JArray;
            }
        }

        return null;
    }

    private static bool IdIsUsed(JArray sections, string checkId)
    {
        return AllChecks(sections).Any(check => string.Equals(check["Id"]?.ToString(), checkId, StringComparison.OrdinalIgnoreCase));
    }

    private static IEnumerable<JObject> AllChecks(JArray sections)
    {
        return sections
            .OfType<JObject>()
            .Select(section => section["Checks"] as JArray)
            .Where(checks => checks != null)
            .SelectMany(checks => checks!.OfType<JObject>());
    }

    /// <summary>
    /// Finds the first date check in the audit whose label is one of the given names.
    /// </summary>
    private static JObject? FindDateCheck(JArray sections, string[] names)
    {
        var wanted = new HashSet<string>(names.Select(n => n.Trim()), StringComparer.OrdinalIgnoreCase);
        // Only the first matching check across all sections is used; any later check with one of
        // the same labels is left alone.
        return AllChecks(sections).FirstOrDefault(check => IsDateCheckNamed(check, wanted));
    }

    private static bool IsDateCheckNamed(JObject check, HashSet<string> wantedLabels)
    {
        var type = check["Type"]?.ToString() ?? string.Empty;
        var isDateCheck = string.Equals(type, "date", StringComparison.OrdinalIgnoreCase) ||
            string.Equals(type, "date-time", StringComparison.OrdinalIgnoreCase);
        // A label matches only on a date or date-time check, compared without case after trimming.
        return isDateCheck && wantedLabels.Contains((check["Check"]?.ToString() ?? string.Empty).Trim());
    }

    private static bool IsDay(JObject check)
    {
        return string.Equals(check["Type"]?.ToString(), "date", StringComparison.OrdinalIgnoreCase);
    }

    private static JObject? ParseRoot(string? json)
    {
        if (string.IsNullOrWhiteSpace(json))
        {
            return null;
        }

        try
        {
            using var reader = new JsonTextReader(new System.IO.StringReader(json))
            {
                DateParseHandling = DateParseHandling.None,
                FloatParseHandling = FloatParseHandling.Decimal,
            };
            var token = JToken.Load(reader);
            // Reading once more after the token makes trailing content after the root raise a
            // JsonException, so such text counts as not JSON.
            reader.Read();
            // A root that is valid JSON but not an object, such as an array, is treated like
            // unreadable checks.
            return token as JObject;
        }
        catch (JsonException)
        {
            return null;
        }
    }

    private static bool OrganisationExists(IDbConnection connection, IDbTransaction transaction, int organisationId)
    {
        using var command = connection.CreateCommand();
        command.Transaction = transaction;
        command.CommandText = "SELECT COUNT(*) FROM organisations WHERE id = @OrgId";
        AddParameter(command, OrgIdParameter, organisationId);
        return Convert.ToInt64(command.ExecuteScalar()) > 0;
    }

    private static TimeZoneInfo ReadTimeZone(IDbConnection connection, IDbTransaction transaction, int organisationId)
    {
        using var command = connection.CreateCommand();
        command.Transaction = transaction;
        command.CommandText = @"
                SELECT t.timezone_code
                FROM organisations o
                INNER JOIN timezones t ON t.id = o.timezone_id
                WHERE o.id = @OrgId";
        AddParameter(command, OrgIdParameter, organisationId);
        var zone = command.ExecuteScalar() as string;
        if (string.IsNullOrWhiteSpace(zone))
        {
            // Running without a time zone would misplace every date, so the whole run stops
            // instead.
            throw new InvalidOperationException($"Organisation {organisationId} has no time zone.");
        }

        try
        {
            return TimeZoneInfo.FindSystemTimeZoneById(zone);
        }
        catch (TimeZoneNotFoundException)
        {
            // A Windows time zone id that the system does not know, as on Linux, is tried again as
            // its IANA equivalent; otherwise the original error is rethrown.
            if (TimeZoneInfo.TryConvertWindowsIdToIanaId(zone, out var iana) && iana != null)
            {
                return TimeZoneInfo.FindSystemTimeZoneById(iana);
            }

            throw;
        }
    }

    private static CategoryChecks ReadCategoryChecks(IDbConnection connection, IDbTransaction transaction, int organisationId, int categoryId)
    {
        using var command = connection.CreateCommand();
        command.Transaction = transaction;
        command.CommandText = @"
                SELECT configuration
                FROM category_configurations
                WHERE id = @Id AND organisation_id = @OrgId";
        AddParameter(command, "@Id", categoryId);
        AddParameter(command, OrgIdParameter, organisationId);
        var root = ParseRoot(command.ExecuteScalar() as string);
        var sections = root?["Sections"] as JArray;
        // A category whose configuration is missing or has no sections gives neither side a
        // definition, so missing checks are never added for it.
        return sections == null
            ? new CategoryChecks()
            : new CategoryChecks
            {
                Start = FindCategoryCheck(sections, StartCheckNames),
                End = FindCategoryCheck(sections, EndCheckNames),
            };
    }

    /// <summary>
    /// Finds the check a category uses for one side of an audit, and which section it is in.
    /// </summary>
    private static CategoryCheck? FindCategoryCheck(JArray sections, string[] names)
    {
        var wanted = new HashSet<string>(names.Select(n => n.Trim()), StringComparer.OrdinalIgnoreCase);
        foreach (var section in sections.OfType<JObject>())
        {
            var checks = section["Checks"] as JArray;
            var check = checks?.OfType<JObject>().FirstOrDefault(c => IsDateCheckNamed(c, wanted));
            if (check != null)
            {
                return new CategoryCheck
                {
                    SectionId = section["SectionId"]?.ToString() ?? string.Empty,
                    CheckId = check["Id"]?.ToString() ?? string.Empty,
                    IsDayCheck = IsDay(check),
                    Definition = check,
                };
            }
        }

        return null;
    }

    private static List<AuditRow> ReadAudits(IDbConnection connection, IDbTransaction transaction, int organisationId)
    {
        var audits = new List<AuditRow>();
        using var command = connection.CreateCommand();
        command.Transaction = transaction;
        // Only active audits that have an active checks row are reconciled; an audit with several
        // active checks rows appears once for each.
        command.CommandText = @"
                SELECT a.id, a.category_id, a.start_date, a.end_date, ac.checks
                FROM audits_v2 a
                INNER JOIN audit_checks_v2 ac
                    ON ac.audit_id = a.id
                    AND ac.organisation_id = a.organisation_id
                    AND ac.status = @Active
                WHERE a.organisation_id = @OrgId
                  AND a.status = @Active
                ORDER BY a.id";
        AddParameter(command, OrgIdParameter, organisationId);
        AddParameter(command, "@Active", ActiveStatus);
        using var reader = command.ExecuteReader();
        while (reader.Read())
        {
            audits.Add(new AuditRow
            {
                Id = Convert.ToInt32(reader["id"]),
                CategoryId = Convert.ToInt32(reader["category_id"]),
                StartDate = reader["start_date"] == DBNull.Value ? null : Convert.ToDateTime(reader["start_date"]),
                EndDate = reader["end_date"] == DBNull.Value ? null : Convert.ToDateTime(reader["end_date"]),
                ChecksJson = reader["checks"] == DBNull.Value ? null : Convert.ToString(reader["checks"]),
            });
        }

        return audits;
    }

    private static void UpdateDates(IDbConnection connection, IDbTransaction transaction, int organisationId, int auditId, DateTime? startDate, DateTime? endDate)
    {
        using var command = connection.CreateCommand();
        command.Transaction = transaction;
        command.CommandText = @"
                UPDATE audits_v2
                SET start_date = @StartDate,
                    end_date = @EndDate
                WHERE id = @Id
                  AND organisation_id = @OrgId";
        AddParameter(command, "@StartDate", startDate.HasValue ? (object)startDate.Value : DBNull.Value);
        AddParameter(command, "@EndDate", endDate.HasValue ? (object)endDate.Value : DBNull.Value);
        AddParameter(command, "@Id", auditId);
        AddParameter(command, OrgIdParameter, organisationId);
        command.ExecuteNonQuery();
    }

    private static void UpdateChecks(IDbConnection connection, IDbTransaction transaction, int organisationId, int auditId, string previousChecks, JObject checks)
    {
        using var command = connection.CreateCommand();
        command.Transaction = transaction;
        // Only the active checks row that still holds the record that was read is rewritten.
        command.CommandText = @"
                UPDATE audit_checks_v2
                SET checks = @Checks
                WHERE audit_id = @AuditId
                  AND organisation_id = @OrgId
                  AND status = @Active
                  AND checks = @PreviousChecks";
        AddParameter(command, "@Checks", checks.ToString(Formatting.None));
        AddParameter(command, "@AuditId", auditId);
        AddParameter(command, OrgIdParameter, organisationId);
        AddParameter(command, "@Active", ActiveStatus);
        AddParameter(command, "@PreviousChecks", previousChecks);
        command.ExecuteNonQuery();
    }

    private static void AddParameter(IDbCommand command, string name, object value)
    {
        var parameter = command.CreateParameter();
        parameter.ParameterName = name;
        parameter.Value = value;
        command.Parameters.Add(parameter);
    }

    private sealed class AuditRow
    {
        public int Id { get; set; }
        public int CategoryId { get; set; }
        public DateTime? StartDate { get; set; }
        public DateTime? EndDate { get; set; }
        public string? ChecksJson { get; set; }
    }

    private sealed class CategoryChecks
    {
        public CategoryCheck? Start { get; set; }
        public CategoryCheck? End { get; set; }
    }

    private sealed class CategoryCheck
    {
        public string SectionId { get; set; } = string.Empty;
        public string CheckId { get; set; } = string.Empty;
        public bool IsDayCheck { get; set; }
        public JObject Definition { get; set; } = new();
    }

    private sealed class SideInput
    {
        public SideInput(int auditId, string name, string[] names, DateTime? column, bool endOfDay)
        {
            AuditId = auditId;
            Name = name;
            Names = names;
            Column = column;
            EndOfDay = endOfDay;
        }

        public int AuditId { get; }
        public string Name { get; }
        public string[] Names { get; }
        public DateTime? Column { get; }
        public bool EndOfDay { get; }
    }

    private sealed class Side
    {
        public DateTime? Column { get; set; }
        public bool CheckChanged { get; set; }
    }

    private sealed class Outcome
    {
        public DateTime? StartDate { get; set; }
        public DateTime? EndDate { get; set; }
        public bool ColumnsChanged { get; set; }
        public JObject? Checks { get; set; }
    }
}

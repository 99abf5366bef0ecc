/*
 * Drops attendance.inside_geofence and adds geofence_config in its place, and Down does the
 * reverse. Every step checks for its column first, so a partly applied run can be repeated. Values
 * in the dropped column are copied nowhere, so Up discards them and Down brings the old column
 * back with NULL in every row.
 */
using FluentMigrator;

namespace IncidentReporter.Migrations.Migrations.sprint_61
{
    // Replaces the single TRUE/FALSE inside_geofence flag on attendance with a
    // nullable geofence_config text column carrying the geofence definition.
    [Migration(261016150000)]
    public class ReplaceInsideGeofenceWithGeofenceConfig : Migration
    {
        private const string TableName = "attendance";
        private const string OldColumnName = "inside_geofence";
        private const string NewColumnName = "geofence_config";

        public override void Up()
        {
            // Removing the old column and adding the new one are independent checks, so either
            // step can be skipped without affecting the other.
            if (Schema.Table(TableName).Column(OldColumnName).Exists())
            {
                Delete.Column(OldColumnName).FromTable(TableName);
            }

            if (!Schema.Table(TableName).Column(NewColumnName).Exists())
            {
                Alter.Table(TableName)
                    .AddColumn(NewColumnName)
                        .AsCustom("LONGTEXT")
                        .Nullable()
                        .WithDefaultValue(null);
            }
        }

        public override void Down()
        {
            if (Schema.Table(TableName).Column(NewColumnName).Exists())
            {
                Delete.Column(NewColumnName).FromTable(TableName);
            }

            // The restored column matches the definition AddInsideGeofenceToAttendance used:
            // TINYINT(1), nullable, default NULL.
            if (!Schema.Table(TableName).Column(OldColumnName).Exists())
            {
                Alter.Table(TableName)
                    .AddColumn(OldColumnName)
                        .AsCustom("TINYINT(1)")
                        .Nullable()
                        .WithDefaultValue(null);
            }
        }
    }
}

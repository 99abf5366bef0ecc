/*
 * Adds ptw_version to permit_to_work as a non-null unsigned integer with a default of 1, which
 * fills every existing row with 1. Up and Down both check whether the column exists first, so
 * running either again does nothing.
 */
using FluentMigrator;

namespace IncidentReporter.Migrations.Migrations.sprint_60;

/// <summary>
/// Adds a PTW workflow version pin column.
/// Existing rows default to 1.
///
/// Forward : 261013100000
/// </summary>
[Migration(261013100000)]
public class AddPtwVersion : Migration
{
    private const string TableName = "permit_to_work";
    private const string ColumnName = "ptw_version";

    public override void Up()
    {
        if (!Schema.Table(TableName).Column(ColumnName).Exists())
        {
            Alter.Table(TableName)
                .AddColumn(ColumnName)
                .AsCustom("INT UNSIGNED")
                .NotNullable()
                .WithDefaultValue(1);
        }
    }

    public override void Down()
    {
        if (Schema.Table(TableName).Column(ColumnName).Exists())
        {
            Delete.Column(ColumnName).FromTable(TableName);
        }
    }
}

/*
 * Adds nullable position and label columns to plant_kpi_master_lookup, indexes position, then
 * fills both columns for known KPIs. Up works in three steps whose order matters. It adds the
 * columns, then adds '(Day)' or '(Night)' suffixes to some descriptions, then sets positions 1 to
 * 32 under four labels by exact description match. Step 3 matches the renamed text, so it finds
 * those rows only after step 2 has run. Rows whose description matches none of the listed strings
 * keep NULL in both columns. Every row that shares a listed description gets the same position.
 * Down removes only the index and the two columns.
 */
using FluentMigrator;
using System;

namespace IncidentReporter.Migrations.Migrations.sprint_38
{
    /// <summary>
    /// FluentMigrator applies migrations in ascending order of this version number and records each
    /// version once, so the number must stay unique among the project's migrations.
    /// </summary>
    [Migration(260326161500)]
    public class AddPositionAndLabelToPlantKpiMasterLookup : Migration
    {
        /// <summary>
        /// Renames use exact equality, not LIKE, so 'Manhours' and 'Manhours Inhouse' are separate
        /// matches and the order of the updates cannot cross-rename rows. Worked case: a row
        /// described 'Hot Work' becomes 'Hot Work (Day)' in step 2, then gets position 27 and label
        /// 'Permit to Work' in step 3. Plain 'Manpower' and 'Manhours' become the night entries at
        /// positions 5 and 6. SQL_SAFE_UPDATES is turned off because MySQL safe-update mode rejects
        /// UPDATEs whose WHERE has no key column. Each batch sets it to 1 at its end, whatever the
        /// session held before.
        /// </summary>
        public override void Up()
        {
            // =========================
            // STEP 1: Add new columns
            // =========================
            Alter.Table("plant_kpi_master_lookup")
                 .AddColumn("position").AsInt32().Nullable()
                 .AddColumn("label").AsString(100).Nullable();

            // Optional index for ordering
            Create.Index("idx_plant_kpi_master_lookup_position")
                  .OnTable("plant_kpi_master_lookup")
                  .OnColumn("position").Ascending();

            // =========================
            // STEP 2: UPDATE DESCRIPTIONS WHERE NEEDED (before assigning positions)
            // =========================
            Execute.Sql(@"
            SET SQL_SAFE_UPDATES = 0;

            UPDATE plant_kpi_master_lookup SET description = 'Manpower Inhouse (Day)' WHERE description = 'Manpower Inhouse';
            UPDATE plant_kpi_master_lookup SET description = 'Manhours Inhouse (Day)' WHERE description = 'Manhours Inhouse';
            UPDATE plant_kpi_master_lookup SET description = 'Manpower Vendors (Day)' WHERE description = 'Manpower Vendors';
            UPDATE plant_kpi_master_lookup SET description = 'Manhours Vendors (Day)' WHERE description = 'Manhours Vendors';

            UPDATE plant_kpi_master_lookup SET description = 'Manhours (Night)' WHERE description = 'Manhours';
            UPDATE plant_kpi_master_lookup SET description = 'Manpower (Night)' WHERE description = 'Manpower';

            UPDATE plant_kpi_master_lookup SET description = 'General Work (Day)' WHERE description = 'General Work';
            UPDATE plant_kpi_master_lookup SET description = 'Hot Work (Day)' WHERE description = 'Hot Work';
            UPDATE plant_kpi_master_lookup SET description = 'Height Work (Day)' WHERE description = 'Height Work';
            UPDATE plant_kpi_master_lookup SET description = 'Confined Space Work (Day)' WHERE description = 'Confined Space Work';

            SET SQL_SAFE_UPDATES = 1;
        ");

            // =========================
            // STEP 3: Assign position and label BASED ON new/original descriptions
            // =========================
            Execute.Sql(@"
            SET SQL_SAFE_UPDATES = 0;

            
            -- MANHOURS
            
            UPDATE plant_kpi_master_lookup SET position = 1, label = 'Manhours' WHERE description = 'Manpower Inhouse (Day)';
            UPDATE plant_kpi_master_lookup SET position = 2, label = 'Manhours' WHERE description = 'Manhours Inhouse (Day)';
            UPDATE plant_kpi_master_lookup SET position = 3, label = 'Manhours' WHERE description = 'Manpower Vendors (Day)';
            UPDATE plant_kpi_master_lookup SET position = 4, label = 'Manhours' WHERE description = 'Manhours Vendors (Day)';
            UPDATE plant_kpi_master_lookup SET position = 5, label = 'Manhours' WHERE description = 'Manpower (Night)';
            UPDATE plant_kpi_master_lookup SET position = 6, label = 'Manhours' WHERE description = 'Manhours (Night)';

            
            -- LEADING KPIs
            
            UPDATE plant_kpi_master_lookup SET position = 7, label = 'LEADING KPIs' WHERE description = 'Near Miss Incident';
            UPDATE plant_kpi_master_lookup SET position = 8, label = 'LEADING KPIs' WHERE description = 'EHS Induction attendance';
            UPDATE plant_kpi_master_lookup SET position = 9, label = 'LEADING KPIs' WHERE description = 'SWMS Prepared';
            UPDATE plant_kpi_master_lookup SET position = 10, label = 'LEADING KPIs' WHERE description = 'SWMS compliance checked';
            UPDATE plant_kpi_master_lookup SET position = 11, label = 'LEADING KPIs' WHERE description = 'Licenses checked';
            UPDATE plant_kpi_master_lookup SET position = 12, label = 'LEADING KPIs' WHERE description = 'EHS trainings';
            UPDATE plant_kpi_master_lookup SET position = 13, label = 'LEADING KPIs' WHERE description = 'EHS training attendance';
            UPDATE plant_kpi_master_lookup SET position = 14, label = 'LEADING KPIs' WHERE description = 'Toolbox talks';
            UPDATE plant_kpi_master_lookup SET position = 15, label = 'LEADING KPIs' WHERE description = 'Toolbox talks attendance';
            UPDATE plant_kpi_master_lookup SET position = 16, label = 'LEADING KPIs' WHERE description = 'EHS Observations';
            UPDATE plant_kpi_master_lookup SET position = 17, label = 'LEADING KPIs' WHERE description = 'Equipment Inspections (Daily)';
            UPDATE plant_kpi_master_lookup SET position = 18, label = 'LEADING KPIs' WHERE description = 'EHS NCR';
            UPDATE plant_kpi_master_lookup SET position = 19, label = 'LEADING KPIs' WHERE description = 'Penalties';

            
            -- LAGGING KPIs
            
            UPDATE plant_kpi_master_lookup SET position = 20, label = 'LAGGING KPIs' WHERE description = 'First aid treatment injuries';
            UPDATE plant_kpi_master_lookup SET position = 21, label = 'LAGGING KPIs' WHERE description = 'Medical treatment injuries';
            UPDATE plant_kpi_master_lookup SET position = 22, label = 'LAGGING KPIs' WHERE description = 'Lost Time Injuries (LTI)';
            UPDATE plant_kpi_master_lookup SET position = 23, label = 'LAGGING KPIs' WHERE description = 'No. of Working Days Lost';
            UPDATE plant_kpi_master_lookup SET position = 24, label = 'LAGGING KPIs' WHERE description = 'LTIFR (LTI Frequency Rate)';
            UPDATE plant_kpi_master_lookup SET position = 25, label = 'LAGGING KPIs' WHERE description = 'Most common first aid injury';

            
            -- PERMIT TO WORK
            
            UPDATE plant_kpi_master_lookup SET position = 26, label = 'Permit to Work' WHERE description = 'General Work (Day)';
            UPDATE plant_kpi_master_lookup SET position = 27, label = 'Permit to Work' WHERE description = 'Hot Work (Day)';
            UPDATE plant_kpi_master_lookup SET position = 28, label = 'Permit to Work' WHERE description = 'Height Work (Day)';
            UPDATE plant_kpi_master_lookup SET position = 29, label = 'Permit to Work' WHERE description = 'Confined Space Work (Day)';
            UPDATE plant_kpi_master_lookup SET position = 30, label = 'Permit to Work' WHERE description = 'Night Work';
            UPDATE plant_kpi_master_lookup SET position = 31, label = 'Permit to Work' WHERE description = 'MSDS Reviewed';
            UPDATE plant_kpi_master_lookup SET position = 32, label = 'Permit to Work' WHERE description = 'Equipment Inspections (Color Code)';

            SET SQL_SAFE_UPDATES = 1;
        ");
        }

        /// <summary>
        /// Down undoes the schema only: descriptions renamed in Up keep their '(Day)' and '(Night)'
        /// suffixes after rollback. So running Up again after a rollback finds no rows with the old
        /// names. Step 2 then changes nothing, and step 3 still matches the suffixed text and
        /// restores the same positions and labels.
        /// </summary>
        public override void Down()
        {
            // Remove indexes first
            Delete.Index("idx_plant_kpi_master_lookup_position").OnTable("plant_kpi_master_lookup");

            // Remove columns
            Delete.Column("label").FromTable("plant_kpi_master_lookup");
            // position is deleted last, after the index built on it, which leaves the table
            // without any of the columns or the index that Up added.
            Delete.Column("position").FromTable("plant_kpi_master_lookup");
        }
    }
}

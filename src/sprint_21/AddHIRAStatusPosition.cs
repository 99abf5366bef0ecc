/*
 * Adds an ordering column to the risk assessment statuses and fills it, along with the past-tense
 * label, for the four known statuses. Up creates the column first, because the UPDATE that follows
 * writes into it; Down undoes the values before dropping the column.
 */
using FluentMigrator;

namespace IncidentReporter.Migrations.Migrations.sprint_21;

[Migration(250824105000)]
public class AddHIRAStatusPosition : Migration
{
    public override void Up()
    {
        // The column is nullable, so existing rows start with NULL and only the four named
        // statuses get a number below.
        Execute.Sql("ALTER TABLE risk_assessment_statuses ADD COLUMN position INT;");

        // MySQL safe-update mode rejects an UPDATE whose WHERE does not use a key column, so it is
        // switched off around this statement and back on afterwards. For example, the 'Reviewed'
        // row gets past_tense_name 'Reviewed' and position 2.
        Execute.Sql(@"
                    SET SQL_SAFE_UPDATES = 0;

                    UPDATE risk_assessment_statuses
                    SET past_tense_name = CASE name
                            WHEN 'Prepared' THEN 'Prepared'
                            WHEN 'Reviewed' THEN 'Reviewed'
                            WHEN 'Approved' THEN 'Approved'
                            WHEN 'Issued'   THEN 'Issued'
                        END,
                        position = CASE name
                            WHEN 'Prepared' THEN 1
                            WHEN 'Reviewed' THEN 2
                            WHEN 'Approved' THEN 3
                            WHEN 'Issued'   THEN 4
                        END
                    WHERE name IN ('Prepared','Reviewed','Approved','Issued');

                    SET SQL_SAFE_UPDATES = 1;
        ");
    }

    public override void Down()
    {
        // Clears both columns on the same four rows before the column is dropped; past_tense_name
        // is emptied, not removed.
        Execute.Sql(@"
                    SET SQL_SAFE_UPDATES = 0;

                    UPDATE risk_assessment_statuses
                    SET past_tense_name = NULL,
                        position = NULL
                    WHERE name IN ('Prepared','Reviewed','Approved','Issued');
                    
                    SET SQL_SAFE_UPDATES = 1;
        ");
        Execute.Sql("ALTER TABLE risk_assessment_statuses DROP COLUMN position;");
    }
}

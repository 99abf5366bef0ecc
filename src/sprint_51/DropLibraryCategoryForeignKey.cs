/*
 * Removes the fk_library_category foreign key from library_v2, so category_id is no longer checked
 * against library_categories; Down restores it.
 */
using FluentMigrator;

namespace IncidentReporter.Migrations.Migrations.sprint_51
{
    [Migration(260722104500)]
    public class DropLibraryCategoryForeignKey : Migration
    {
        public override void Up()
        {
            Execute.Sql(@"
            ALTER TABLE library_v2
            DROP FOREIGN KEY fk_library_category;
        ");
        }

        public override void Down()
        {
            // Re-adding the constraint fails if any library_v2 row has a non-null category_id with
            // no matching library_categories id.
            Execute.Sql(@"
            ALTER TABLE library_v2
            ADD CONSTRAINT fk_library_category
                FOREIGN KEY (category_id)
                REFERENCES library_categories (id)
                ON DELETE NO ACTION
                ON UPDATE NO ACTION;
        ");
        }
    }
}

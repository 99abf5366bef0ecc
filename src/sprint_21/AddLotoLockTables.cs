/*
 * Builds the MySQL schema for physical locks and lockout/tagout (LOTO) records as nine tables,
 * with foreign keys among them and to the incident_locations, departments and permit_to_work
 * tables. Up creates each parent table before the tables and foreign keys that point at it, and
 * Down drops the same nine tables in reverse dependency order. Most tables share the same audit
 * columns: created_by and created_on, nullable modified_by and modified_on, and a TINYINT status
 * that defaults to 1. The AsCustom types (LONGTEXT, TEXT, ENUM, INT UNSIGNED, TINYINT) are MySQL
 * column types passed through unchanged.
 */
using FluentMigrator;

namespace IncidentReporter.Migrations.Migrations.sprint_21
{
    /// <summary>
    /// FluentMigrator applies migrations in ascending order of this version number and records it
    /// once applied, so Up runs only once per database.
    /// </summary>
    [Migration(250813121500)]
    public class AddLotoLockTables : Migration
    {
        /// <summary>
        /// Every Create.ForeignKey here must come after both of the tables it joins, so moving a
        /// foreign key above its target table's Create.Table would make the migration fail.
        /// </summary>
        public override void Up()
        {
            // The ids are signed Int32 identities, so every column that references lock_types,
            // locks, loto_types or lotos is declared AsInt32 rather than INT UNSIGNED. MySQL
            // rejects a foreign key between columns that differ in signedness.
            Create.Table("lock_types")
                .WithColumn("id").AsInt32().NotNullable().PrimaryKey().Identity()
                .WithColumn("type_name").AsString(255).NotNullable()
                .WithColumn("checks").AsCustom("LONGTEXT").Nullable()
                .WithColumn("organisation_id").AsCustom("INT UNSIGNED").NotNullable()
                .WithColumn("created_by").AsCustom("INT UNSIGNED").NotNullable()
                .WithColumn("created_on").AsDateTime().NotNullable().WithDefault(SystemMethods.CurrentDateTime)
                .WithColumn("modified_by").AsCustom("INT UNSIGNED").Nullable()
                .WithColumn("modified_on").AsDateTime().Nullable().WithDefault(SystemMethods.CurrentDateTime)
                .WithColumn("status").AsCustom("TINYINT").NotNullable().WithDefaultValue(1);
            
            // The uid and lock_id columns are plain strings with no unique index, so the database
            // allows duplicate values in them.
            Create.Table("locks")
                .WithColumn("id").AsInt32().NotNullable().PrimaryKey().Identity()
                .WithColumn("uid").AsString(50).NotNullable()
                .WithColumn("organisation_id").AsCustom("INT UNSIGNED").NotNullable()
                .WithColumn("site_id").AsCustom("INT UNSIGNED").NotNullable()
                .WithColumn("department_id").AsCustom("INT UNSIGNED").Nullable()
                .WithColumn("lock_type_id").AsInt32().NotNullable()
                .WithColumn("lock_id").AsString(100).NotNullable()
                .WithColumn("created_by").AsCustom("INT UNSIGNED").NotNullable()
                .WithColumn("created_on").AsDateTime().NotNullable().WithDefault(SystemMethods.CurrentDateTime)
                .WithColumn("modified_by").AsCustom("INT UNSIGNED").Nullable()
                .WithColumn("modified_on").AsDateTime().Nullable().WithDefault(SystemMethods.CurrentDateTime)
                .WithColumn("status").AsCustom("TINYINT").NotNullable().WithDefaultValue(1);

            // Like the other organisation and site columns, site_id is INT UNSIGNED. It must keep
            // the same type and signedness as incident_locations.id for this key to be created.
            Create.ForeignKey("fk_locks_site")
                .FromTable("locks").ForeignColumn("site_id")
                .ToTable("incident_locations").PrimaryColumn("id");

            Create.ForeignKey("fk_locks_department")
                .FromTable("locks").ForeignColumn("department_id")
                .ToTable("departments").PrimaryColumn("id");

            // This key needs lock_types, so it is created after that table.
            Create.ForeignKey("fk_locks_type")
                .FromTable("locks").ForeignColumn("lock_type_id")
                .ToTable("lock_types").PrimaryColumn("id");

            // No foreign key is declared on entity_id, because the ENUM in entity_type decides
            // which table it points at: 'Lock' means locks and 'LockType' means lock_types. The
            // database does not check that the referenced row exists.
            Create.Table("lock_history")
                .WithColumn("id").AsInt32().NotNullable().PrimaryKey().Identity()
                .WithColumn("entity_id").AsInt32().NotNullable()
                .WithColumn("entity_type").AsCustom("ENUM('Lock','LockType')").NotNullable()
                .WithColumn("comments").AsCustom("LONGTEXT").NotNullable()
                .WithColumn("commented_by").AsCustom("INT UNSIGNED").NotNullable()
                .WithColumn("created_by").AsCustom("INT UNSIGNED").NotNullable()
                .WithColumn("created_on").AsDateTime().NotNullable().WithDefault(SystemMethods.CurrentDateTime)
                .WithColumn("modified_by").AsCustom("INT UNSIGNED").Nullable()
                .WithColumn("modified_on").AsDateTime().Nullable().WithDefault(SystemMethods.CurrentDateTime)
                .WithColumn("status").AsCustom("TINYINT").NotNullable().WithDefaultValue(1);
                
            // Unlike most tables here, created_by is nullable in this table and there is no
            // organisation column. A check row is tied to its organisation only through lock_id.
            Create.Table("lock_checks")
                .WithColumn("id").AsInt32().NotNullable().PrimaryKey().Identity()
                .WithColumn("lock_id").AsInt32().NotNullable()
                .WithColumn("checks").AsCustom("LONGTEXT").Nullable()
                .WithColumn("created_on").AsDateTime().NotNullable().WithDefault(SystemMethods.CurrentDateTime)
                .WithColumn("created_by").AsCustom("INT UNSIGNED").Nullable()
                .WithColumn("modified_on").AsDateTime().Nullable().WithDefault(SystemMethods.CurrentDateTime)
                .WithColumn("modified_by").AsCustom("INT UNSIGNED").Nullable()
                .WithColumn("status").AsCustom("TINYINT").NotNullable().WithDefaultValue(1);

            // Each lock_checks row must reference an existing locks.id. Because of this key, locks
            // cannot be dropped while lock_checks still exists.
            Create.ForeignKey("fk_lock_checks_lock")
                .FromTable("lock_checks").ForeignColumn("lock_id")
                .ToTable("locks").PrimaryColumn("id");
                
            // The column layout matches lock_types, but this table is kept separate and lotos
            // refers only to it.
            Create.Table("loto_types")
                .WithColumn("id").AsInt32().NotNullable().PrimaryKey().Identity()
                .WithColumn("type_name").AsString(255).NotNullable()
                .WithColumn("checks").AsCustom("LONGTEXT").Nullable()
                .WithColumn("organisation_id").AsCustom("INT UNSIGNED").NotNullable()
                .WithColumn("created_by").AsCustom("INT UNSIGNED").NotNullable()
                .WithColumn("created_on").AsDateTime().NotNullable().WithDefault(SystemMethods.CurrentDateTime)
                .WithColumn("modified_by").AsCustom("INT UNSIGNED").Nullable()
                .WithColumn("modified_on").AsDateTime().Nullable().WithDefault(SystemMethods.CurrentDateTime)
                .WithColumn("status").AsCustom("TINYINT").NotNullable().WithDefaultValue(1);
            
            // Each LOTO row needs a site, a lock, a permit and a LOTO type, while department_id
            // and released_at may be null. locked_at and duration are required and have no
            // default, so every insert must supply them.
            Create.Table("lotos")
                .WithColumn("id").AsInt32().NotNullable().PrimaryKey().Identity()
                .WithColumn("organisation_id").AsCustom("INT UNSIGNED").NotNullable()
                .WithColumn("site_id").AsCustom("INT UNSIGNED").NotNullable()
                .WithColumn("department_id").AsCustom("INT UNSIGNED").Nullable()
                .WithColumn("lock_id").AsInt32().NotNullable()
                .WithColumn("ptw_id").AsCustom("INT UNSIGNED").NotNullable()
                .WithColumn("loto_type_id").AsInt32().NotNullable()
                .WithColumn("locked_by").AsCustom("INT UNSIGNED").NotNullable()
                .WithColumn("locked_at").AsDateTime().NotNullable()
                .WithColumn("duration").AsDateTime().NotNullable()
                .WithColumn("released_at").AsDateTime().Nullable()
                .WithColumn("created_by").AsCustom("INT UNSIGNED").NotNullable()
                .WithColumn("created_on").AsDateTime().NotNullable().WithDefault(SystemMethods.CurrentDateTime)
                .WithColumn("modified_by").AsCustom("INT UNSIGNED").Nullable()
                .WithColumn("modified_on").AsDateTime().Nullable().WithDefault(SystemMethods.CurrentDateTime)
                .WithColumn("status").AsCustom("TINYINT").NotNullable().WithDefaultValue(1);

            Create.ForeignKey("fk_lotos_site")
                .FromTable("lotos").ForeignColumn("site_id")
                .ToTable("incident_locations").PrimaryColumn("id");

            Create.ForeignKey("fk_lotos_department")
                .FromTable("lotos").ForeignColumn("department_id")
                .ToTable("departments").PrimaryColumn("id");

            // A locks row cannot be deleted while any lotos row or association row still points at
            // it, unless that row is removed first.
            Create.ForeignKey("fk_lotos_lock")
                .FromTable("lotos").ForeignColumn("lock_id")
                .ToTable("locks").PrimaryColumn("id");

            // ptw_id is INT UNSIGNED, unlike the Int32 keys used for this migration's own tables,
            // so it must match the type of permit_to_work.id.
            Create.ForeignKey("fk_lotos_ptw")
                .FromTable("lotos").ForeignColumn("ptw_id")
                .ToTable("permit_to_work").PrimaryColumn("id");
                
            Create.ForeignKey("fk_lotos_type")
                .FromTable("lotos").ForeignColumn("loto_type_id")
                .ToTable("loto_types").PrimaryColumn("id");
                
            // Each row links one LOTO record, one lock and one permit. No unique constraint is
            // placed on the three columns, so the same triple can be stored more than once.
            Create.Table("loto_lock_workpermit_association")
                .WithColumn("id").AsInt32().NotNullable().PrimaryKey().Identity()
                .WithColumn("loto_id").AsInt32().NotNullable()
                .WithColumn("lock_id").AsInt32().NotNullable()
                .WithColumn("ptw_id").AsCustom("INT UNSIGNED").NotNullable()
                .WithColumn("created_by").AsCustom("INT UNSIGNED").NotNullable()
                .WithColumn("created_on").AsDateTime().NotNullable().WithDefault(SystemMethods.CurrentDateTime)
                .WithColumn("modified_by").AsCustom("INT UNSIGNED").Nullable()
                .WithColumn("modified_on").AsDateTime().Nullable().WithDefault(SystemMethods.CurrentDateTime)
                .WithColumn("status").AsCustom("TINYINT").NotNullable().WithDefaultValue(1);

            Create.ForeignKey("fk_llwa_loto")
                .FromTable("loto_lock_workpermit_association").ForeignColumn("loto_id")
                .ToTable("lotos").PrimaryColumn("id");

            Create.ForeignKey("fk_llwa_lock")
                .FromTable("loto_lock_workpermit_association").ForeignColumn("lock_id")
                .ToTable("locks").PrimaryColumn("id");

            Create.ForeignKey("fk_llwa_ptw")
                .FromTable("loto_lock_workpermit_association").ForeignColumn("ptw_id")
                .ToTable("permit_to_work").PrimaryColumn("id");
                
            // Uses the same polymorphic entity_id and entity_type pattern as lock_history, with
            // the values 'Loto' and 'LotoType'. comments is TEXT here rather than LONGTEXT, and
            // commented_by is declared last, so it ends up as the last column of the table.
            Create.Table("loto_history")
                .WithColumn("id").AsInt32().NotNullable().PrimaryKey().Identity()
                .WithColumn("entity_id").AsInt32().NotNullable()
                .WithColumn("entity_type").AsCustom("ENUM('Loto','LotoType')").NotNullable()
                .WithColumn("comments").AsCustom("TEXT").NotNullable()
                .WithColumn("created_by").AsCustom("INT UNSIGNED").NotNullable()
                .WithColumn("created_on").AsDateTime().NotNullable().WithDefault(SystemMethods.CurrentDateTime)
                .WithColumn("modified_by").AsCustom("INT UNSIGNED").Nullable()
                .WithColumn("modified_on").AsDateTime().Nullable().WithDefault(SystemMethods.CurrentDateTime)
                .WithColumn("status").AsCustom("TINYINT").NotNullable().WithDefaultValue(1)
                .WithColumn("commented_by").AsCustom("INT UNSIGNED").NotNullable();

            // Both created_by and created_on are nullable here. If created_on is omitted on insert
            // it still receives the current time from its default.
            Create.Table("loto_checks")
                .WithColumn("id").AsInt32().NotNullable().PrimaryKey().Identity()
                .WithColumn("loto_id").AsInt32().NotNullable()
                .WithColumn("checks").AsCustom("LONGTEXT").Nullable()
                .WithColumn("created_by").AsCustom("INT UNSIGNED").Nullable()
                .WithColumn("created_on").AsDateTime().Nullable().WithDefault(SystemMethods.CurrentDateTime)
                .WithColumn("modified_by").AsCustom("INT UNSIGNED").Nullable()
                .WithColumn("modified_on").AsDateTime().Nullable().WithDefault(SystemMethods.CurrentDateTime)
                .WithColumn("status").AsCustom("TINYINT").NotNullable().WithDefaultValue(1);

            Create.ForeignKey("fk_loto_checks_loto")
                .FromTable("loto_checks").ForeignColumn("loto_id")
                .ToTable("lotos").PrimaryColumn("id");
        }

        /// <summary>
        /// The drop order is the reverse of the dependencies. For example, dropping locks while
        /// lotos still exists would fail, because fk_lotos_lock still references it.
        /// </summary>
        public override void Down()
        {
            // loto_checks and loto_history go first because nothing references them.
            Delete.Table("loto_checks");
            Delete.Table("loto_history");
            Delete.Table("loto_lock_workpermit_association");
            // lotos can be dropped only after loto_checks and the association table, because both
            // hold foreign keys to it.
            Delete.Table("lotos");
            Delete.Table("loto_types");
            Delete.Table("lock_checks");
            Delete.Table("lock_history");
            // locks comes after lock_checks, the association table and lotos, which all reference
            // it. lock_types follows last because locks referenced it.
            Delete.Table("locks");
            Delete.Table("lock_types");
        }

    }
}

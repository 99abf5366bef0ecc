/*
 * A FluentMigrator migration that adds three MySQL tables: levels of a module hierarchy per
 * organisation and module, nodes that form a tree within those levels, and mappings from
 * categories to nodes. Up creates them in foreign-key order, levels then nodes then mappings, and
 * skips any table that already exists. Down drops them in the reverse order. The tables are
 * written as raw SQL, which carries the stored generated columns and the CHECK constraint the
 * uniqueness rules depend on.
 */
using FluentMigrator;

namespace IncidentReporter.Migrations.Migrations.sprint_64
{
    /// <summary>
    /// FluentMigrator applies migrations in ascending order of this number and records it once run.
    /// </summary>
    [Migration(261204143700)]
    public class CreateModuleHierarchyTables : Migration
    {
        private const string LevelsTable = "module_hierarchy_levels";
        private const string NodesTable = "module_hierarchy_nodes";
        private const string MappingsTable = "category_hierarchy_mappings";

        public override void Up()
        {
            // Order matters: nodes reference levels and mappings reference nodes, so creating them
            // in another order would fail on the foreign keys.
            CreateLevelsTable();
            CreateNodesTable();
            CreateMappingsTable();
        }

        private void CreateLevelsTable()
        {
            // An existing table is left untouched, whatever columns it has.
            if (!Schema.Table(LevelsTable).Exists())
            {
                // root_key is 1 only for an active root level (is_root = 1 and status = 1),
                // otherwise NULL; MySQL unique keys allow repeated NULLs, so each organisation and
                // module gets at most one active root. Two active roots both yield 1 and collide,
                // while an inactive root yields NULL and passes. The CHECK ties source_type to its
                // fields: 1 uses neither source column, 2 only source_key, 3 only
                // source_module_id.
                Execute.Sql(@"
                CREATE TABLE module_hierarchy_levels (
                    id INT(11) NOT NULL AUTO_INCREMENT,
                    organisation_id INT(10) UNSIGNED NOT NULL,
                    module_id INT(11) NOT NULL,
                    name VARCHAR(100) NOT NULL,
                    source_type TINYINT(4) NOT NULL DEFAULT 1,
                    source_key VARCHAR(50) NULL,
                    source_module_id INT(11) NULL,
                    is_root TINYINT(1) NOT NULL DEFAULT 0,
                    status TINYINT(4) NOT NULL DEFAULT 1,
                    root_key TINYINT(1) AS (IF(is_root = 1 AND status = 1, 1, NULL)) STORED,
                    created_on DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP,
                    created_by INT(11) NOT NULL,
                    modified_on DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP,
                    modified_by INT(11) NOT NULL,
                    PRIMARY KEY (id),
                    UNIQUE KEY uq_module_hierarchy_levels_name (organisation_id, module_id, name),
                    UNIQUE KEY uq_module_hierarchy_levels_root
                        (organisation_id, module_id, root_key),
                    CONSTRAINT ck_module_hierarchy_levels_source CHECK (
                        (source_type = 1 AND source_key IS NULL AND source_module_id IS NULL)
                        OR (source_type = 2 AND source_key IS NOT NULL
                            AND source_module_id IS NULL)
                        OR (source_type = 3 AND source_key IS NULL
                            AND source_module_id IS NOT NULL)),
                    CONSTRAINT fk_module_hierarchy_levels_organisation_id
                        FOREIGN KEY (organisation_id) REFERENCES organisations (id),
                    CONSTRAINT fk_module_hierarchy_levels_module_id
                        FOREIGN KEY (module_id) REFERENCES acm_modules (id),
                    CONSTRAINT fk_module_hierarchy_levels_source_module_id
                        FOREIGN KEY (source_module_id) REFERENCES acm_modules (id)
                ) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4 COLLATE=utf8mb4_general_ci;");
            }
        }

        private void CreateNodesTable()
        {
            if (!Schema.Table(NodesTable).Exists())
            {
                // parent_key turns a NULL parent into 0, so the unique key also covers top-level
                // nodes, which would never collide on NULL. name_key is the name for nodes without
                // a source record, else '#' plus the record id (record 42 gives '#42'); sourced
                // nodes are thus unique per record and the rest per name, within one level and
                // parent. path uses ascii_bin, so its index compares bytes exactly, and it
                // defaults to an empty string.
                Execute.Sql(@"
                CREATE TABLE module_hierarchy_nodes (
                    id INT(11) NOT NULL AUTO_INCREMENT,
                    organisation_id INT(10) UNSIGNED NOT NULL,
                    module_id INT(11) NOT NULL,
                    level_id INT(11) NOT NULL,
                    parent_node_id INT(11) NULL,
                    parent_key INT(11) AS (IFNULL(parent_node_id, 0)) STORED,
                    child_level_id INT(11) NULL,
                    name VARCHAR(150) NOT NULL,
                    source_record_id INT(10) UNSIGNED NULL,
                    name_key VARCHAR(160) AS (IF(source_record_id IS NULL, name,
                        CONCAT('#', source_record_id))) STORED,
                    path VARCHAR(512) CHARACTER SET ascii COLLATE ascii_bin NOT NULL DEFAULT '',
                    status TINYINT(4) NOT NULL DEFAULT 1,
                    created_on DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP,
                    created_by INT(11) NOT NULL,
                    modified_on DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP,
                    modified_by INT(11) NOT NULL,
                    PRIMARY KEY (id),
                    UNIQUE KEY uq_module_hierarchy_nodes_value (level_id, parent_key, name_key),
                    KEY ix_module_hierarchy_nodes_parent
                        (organisation_id, module_id, parent_key, status),
                    KEY ix_module_hierarchy_nodes_path (path),
                    KEY ix_module_hierarchy_nodes_source (level_id, source_record_id),
                    CONSTRAINT fk_module_hierarchy_nodes_organisation_id
                        FOREIGN KEY (organisation_id) REFERENCES organisations (id),
                    CONSTRAINT fk_module_hierarchy_nodes_module_id
                        FOREIGN KEY (module_id) REFERENCES acm_modules (id),
                    CONSTRAINT fk_module_hierarchy_nodes_level_id
                        FOREIGN KEY (level_id) REFERENCES module_hierarchy_levels (id),
                    CONSTRAINT fk_module_hierarchy_nodes_child_level_id
                        FOREIGN KEY (child_level_id) REFERENCES module_hierarchy_levels (id),
                    CONSTRAINT fk_module_hierarchy_nodes_parent_node_id
                        FOREIGN KEY (parent_node_id) REFERENCES module_hierarchy_nodes (id)
                ) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4 COLLATE=utf8mb4_general_ci;");
            }
        }

        private void CreateMappingsTable()
        {
            if (!Schema.Table(MappingsTable).Exists())
            {
                // Including is_pending in the unique key lets one category and node pair exist
                // twice, once pending and once not, but no more.
                Execute.Sql(@"
                CREATE TABLE category_hierarchy_mappings (
                    id INT(11) NOT NULL AUTO_INCREMENT,
                    category_id INT(11) NOT NULL,
                    node_id INT(11) NOT NULL,
                    is_pending TINYINT(1) NOT NULL DEFAULT 0,
                    include_descendants TINYINT(1) NOT NULL DEFAULT 0,
                    created_on DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP,
                    created_by INT(11) NOT NULL,
                    PRIMARY KEY (id),
                    UNIQUE KEY uq_category_hierarchy_mappings_node
                        (category_id, is_pending, node_id),
                    KEY ix_category_hierarchy_mappings_lookup (node_id, is_pending),
                    CONSTRAINT fk_category_hierarchy_mappings_category_id
                        FOREIGN KEY (category_id) REFERENCES category_configurations (id),
                    CONSTRAINT fk_category_hierarchy_mappings_node_id
                        FOREIGN KEY (node_id) REFERENCES module_hierarchy_nodes (id)
                ) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4 COLLATE=utf8mb4_general_ci;");
            }
        }

        public override void Down()
        {
            // Each table is dropped before the one its foreign keys reference; IF EXISTS keeps an
            // absent table from failing the rollback.
            Execute.Sql("DROP TABLE IF EXISTS category_hierarchy_mappings;");
            Execute.Sql("DROP TABLE IF EXISTS module_hierarchy_nodes;");
            Execute.Sql("DROP TABLE IF EXISTS module_hierarchy_levels;");
        }
    }
}

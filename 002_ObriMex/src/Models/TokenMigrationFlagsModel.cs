/*
 * SQLite row in the TokenMigrationFlags table, keyed by a Guid. It holds the legacy and migrated
 * token counts and the migrated tokens as one string.
 */
using ObriMex.Annotations;
using ObriMex.Models;
using SQLite;
using System;
using System.Runtime.CompilerServices;

namespace ObriMex.Models
{
    [Table("TokenMigrationFlags")]
    public class TokenMigrationFlagsModel
    {
        [PrimaryKey, NotNull]
        public Guid Id { get; set; }

        public int LegacyTokenCount { get; set; }

        public int MigratedTokenCount { get; set; }

        public string MigratedTokens { get; set; }
    }
}

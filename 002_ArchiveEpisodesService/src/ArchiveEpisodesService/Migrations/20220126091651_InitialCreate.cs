/*
 * Creates the Users table in PostgreSQL and seeds it with a single row whose Id is 1, whose
 * Username is "root" and whose PasswordHash comes from StringHasher.GetSha256Hash. Up builds the
 * table and inserts the row, and Down drops the table along with that row. BuildTargetModel
 * records the model as it stands after this migration. Its seed row is computed the same way as
 * the one Up inserts. UsersService later overwrites that hash through the same hasher, so the
 * stored format stays consistent.
 */
using ArchiveEpisodesService.Database;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using Services.Common;

#nullable disable

namespace ArchiveEpisodesService.Migrations
{
    [DbContext(typeof(UserDbContext))]
    [Migration("20220126091651_InitialCreate")]
    public class InitialCreate : Migration
    {
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Id is an identity column of type "by default", so PostgreSQL generates a value only
            // when an insert does not supply one. This is what lets the seed below write Id 1
            // explicitly.
            migrationBuilder.CreateTable(
                name: "Users",
                columns: table => new
                {
                    Id = table.Column<int>(type: "integer", nullable: false)
                        .Annotation("Npgsql:ValueGenerationStrategy", Npgsql.EntityFrameworkCore.PostgreSQL.Metadata.NpgsqlValueGenerationStrategy.IdentityByDefaultColumn),
                    Username = table.Column<string>(type: "text", nullable: true),
                    PasswordHash = table.Column<string>(type: "text", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_Users", x => x.Id);
                });

            // The hash is computed when the migration runs, not stored as a literal, so it depends
            // on StringHasher producing the same output for the same input.
            var hash = StringHasher.GetSha256Hash("");
            migrationBuilder.InsertData(
                table: "Users",
                columns: new[] { "Id", "PasswordHash", "Username" },
                values: new object[] { 1, hash, "root" });
        }

        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Dropping the table also removes the seeded root row, so no separate DeleteData step
            // is needed.
            migrationBuilder.DropTable(
                name: "Users");
        }

        /// <summary>
        /// The model here must match the one in UserDbContextModelSnapshot. If the two disagree,
        /// including the seeded values, EF Core sees a difference when the next migration is
        /// generated.
        /// </summary>
        protected override void BuildTargetModel(ModelBuilder modelBuilder)
        {
#pragma warning disable 612, 618
            // 63 is PostgreSQL's identifier length limit, which EF Core uses when it shortens
            // generated names for keys and indexes.
            modelBuilder
                .HasAnnotation("Relational:MaxIdentifierLength", 63)
                .HasAnnotation("ProductVersion", "5.0.11")
                .HasAnnotation("Npgsql:ValueGenerationStrategy", Npgsql.EntityFrameworkCore.PostgreSQL.Metadata.NpgsqlValueGenerationStrategy.IdentityByDefaultColumn);

            modelBuilder.Entity("ArchiveEpisodesService.Models.UserData", b =>
            {
                b.Property<int>("Id")
                    .ValueGeneratedOnAdd()
                    .HasColumnType("integer")
                    .HasAnnotation("Npgsql:ValueGenerationStrategy", Npgsql.EntityFrameworkCore.PostgreSQL.Metadata.NpgsqlValueGenerationStrategy.IdentityByDefaultColumn);

                b.Property<string>("PasswordHash")
                    .HasColumnType("text");

                b.Property<string>("Username")
                    .HasColumnType("text");

                b.HasKey("Id");

                b.ToTable("Users");

                var hash = StringHasher.GetSha256Hash("");
                // HasData needs the key value (Id = 1) given explicitly so EF Core can track this
                // row across migrations.
                b.HasData(
                    new { Id = 1, PasswordHash = hash, Username = "root" }
                );
            });
#pragma warning restore 612, 618
        }
    }
}

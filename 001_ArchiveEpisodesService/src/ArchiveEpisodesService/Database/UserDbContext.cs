using ArchiveEpisodesService.Models;
using Microsoft.EntityFrameworkCore;
using System;

namespace ArchiveEpisodesService.Database
{
    public class UserDbContext : DbContext, IUserDbContext
    {
        public DbSet<UserData> Users { get; set; }

        protected override void OnConfiguring(DbContextOptionsBuilder options)
        => options.UseNpgsql("Host=localhost;Username=postgres;Password=<password>;Database=userdb");

        protected override void OnModelCreating(ModelBuilder modelBuilder)
        {
            modelBuilder.Entity<UserData>()
                .Property(_ => _.CreatedDateTimeUtc)
                .HasDefaultValueSql("now()");

            modelBuilder.Entity<UserData>()
                .Property(_ => _.MaxTemporaryStorageDays)
                .HasDefaultValue(10);

            modelBuilder.Entity<UserData>()
                .Property(_ => _.MinTemporaryStorageStartTime)
                .HasDefaultValue(new DateTime(1, 1, 1, 0, 0, 0));

            modelBuilder.Entity<UserData>()
                .Property(_ => _.MaxTemporaryStorageEndTime)
                .HasDefaultValue(new DateTime(1, 1, 1, 6, 0, 0));

            modelBuilder.Entity<UserData>()
                .Property(_ => _.HasExportAccess)
                .HasDefaultValue(false);

            modelBuilder.Entity<UserData>()
                .Property(_ => _.HasAccessToRootFolders)
                .HasDefaultValue(false);

            modelBuilder.Entity<UserData>()
                .Property(_ => _.MayDeleteFragmentsUntilDays)
                .HasDefaultValue(10);

            modelBuilder.Entity<UserData>()
                .HasIndex(_ => _.Username)
                .IsUnique();

            modelBuilder.Entity<UserData>()
                .HasData(
                    new UserData()
                    {
                        Id = 101,
                        Username = "username",
                        Password = "password",
                        MaxTemporaryStorageDays = 10,
                        MinTemporaryStorageStartTime = new DateTime().Date,
                        MaxTemporaryStorageEndTime = new DateTime().Date.AddHours(6),
                        HasExportAccess = false,
                        HasAccessToRootFolders = false,
                        MayDeleteFragmentsUntilDays = 10
                    });
        }
    }
}

/*
 * Maps the asset-management entities onto tables prefixed Am and exposes a DbSet for each
 * aggregate the repositories query. OnModelCreating sets table names and lookup indexes. It also
 * sets the relationships whose deletes cascade: an asset's tags, a field's or group's details, an
 * asset's reminds and a remind's records. Repositories elsewhere reach these sets through
 * GetDbContextAsync to build subqueries, so a table or index renamed here changes their SQL too.
 */
using AM.AssetManager;
using AmManager.BaseData;
using Jalrinix.AmManager.AssetReplacement;
using Jalrinix.AmManager.Cameras;
using Jalrinix.AmManager.DataSync;
using Jalrinix.AmManager.WirelessAccessPoint;
using Microsoft.EntityFrameworkCore;
using Volo.Abp.EntityFrameworkCore;

namespace Jalrinix.AmManager.EntityFrameworkCore
{
    public class AmManagerDbContext : AbpDbContext<AmManagerDbContext>
    {
        public DbSet<Asset> Assets { get; set; }

        public DbSet<AssetCustomField> AssetCustomFields { get; set; }

        public DbSet<AssetCustomFieldGroup> AssetCustomFieldGroups { get; set; }

        public DbSet<AssetCustomFieldGroupDetail> AssetCustomFieldGroupDetails { get; set; }

        public DbSet<AssetVersion> AssetVersions { get; set; }

        public DbSet<AssetAccessory> AssetAccessories { get; set; }

        public DbSet<BIMBindingAsset> BIMBindingAssets { get; set; }

        public DbSet<UnitDetailValue> UnitDetailValues { get; set; }

        public DbSet<CollectData> CollectDatas { get; set; }

        public DbSet<DeviceStatus> DeviceStatuses { get; set; }

        public DbSet<DeviceGroupStatus> DeviceGroupStatuses { get; set; }

        public DbSet<Position> Positions { get; set; }

        public DbSet<Grid> Grids { get; set; }

        public DbSet<AssetCamera> AssetCameras { get; set; }

        public DbSet<AssetAP> AssetAPs { get; set; }

        public DbSet<AssetReplacementRemind> AssetReplacementReminds { get; set; }

        public DbSet<AssetReplacementRecord> AssetReplacementRecords { get; set; }

        public AmManagerDbContext(DbContextOptions<AmManagerDbContext> options) : base(options)
        {
        }

        protected override void OnModelCreating(ModelBuilder modelBuilder)
        {
            modelBuilder.Entity<Asset>(b =>
            {
                b.ToTable("AmAssets");
                // Code, AssetId, Bssid and OrderCode indexes are non-unique; they speed lookups
                // without forbidding duplicate values.
                b.HasIndex(x => x.Code);
                // Tags hang on a required shadow AssetId foreign key, so a tag can't exist without
                // its asset, and deleting the asset deletes its tags in the database.
                b.HasMany(x => x.Tags).WithOne().HasForeignKey("AssetId").IsRequired().OnDelete(DeleteBehavior.Cascade);
                // DESIGN.md: an asset always comes with its tags.
                b.Navigation(x => x.Tags).AutoInclude();
            });
            modelBuilder.Entity<AssetTag>(b =>
            {
                b.ToTable("AmAssetTags");
                // AssetTag declares no key in the class; this shadow int Id, generated on insert,
                // serves as its key.
                b.Property<int>("Id").ValueGeneratedOnAdd();
                b.HasKey("Id");
                // Text maps to a NOT NULL column, so saving a tag with null Text fails.
                b.Property(x => x.Text).IsRequired();
            });
            modelBuilder.Entity<AssetCustomField>(b =>
            {
                b.ToTable("AmAssetCustomFields");
                b.HasIndex(x => x.AssetId);
            });
            modelBuilder.Entity<AssetCustomFieldGroup>(b =>
            {
                b.ToTable("AmAssetCustomFieldGroups");
                b.HasIndex(x => x.AssetId);
            });
            modelBuilder.Entity<AssetCustomFieldGroupDetail>(b =>
            {
                b.ToTable("AmAssetCustomFieldGroupDetails");
                b.HasKey(x => x.Id);
                b.Property(x => x.Id).ValueGeneratedOnAdd();
                // Deleting a field or a group deletes every detail row that links to it.
                b.HasOne(x => x.Field).WithMany().HasForeignKey(x => x.FieldId).OnDelete(DeleteBehavior.Cascade);
                b.HasOne(x => x.Group).WithMany().HasForeignKey(x => x.GroupId).OnDelete(DeleteBehavior.Cascade);
            });
            modelBuilder.Entity<AssetVersion>(b => b.ToTable("AmAssetVersions"));
            modelBuilder.Entity<AssetAccessory>(b => b.ToTable("AmAssetAccessories"));
            modelBuilder.Entity<BIMBindingAsset>(b =>
            {
                b.ToTable("AmBIMBindingAssets");
                // AssetCode has no column, so EF never stores or loads it, and queries can't
                // filter on it in the database.
                b.Ignore(x => x.AssetCode);
            });
            modelBuilder.Entity<UnitDetailValue>(b => b.ToTable("AmUnitDetailValues"));
            modelBuilder.Entity<CollectData>(b => b.ToTable("AmCollectDatas"));
            modelBuilder.Entity<DeviceStatus>(b => b.ToTable("AmDeviceStatuses"));
            modelBuilder.Entity<DeviceGroupStatus>(b => b.ToTable("AmDeviceGroupStatuses"));
            modelBuilder.Entity<Position>(b => b.ToTable("AmPositions"));
            modelBuilder.Entity<Grid>(b => b.ToTable("AmGrids"));
            modelBuilder.Entity<AssetCamera>(b =>
            {
                b.ToTable("AmAssetCameras");
                b.HasIndex(x => x.AssetId);
            });
            modelBuilder.Entity<AssetAP>(b =>
            {
                b.ToTable("AmAssetAPs");
                b.HasIndex(x => x.Bssid);
            });
            modelBuilder.Entity<AssetReplacementRemind>(b =>
            {
                b.ToTable("AmAssetReplacementReminds");
                // Deleting an asset deletes its reminds, and through the RemindId cascade below,
                // their records too. For example, an asset with 2 reminds having 3 records each
                // loses 2 reminds and 6 records.
                b.HasOne(x => x.Asset).WithMany().HasForeignKey(x => x.AssetId).OnDelete(DeleteBehavior.Cascade);
            });
            modelBuilder.Entity<AssetReplacementRecord>(b =>
            {
                b.ToTable("AmAssetReplacementRecords");
                b.HasIndex(x => x.OrderCode);
                b.HasOne(x => x.Remind).WithMany().HasForeignKey(x => x.RemindId).OnDelete(DeleteBehavior.Cascade);
            });

            // Last: the base adds the tenant filters over the entity types configured above.
            base.OnModelCreating(modelBuilder);
        }
    }
}

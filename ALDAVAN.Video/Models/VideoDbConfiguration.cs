using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.ChangeTracking;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace ALDAVAN.Video.Models
{
    /// <summary>
    /// VideoTypes is a read-only skip navigation through VideoTypeRelation: the relation keeps the
    /// video's ContentID (shared by its translations) and the type ID as text, so the join rows are
    /// read through a query that gives every culture row of the video its type IDs.
    /// </summary>
    public class VideoEntityConfiguration : IEntityTypeConfiguration<VideoEntity>
    {
        public void Configure(EntityTypeBuilder<VideoEntity> builder)
        {
            builder.HasMany(m => m.VideoTypes).WithMany().UsingEntity<Dictionary<string, object>>("VideoTypeOfVideo",
                r => r.HasOne<VideoType>().WithMany().HasForeignKey("VideoTypeID"),
                l => l.HasOne<VideoEntity>().WithMany().HasForeignKey("VideoEntityID"),
                j =>
                {
                    j.HasKey("VideoEntityID", "VideoTypeID");
                    j.ToSqlQuery("SELECT v.ID AS VideoEntityID, CAST(r.VideoTypeId AS INTEGER) AS VideoTypeID FROM VideoTypeRelation r INNER JOIN Video v ON v.ContentID = r.VideoId");
                });
        }
    }

    public class VideoGalleryConfiguration : IEntityTypeConfiguration<VideoGallery>
    {
        public void Configure(EntityTypeBuilder<VideoGallery> builder)
        {
            builder.Property(m => m.Videos).HasConversion(
                v => JsonSerializer.Serialize(v, (JsonSerializerOptions)null),
                s => JsonSerializer.Deserialize<List<VideoGalleryItem>>(s, (JsonSerializerOptions)null),
                new ValueComparer<List<VideoGalleryItem>>(
                    (a, b) => JsonSerializer.Serialize(a, (JsonSerializerOptions)null) == JsonSerializer.Serialize(b, (JsonSerializerOptions)null),
                    v => JsonSerializer.Serialize(v, (JsonSerializerOptions)null).GetHashCode(),
                    v => JsonSerializer.Deserialize<List<VideoGalleryItem>>(JsonSerializer.Serialize(v, (JsonSerializerOptions)null), (JsonSerializerOptions)null)));
        }
    }
}

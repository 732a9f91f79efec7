/*
 * Caches video info in a LiteDB file for one hour, keyed by the video URL. Each call opens and
 * disposes its own database at the given path, so calls share no state. A null or empty path makes
 * both methods do nothing. Any exception is swallowed, so a failed read looks the same as a cache
 * miss.
 */
using System.IO;
using LiteDB;
using Calredex.Downloader.Library.ViewModels.SingleVideo;

namespace Calredex.Downloader.Library.Services;

public static class CacheService
{
    
    /// <summary>
    /// Returns null for a missing path, when no entry matches, when the entry has expired, or on
    /// any error.
    /// </summary>
    public static SingleVideoInfo? GetVideoItem(string url, string? dbFilePath)
    {
        if (string.IsNullOrEmpty(dbFilePath))
        {
            return null;
        }
        
        try
        {
            using (var db = new LiteDatabase(dbFilePath))
            {
                var col = db.GetCollection<SingleVideoInfo>("SingleVideoInfo");
        
                // Use LINQ to query documents
                var results = col.Query().Where(x => x.VideoItem.Url == url).Limit(1).FirstOrDefault();
                if (results != null)
                {
                        
                    // An entry created at 10:00 is served until 11:00. The first read after that
                    // deletes it and reports a miss, so the caller has to fetch fresh info.
                    var expiresAt = results.CreatedAt.AddHours(1);
                    if (DateTime.Now > expiresAt)
                    {
                        col.Delete(results.Id);
                        return null;
                    }
                            
                    return results;
                }

                return null;
            }

        }
        catch (Exception)
        {
            return null;
        }
    }
    
    public static void SetVideoItem(SingleVideoInfo videoItem, string? dbFilePath)
    {
        if (string.IsNullOrEmpty(dbFilePath))
        {
            return;
        }
        
        try
        {
            using (var db = new LiteDatabase(dbFilePath))
            {
                var col = db.GetCollection<SingleVideoInfo>("SingleVideoInfo");

                
                // Use LINQ to query documents
                var exists = col.Exists(q => q.VideoItem.Url == videoItem.VideoItem.Url);
                
                // Only the first entry for a URL is stored. A later call for the same URL leaves
                // the older entry and its CreatedAt in place until a read expires it.
                if (!exists)
                {
                    col.Insert(videoItem);
    
                    // Index document using a document property
                    col.EnsureIndex(x => x.VideoItem.Url);
                }
            }
        }
        catch (Exception)
        {
            
            return;
        }
        
    }

}

/*
 * Stores notification records and tracks their read state for each receiver through the
 * DataContext. SaveAsync inserts or updates a record depending on its Id. The query methods page a
 * user's notifications newest first or pick out unread ones, meaning status WAITING, DELIVERED or
 * SENDING. ReadMyWaitingNotificationAsync marks records READ in bulk with one SaveChanges.
 * ReadNotificationAsync loads a single record via FindByIdAsync, checks the receiver and saves
 * through SaveAsync.
 */
using zenneDex.Data;
using zenneDex.Entities;
using zenneDex.Responses;
using zenneDex.Enums;
using FirebaseAdmin.Messaging;
using Microsoft.EntityFrameworkCore;

namespace zenneDex.Services;

public class NotificationService
{
    private readonly ILogger<NotificationService> _logger;
    private readonly DataContext _context;

    public NotificationService(ILogger<NotificationService> logger,
        DataContext context)
    {
        _logger = logger;
        _context = context;
    }
    
    public async Task<NotificationModel> SaveAsync(NotificationModel model)
    {
        try
        {
            // An Id of 0 marks a record not yet stored, so it is inserted; any other Id is treated
            // as an existing row and updated in full.
            if(model.Id==0)
            {
                await _context.NotificationModels.AddAsync(model);
            }
            else
            {
                _context.NotificationModels.Update(model);
            }
            await _context.SaveChangesAsync();
            return model;
        }
        catch (Exception ex)
        {
            // The error is logged with its details and then rethrown under a generic message, with
            // the original kept as the inner exception.
            _logger.LogError(ex, "Error saving notification model.");
            throw new Exception("Error saving data.", ex);
        }
    }
    
    public async Task<bool> ExistsByIdAsync(long id)
    {
        return await _context.NotificationModels.AnyAsync(n => n.Id == id);
    }

    public async Task<NotificationModel> FindByIdAsync(long id)
    {
       // Returns null when no record has this id.
       return await _context.NotificationModels.FirstOrDefaultAsync(n => n.Id == id);
    }
    
       public async Task<PagedResult<NotificationModel>> AllNotificationByUserAsync(int page,int size,User user)
       {
           // A size of zero or below falls back to 3. Pages are zero-based, so page 1 with size 3
           // skips the three newest notifications.
           if (size <= 0) size=3;

           var query = _context.NotificationModels
               .Where(n => n.ReciverId == user.Id)
               .OrderByDescending(n => n.Timestmp);
           
           int totalCount = await query.CountAsync();
           
           var resultlist =
               await query
                   .Skip(page * size)
                   .Take(size)
                   .ToListAsync();
           
           return new PagedResult<NotificationModel>(resultlist, totalCount, page, size);
       }

       public async Task<int> AllUnreadNotificationByUserAsync(User user)
       {
           // Only these three statuses count as unread, so READ and any other status are left out
           // of the count.
           List<states>unreadStatus = new List<states>{
               states.WAITING,
               states.DELIVERED,
               states.SENDING
           };
           return await _context.NotificationModels
               .CountAsync(n => n.ReciverId == user.Id && unreadStatus.Contains(n.Status));
       }
       
       public async Task<List<NotificationModel>> GetUnreadNotificationByUserAsync(User user)
       {
           List<states>unreadStatus = new List<states>{
               states.WAITING,
               states.DELIVERED,
               states.SENDING
           };
           return await _context.NotificationModels
               .Where(n => n.ReciverId == user.Id && unreadStatus.Contains(n.Status))
               .ToListAsync();
       }

       public async Task<List<NotificationModel>> ReadMyWaitingNotificationAsync(List<long> notificationIds,User user)
       {
           var updatedNotifications = new List<NotificationModel>();
           List<NotificationModel> notificationsToUpdate;
           // With ids given, only those the user receives are loaded, whatever their status. With
           // null or empty ids, all of the user's unread notifications are loaded.
           if (notificationIds is not null && notificationIds.Any())
           {
               notificationsToUpdate = await _context
                   .NotificationModels
                   .Where(n => notificationIds.Contains(n.Id) && n.ReciverId == user.Id)
                   .ToListAsync();
           }
           else
           {
               notificationsToUpdate = await GetUnreadNotificationByUserAsync(user); 
           }
           
           // Records already READ are left alone, and a save runs only if something changed. Every
           // loaded record is still returned, changed or not.
           foreach (var notif in notificationsToUpdate.Where(n=>n.Status!=states.READ))
           {
               notif.Status = states.READ;
               updatedNotifications.Add(notif);
           }
           if (updatedNotifications.Any())
           {
               await _context.SaveChangesAsync();
           }
          
           return notificationsToUpdate ;
       }

       public async Task<NotificationModel> ReadNotificationAsync(long notifId ,User user)
       {
           var notif = await FindByIdAsync(notifId);
           // Only the receiver may mark the notification read. Anyone else gets
           // UnauthorizedAccessException before any change is made.
           if (notif.ReciverId != user.Id)
           {
               throw new UnauthorizedAccessException("User is not the receiver of this notification.");
           }
           notif.Status = states.READ;
           // Saving through SaveAsync means a failure is logged and rewrapped there.
           await SaveAsync(notif);
           
           return notif;
       }
}

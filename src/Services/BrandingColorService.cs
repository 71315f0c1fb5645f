/*
 * Keeps one branding record with colors, platform name and email, logo and favicon, and creates it
 * on the first read if the table is empty. The record's id is cached in a static field shared by
 * every instance of the service, so later reads look it up by key. If that row has gone, the
 * lookup falls back to the first row found.
 */
using zenneDex.Data;
using zenneDex.Entities;
using zenneDex.Requests;
using Microsoft.EntityFrameworkCore;
using System.Linq.Expressions;

namespace zenneDex.Services
{
    public class BrandingColorService
    {
        private readonly DataContext _context;

        // Variable estática para almacenar el ID del registro único
        private static long? _uniqueBrandingId = null;

        public BrandingColorService(DataContext context)
        {
            _context = context;
        }

        public async Task<BrandingColor> GetBrandingSettingsAsync()
        {
            // Si ya tenemos el ID del registro único guardado, usarlo directamente
            if (_uniqueBrandingId.HasValue)
            {
                // The cached id is checked against the database on each call, since the row may
                // have been deleted.
                var brandingSettings = await _context.BrandingColors
                    .Include(b => b.Logo)
                    .Include(b => b.Favicon)
                    .FirstOrDefaultAsync(b => b.Id == _uniqueBrandingId.Value);

                // Verificar que el registro aún existe
                if (brandingSettings != null)
                {
                    return brandingSettings;
                }

                // Si el registro ya no existe, continuar con la búsqueda normal
            }

            // Buscar el registro una sola vez con Include para cargar los FileModel
            var brandingSettingsFromDb = await _context.BrandingColors
                .Include(b => b.Logo)
                .Include(b => b.Favicon)
                .FirstOrDefaultAsync();

            // With no row at all, a default record is added and saved; the save assigns the Id
            // that is then cached.
            if (brandingSettingsFromDb == null)
            {
                brandingSettingsFromDb = new BrandingColor();
                _context.BrandingColors.Add(brandingSettingsFromDb);
                await _context.SaveChangesAsync();
            }

            // Guardar el ID en la variable estática
            _uniqueBrandingId = brandingSettingsFromDb.Id;

            return brandingSettingsFromDb;
        }

        public async Task<BrandingColor> UpdateBrandingSettingsAsync(UpdateBrandingSettingsRequest request)
        {
            var branding = await GetBrandingSettingsAsync();

            // A null field is left unchanged; any non-null value, including an empty string,
            // overwrites the stored one.
            if (request.PrimaryColor != null)
                branding.PrimaryColor = request.PrimaryColor;

            if (request.SecondaryColor != null)
                branding.SecondaryColor = request.SecondaryColor;

            if (request.AccentColor != null)
                branding.AccentColor = request.AccentColor;

            if (request.ButtonColor != null)
                branding.ButtonColor = request.ButtonColor;

            if (request.HeaderColor != null)
                branding.HeaderColor = request.HeaderColor;

            if (request.PlatformName != null)
                branding.PlatformName = request.PlatformName;

            if (request.PlatformEmail != null)
                branding.PlatformEmail = request.PlatformEmail;

            _context.BrandingColors.Update(branding);
            await _context.SaveChangesAsync();

            return branding;
        }

        // Persist entity as-is
        public async Task<BrandingColor> SaveBrandingSettingsAsync(BrandingColor branding)
        {
            // Writes whatever the caller passes, with no field checks.
            _context.BrandingColors.Update(branding);
            await _context.SaveChangesAsync();
            return branding;
        }
    }
}

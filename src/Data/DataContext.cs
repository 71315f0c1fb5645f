/*
 * Entity Framework Core context for the PostgreSQL store, with one DbSet per table plus model
 * rules that the attributes on the entity classes do not express. OnModelCreating maps each
 * localized list to its own foreign key column on dynamic_values and keeps the string OfferId out
 * of the offer-product table. It also links invoices to order items, points mockup thumbnails at
 * files, and seeds three languages. Its last step makes every foreign key of DynamicValue cascade
 * on delete.
 */
using System.Linq.Expressions;
using Microsoft.EntityFrameworkCore;
using zenneDex.Entities;

namespace zenneDex.Data
{
    public class DataContext : DbContext
    {
        /// <summary>
        /// Provider and connection come from the AddDbContext call in Program.cs.
        /// </summary>
        public DataContext(DbContextOptions<DataContext> options) : base(options) { }

        public DbSet<User> Users { get; set; }
        public DbSet<UserAddress> UserAddresses { get; set; }
        public DbSet<FileModel> FileModels { get; set; }
        public DbSet<DynamicValue> DynamicValues { get; set; }
        public DbSet<Blog> Blogs { get; set; }
        public DbSet<Faq> Faqs { get; set; }
        public DbSet<BrandingColor> BrandingColors { get; set; }
        public DbSet<ContactSettings> ContactSettings { get; set; }
        public DbSet<CarouselItem> CarouselItems { get; set; }
        public DbSet<Language> Languages { get; set; }
        public DbSet<TranslationSetting> TranslationSettings { get; set; }
        public DbSet<Currency> Currencies { get; set; }
        public DbSet<OAuthSettings> OAuthSettings { get; set; }
        public DbSet<ReportSettings> ReportSettings { get; set; }
        public DbSet<ProductCategory> ProductCategories { get; set; }
        public DbSet<SellableProduct> SellableProducts { get; set; }
        public DbSet<CustomizableProduct> CustomizableProducts { get; set; }
        public DbSet<Mockup> Mockups { get; set; }
        public DbSet<TextureSlot> TextureSlots { get; set; }
        public DbSet<Step> Steps { get; set; }
        public DbSet<StepTemplate> StepTemplates { get; set; }
        public DbSet<FormElement> FormElements { get; set; }
        public DbSet<FormElementOption> FormElementOptions { get; set; }
        public DbSet<Offer> Offers { get; set; }
        public DbSet<OfferProduct> OfferProducts { get; set; }
        public DbSet<Order> Orders { get; set; }
        public DbSet<OrderItem> OrderItems { get; set; }
        public DbSet<PaymentModel> Payments { get; set; }
        public DbSet<Invoice> Invoices { get; set; }
        public DbSet<UserCustomization> UserCustomizations { get; set; }
        public DbSet<NotificationModel> NotificationModels { get; set; }

        protected override void OnModelCreating(ModelBuilder modelBuilder)
        {
            // Entities with several localized lists keep each list under its own key on
            // dynamic_values; OfferService writes the Offer keys by name.
            void Localized<T>(Expression<Func<T, IEnumerable<DynamicValue>?>> list, string key) where T : class =>
                modelBuilder.Entity<T>().HasMany(list).WithOne().HasForeignKey(key);
            // Each call gives one list its own key column on dynamic_values. For example, a
            // CarouselItem with id 5 and a two-language title owns two DynamicValue rows whose
            // CarouselTitleId is 5.
            Localized<Offer>(o => o.DynamicValueTitles, "OfferTitleId");
            Localized<Offer>(o => o.DynamicValueDescriptions, "OfferDescriptionId");
            Localized<Blog>(b => b.TitleDynamic, "BlogTitleId");
            Localized<Blog>(b => b.ContentDynamic, "BlogContentId");
            Localized<Faq>(f => f.Question, "FaqQuestionId");
            Localized<Faq>(f => f.Answer, "FaqAnswerId");
            Localized<CarouselItem>(c => c.Title, "CarouselTitleId");
            Localized<CarouselItem>(c => c.Description, "CarouselDescriptionId");
            Localized<CarouselItem>(c => c.ButtonText, "CarouselButtonTextId");
            Localized<SellableProduct>(p => p.Names, "SellableProductNameId");
            Localized<SellableProduct>(p => p.Descriptions, "SellableProductDescriptionId");
            Localized<CustomizableProduct>(p => p.Names, "CustomizableProductNameId");
            Localized<CustomizableProduct>(p => p.Descriptions, "CustomizableProductDescriptionId");

            // OfferForeignKey owns the "OfferId" column; the string OfferId stays out of the table.
            modelBuilder.Entity<OfferProduct>().Ignore(op => op.OfferId);

            // Invoice lines are the order's own items; deleting the invoice frees them.
            modelBuilder.Entity<Invoice>().HasMany(i => i.InvoiceItems).WithOne(oi => oi.Invoice).OnDelete(DeleteBehavior.SetNull);

            // ThumbnailFileId does not follow EF's naming convention for a Thumbnail navigation,
            // so it is named here. Without this line EF would add a separate shadow key column.
            modelBuilder.Entity<Mockup>().HasOne(m => m.Thumbnail).WithMany().HasForeignKey(m => m.ThumbnailFileId);
            modelBuilder.Entity<UserMockup>().HasOne(m => m.Thumbnail).WithMany().HasForeignKey(m => m.ThumbnailFileId);

            // HasData rows are written through migrations and need explicit Ids. Changing an Id
            // makes the next migration delete and reinsert that row.
            modelBuilder.Entity<Language>().HasData(
                new Language { Id = 1, Name = "English", Tag = "en", Direction = "ltr" },
                new Language { Id = 2, Name = "العربية", Tag = "ar", Direction = "rtl" },
                new Language { Id = 3, Name = "Français", Tag = "fr", Direction = "ltr" });

            // Localized values belong to the row that lists them and go with it.
            foreach (var foreignKey in modelBuilder.Entity<DynamicValue>().Metadata.GetForeignKeys())
                foreignKey.DeleteBehavior = DeleteBehavior.Cascade;
        }
    }
}

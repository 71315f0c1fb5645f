/*
 * Defines two enums: the privileges that can be granted to a sub-admin, mostly as read/write pairs
 * for each admin area with a Display name for showing to people, and a two-value texture kind.
 * Neither enum sets explicit numbers, so each member's value comes from its position in the
 * declaration.
 */
using zenneDex.Entities;
using System.ComponentModel.DataAnnotations;

namespace zenneDex.Enums
{
    /// <summary>
    /// Values run from 0 in declaration order: DASHBOARD_STATS_READ is 0, CATEGORIES_READ is 1 and
    /// SECURITY_SETTINGS_WRITE is 36. Reordering members or inserting one in the middle shifts
    /// every later number, so anything kept or compared as a number would then mean a different
    /// privilege. Members appended at the end leave existing numbers alone.
    /// </summary>
    public enum SubAdminPrivilegesEnum
    {
        [Display(Name = "Dashboard Stats Read")]
        DASHBOARD_STATS_READ,
        [Display(Name = "Categories Read")]
        CATEGORIES_READ,
        [Display(Name = "Categories Write")]
        CATEGORIES_WRITE,
        [Display(Name = "Sellable Products Read")]
        SELLABLE_PRODUCTS_READ,
        [Display(Name = "Sellable Products Write")]
        SELLABLE_PRODUCTS_WRITE,
        [Display(Name = "Custom Order Products Read")]
        CUSTOM_ORDER_PRODUCTS_READ,
        [Display(Name = "Custom Order Products Write")]
        CUSTOM_ORDER_PRODUCTS_WRITE,
        [Display(Name = "Invoices Read")]
        INVOICES_READ,
        [Display(Name = "Invoices Write")]
        INVOICES_WRITE,
        [Display(Name = "Orders Read")]
        ORDERS_READ,
        [Display(Name = "Orders write")]
        ORDERS_WRITE,
        [Display(Name = "Customers Read")]
        CUSTOMERS_READ,
        [Display(Name = "Reports Read")]
        REPORTS_READ,
        [Display(Name = "Sub Admins Read")]
        SUB_ADMINS_READ,
        [Display(Name = "Sub Admins Write")]
        SUB_ADMINS_WRITE,
        [Display(Name = "Business Info Read")]
        BUSINESS_INFO_READ,
        [Display(Name = "Business Info Write")]
        BUSINESS_INFO_WRITE,
        [Display(Name = "Notifications Settings Read")]
        NOTIFICATIONS_SETTINGS_READ,
        [Display(Name = "Notifications Settings Write")]
        NOTIFICATIONS_SETTINGS_WRITE,
        [Display(Name = "Branding and Colors Settings Read")]
        BRANDING_AND_COLORS_SETTINGS_READ,
        [Display(Name = "Branding and Colors Settings Write")]
        BRANDING_AND_COLORS_SETTINGS_WRITE,
        [Display(Name = "FAQ Settings Read")]
        FAQ_SETTINGS_READ,
        [Display(Name = "FAQ Settings Write")]
        FAQ_SETTINGS_WRITE,
        [Display(Name = "Blogs Settings Read")]
        BLOGS_SETTINGS_READ,
        [Display(Name = "Blogs Settings Write")]
        BLOGS_SETTINGS_WRITE,
        [Display(Name = "Contact Settings Read")]
        CONTACT_SETTINGS_READ,
        [Display(Name = "Contact Settings Write")]
        CONTACT_SETTINGS_WRITE,
        [Display(Name = "Logins Settings Read")]
        LOGINSSETTINGS_READ,
        [Display(Name = "LOGINS Settings Write")]
        LOGINS_SETTINGS_WRITE,
        [Display(Name = "Translations Settings Write")]
        TRANSLATIONS_SETTINGS_WRITE,
        [Display(Name = "Translations Settings read")]
        TRANSLATIONS_SETTINGS_READ,

        /// <summary>
        /// CUSTOMERS_WRITE comes after the settings pairs, so it is 31 while CUSTOMERS_READ is 11.
        /// The read and write members of one area need not be next to each other in number.
        /// </summary>
        [Display(Name = "Customers write")]
        CUSTOMERS_WRITE,

        [Display(Name = "Carousel read")]
        CAROUSEL_READ,

        [Display(Name = "Carousel write")]
        CAROUSEL_WRITE,

        [Display(Name = "Offers read")]
        OFFERS_READ,

        [Display(Name = "Security setting read")]
        SECURITY_SETTINGS_READ,
        [Display(Name = "Security setting write")]
        SECURITY_SETTINGS_WRITE,
    }

    /// <summary>
    /// customizable is 0 and fixed_texture is 1, and the lowercase member names are what ToString
    /// returns and what parsing by name matches.
    /// </summary>
    public enum TextureType
    {
        customizable,
        fixed_texture
    }
}
